using System.Collections.Generic;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.API.Repositories
{
    /// <summary>Dictionaries kept in memory for the forms' lists of values.</summary>
    public class MemoryElementsRepository : IMemoryElementsRepository
    {
        private readonly Dictionary<string, DictionaryElement[]> dictionaries = new Dictionary<string, DictionaryElement[]>();

        public void CreateOrUpdateDictionary(string name, DictionaryElement[] elements)
        {
            dictionaries[name] = elements;
        }

        /// <summary>The elements of a dictionary, as a form's list of values shows them.</summary>
        public DictionaryElement[] GetDictionary(string name)
        {
            return dictionaries.TryGetValue(name, out var elements) ? elements : null;
        }
    }
}
