/*
 * String helpers for slash-separated XPaths, plus building an element's absolute XPath.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Sage.PL.Common.Metadata.API.Extensions
{
    public static class XPathExtensions
    {
        public const string Separator = "/";

        /// <summary>
        /// Each part is converted with ToString, trimmed of slashes at both ends and joined under a
        /// leading slash; for example, ("Doc/", "/Rows", 2) gives "/Doc/Rows/2".
        /// </summary>
        public static string JoinWithRoot(params object[] parts)
        {
            return Separator + string.Join(Separator, parts.Select(p => p.ToString().Trim('/')));
        }

        /// <summary>
        /// Ensures exactly one slash at the joint; for example, Join("/Doc/", "/Qty") gives
        /// "/Doc/Qty".
        /// </summary>
        public static string Join(string xpath, string name)
        {
            return xpath.TrimEnd('/') + Separator + name.TrimStart('/');
        }

        /// <summary>
        /// Returns the text after the last slash; a path with no slash is returned whole.
        /// </summary>
        public static string Name(this string xpath)
        {
            return xpath.Substring(xpath.LastIndexOf(Separator) + 1);
        }

        /// <summary>
        /// Parent("/Doc/Qty") gives "/Doc". A top-level path such as "/Doc", or a path with no
        /// slash, gives "/".
        /// </summary>
        public static string Parent(this string xpath)
        {
            var index = xpath.LastIndexOf(Separator);
            return index <= 0 ? Separator : xpath.Substring(0, index);
        }

        public static string WithoutIndexes(string xpath)
        {
            // Removes numeric predicates only; for example, "/Doc/Row[2]/Qty" becomes
            // "/Doc/Row/Qty".
            return Regex.Replace(xpath, @"\[\d+\]", string.Empty);
        }

        public static XElement GetElement(this XContainer container, string xpath)
        {
            return container.XPathSelectElement(xpath);
        }

        /// <summary>The element's absolute XPath; an index (1-based) only where siblings share the name.</summary>
        public static string GetXPath(this XElement element)
        {
            // Uses local names only, leaving namespaces out. For example, the second of two Row
            // siblings under Rows under Doc gives "/Doc/Rows/Row[2]", while the root and elements
            // with no same-named siblings get no index.
            var parts = element.AncestorsAndSelf().Reverse().Select(e =>
            {
                var same = e.Parent?.Elements(e.Name).ToList();
                return same != null && same.Count > 1 ? $"{e.Name.LocalName}[{same.IndexOf(e) + 1}]" : e.Name.LocalName;
            });
            return Separator + string.Join(Separator, parts);
        }
    }
}
