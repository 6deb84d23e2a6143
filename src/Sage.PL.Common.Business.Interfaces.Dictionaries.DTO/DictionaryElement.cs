/*
 * Holds one dictionary element, with its id, shortcut, title and description. Its extended
 * attributes are pairs of a name and an untyped value, and the list is null unless it was asked
 * for.
 */
using System.Collections.Generic;

namespace Sage.PL.Common.Business.Interfaces.Dictionaries.DTO
{
    public class DictionaryElement
    {
        public int Id { get; set; }
        public string Shortcut { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public List<ExtendedAttribute> ExtendedAttributes { get; set; }
    }

    public class ExtendedAttribute
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }
}
