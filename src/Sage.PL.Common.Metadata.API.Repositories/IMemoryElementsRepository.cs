/*
 * Declares creating or replacing a named dictionary of shortcut and title entries.
 */
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.API.Repositories
{
    public interface IMemoryElementsRepository
    {
        void CreateOrUpdateDictionary(string name, DictionaryElement[] elements);
    }
}
