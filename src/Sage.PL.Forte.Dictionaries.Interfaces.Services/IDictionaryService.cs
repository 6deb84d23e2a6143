/*
 * Looks up a dictionary by identifier, returning success in a result and the dictionary through an
 * out parameter.
 */
using Symfonia.Common.Defs;
using Symfonia.Common.StructTree.Struct;

namespace Sage.PL.Forte.Dictionaries.Interfaces.Services
{
    public interface IDictionaryService
    {
        CResult GetDictionary(CIdentifier identifier, out IDict dict);
    }
}
