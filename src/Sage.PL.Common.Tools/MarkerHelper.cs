using System.Text.RegularExpressions;

namespace Sage.PL.Common.Tools
{
    public static class MarkerHelper
    {
        /// <summary>A tag's longest length; tags are kept as a comma-separated list.</summary>
        public const int MaxLength = 100;

        /// <summary>The marker as it is shown as a tag: one line, no commas, trimmed, at most MaxLength characters.</summary>
        public static string GetVisibleValue(string marker)
        {
            var visible = Regex.Replace(marker, @"[\s,]+", " ").Trim();
            return visible.Length > MaxLength ? visible.Substring(0, MaxLength).TrimEnd() : visible;
        }
    }
}
