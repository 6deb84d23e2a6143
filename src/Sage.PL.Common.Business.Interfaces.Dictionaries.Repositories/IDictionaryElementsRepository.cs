using System;
using System.Collections.Generic;
using Sage.PL.Common.Business.Interfaces.Dictionaries.DTO;

namespace Sage.PL.Common.Business.Interfaces.Dictionaries.Repositories
{
    public interface IDictionaryElementsRepository
    {
        /// <summary>The dictionary's elements; their extended attributes only when asked for (null otherwise).</summary>
        IEnumerable<DictionaryElement> GetElements(Guid dictionaryGuid, bool withExtendedAttributes);
    }
}
