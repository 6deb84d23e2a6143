/*
 * Reads one dictionary's Guid and Name from the Dictionaries table, matched by the identifier's
 * Guid.
 */
using System.Linq;
using Sage.PL.Common.Business.Infrastructure.DAL;
using Sage.PL.Forte.Dictionaries.Interfaces.Services;
using Symfonia.Common.Defs;
using Symfonia.Common.StructTree.Struct;

namespace Sage.PL.Forte.Dictionaries.Services
{
    public class DictionaryService : IDictionaryService
    {
        public CResult GetDictionary(CIdentifier identifier, out IDict dict)
        {
            // The Guid is passed as a query parameter rather than put into the text. When no row
            // matches, dict stays null and the result reports failure.
            dict = DbAccess.Query("SELECT Guid, Name FROM Dictionaries WHERE Guid = @p0",
                r => new CDict { Guid = r.Get<System.Guid>("Guid"), Name = r.Get<string>("Name") }, identifier.Guid).FirstOrDefault();
            return new CResult(dict != null);
        }
    }
}
