/*
 * Converts between a comma-separated string and a list of items, kept either as strings or as
 * integers.
 */
using System.Collections.Generic;
using System.Linq;

namespace Sage.PL.Common.Metadata.API.Services
{
    /// <summary>A list kept in one form field as its items separated by commas.</summary>
    public static class ListSerializationHelper
    {
        private const char Separator = ',';

        public static List<object> ToList(string value, bool asNumbers)
        {
            // A null value gives an empty list, and empty entries are dropped, so " 1,,2 " gives
            // [1, 2] after trimming. With asNumbers, any item that is not an integer throws from
            // int.Parse.
            return (value ?? string.Empty)
                .Split(new[] { Separator }, System.StringSplitOptions.RemoveEmptyEntries)
                .Select(i => i.Trim())
                .Select(i => asNumbers ? (object)int.Parse(i) : i)
                .ToList();
        }

        public static string ToString(List<object> items)
        {
            // Items are joined with no spaces, so [1, 2] gives "1,2".
            return string.Join(Separator.ToString(), items);
        }
    }
}
