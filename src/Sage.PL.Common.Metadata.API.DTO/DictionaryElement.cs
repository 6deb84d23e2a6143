/*
 * One entry of a dictionary: a shortcut and a title.
 */
namespace Sage.PL.Common.Metadata.API.DTO
{
    public class DictionaryElement
    {
        public string Shortcut { get; set; }
        public string Title { get; set; }
    }
}
