/*
 * Loads a dictionary's elements by its GUID and, when asked, attaches each element's extended
 * attributes, fetched in one extra query for the whole dictionary rather than one per element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sage.PL.Common.Business.Infrastructure.DAL;
using Sage.PL.Common.Business.Interfaces.Dictionaries.DTO;
using Sage.PL.Common.Business.Interfaces.Dictionaries.Repositories;

namespace Sage.PL.Common.Business.Infrastructure.Dictionaries.Repositories
{
    public class DictionaryElementsRepository : IDictionaryElementsRepository
    {
        public IEnumerable<DictionaryElement> GetElements(Guid dictionaryGuid, bool withExtendedAttributes)
        {
            var elements = DbAccess.Query("SELECT Id, Shortcut, Title, Description FROM DictionaryElements WHERE DictionaryGuid = @p0",
                r => new DictionaryElement
                {
                    Id = r.Get<int>("Id"),
                    Shortcut = r.Get<string>("Shortcut"),
                    Title = r.Get<string>("Title"),
                    Description = r.Get<string>("Description")
                }, dictionaryGuid);
            if (withExtendedAttributes)
            {
                // The join on DictionaryElements limits the attributes to this dictionary's
                // elements, and ToLookup groups them by ElementId.
                var attributes = DbAccess.Query("SELECT a.ElementId, a.Name, a.Value FROM DictionaryElementAttributes a " +
                    "JOIN DictionaryElements e ON e.Id = a.ElementId WHERE e.DictionaryGuid = @p0",
                    r => (ElementId: r.Get<int>("ElementId"), Attribute: new ExtendedAttribute { Name = r.Get<string>("Name"), Value = r.Get<string>("Value") }),
                    dictionaryGuid).ToLookup(a => a.ElementId, a => a.Attribute);
                // The lookup yields an empty sequence for an element with no attributes, so each
                // element gets an empty list, never null; without the flag, ExtendedAttributes
                // keeps whatever the DTO sets.
                elements.ForEach(e => e.ExtendedAttributes = attributes[e.Id].ToList());
            }
            return elements;
        }
    }
}
