/*
 * Evaluates a filter expression against XML by splitting it into tokens and running a
 * recursive-descent parser over them. Or calls And, And calls Unary, and Unary handles not,
 * parentheses and single comparisons, all moving one shared position forward. Operands are quoted
 * text, literals or XPath paths from the root; comparisons are numeric when both sides parse as
 * decimals, and ordinal otherwise.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;
using Sage.PL.Common.Business.Interfaces.HtmlPreview;

namespace Sage.PL.Common.Business.Infrastructure.HtmlPreview
{
    /// <summary>
    /// Evaluates an OData filter (eq, ne, gt, ge, lt, le, and, or, not, parentheses; paths with / under the
    /// data's root; 'text', numbers, true, false, null) against the preview data.
    /// </summary>
    public class HtmlPreviewODataExecutor
    {
        /// <summary>The data is taken from xData when given, else parsed from data.</summary>
        public bool Evaluate(string condition, HtmlPreviewDefinition definition, XDocument xData, string data)
        {
            // A token is a quoted string with '' as an escaped quote, a single parenthesis, or any
            // run without whitespace or parentheses; "(a/b eq 'x y')" gives (, a/b, eq, 'x y', ).
            var tokens = Regex.Matches(condition, @"'(?:[^']|'')*'|[()]|[^\s()]+").Cast<Match>().Select(m => m.Value).ToList();
            return new Parser { Tokens = tokens, Root = (xData ?? XDocument.Parse(data)).Root }.Run();
        }

        private class Parser
        {
            public List<string> Tokens;
            public XElement Root;
            private int position;

            public bool Run()
            {
                var result = Or();
                // Leftover tokens mean the text goes on past a complete expression, as in "a eq 1
                // b".
                if (position < Tokens.Count)
                    throw new System.FormatException($"Nieoczekiwany element warunku: '{Tokens[position]}'.");
                return result;
            }

            private bool Or()
            {
                var result = And();
                while (Accept("or"))
                {
                    // The right side is parsed even when result is already true, because its
                    // tokens must be consumed.
                    var right = And();
                    result = result || right;
                }
                return result;
            }

            private bool And()
            {
                var result = Unary();
                while (Accept("and"))
                {
                    var right = Unary();
                    result = result && right;
                }
                return result;
            }

            private bool Unary()
            {
                if (Accept("not"))
                    return !Unary();
                if (Accept("("))
                {
                    var result = Or();
                    if (!Accept(")"))
                        throw new System.FormatException("Brak nawiasu zamykającego w warunku.");
                    return result;
                }

                // A comparison always takes exactly three tokens, and Next throws if the condition
                // ends early.
                var left = Value(Next());
                var op = Next();
                var right = Value(Next());
                if (op == "eq" || op == "ne")
                    return (left == right || (left != null && right != null && Compare(left, right) == 0)) == (op == "eq");
                // Ordering against a missing value is false for every operator, and an unknown
                // operator is reported only when both sides are present.
                if (left == null || right == null)
                    return false;
                var comparison = Compare(left, right);
                switch (op)
                {
                    case "gt": return comparison > 0;
                    case "ge": return comparison >= 0;
                    case "lt": return comparison < 0;
                    case "le": return comparison <= 0;
                    default: throw new System.FormatException($"Nieznany operator warunku: '{op}'.");
                }
            }

            private string Value(string token)
            {
                if (token.StartsWith("'"))
                    return token.Substring(1, token.Length - 2).Replace("''", "'");
                if (token == "null")
                    return null;
                if (token == "true" || token == "false" || decimal.TryParse(token, NumberStyles.Number, CultureInfo.InvariantCulture, out _))
                    return token;
                // Any other token is a path from the root; a missing element gives null, otherwise
                // its text.
                return Root.XPathSelectElement(token)?.Value;
            }

            private static int Compare(string left, string right)
            {
                // "10" against "9" compares as 10 > 9, but "10" against "9a" falls back to ordinal
                // order and ranks "10" first.
                return decimal.TryParse(left, NumberStyles.Number, CultureInfo.InvariantCulture, out var l)
                    && decimal.TryParse(right, NumberStyles.Number, CultureInfo.InvariantCulture, out var r)
                    ? l.CompareTo(r)
                    : string.CompareOrdinal(left, right);
            }

            private bool Accept(string token)
            {
                // Matching is exact and case-sensitive, so AND is not recognised and ends in the
                // leftover-token error.
                if (position < Tokens.Count && Tokens[position] == token)
                {
                    position++;
                    return true;
                }
                return false;
            }

            private string Next()
            {
                if (position >= Tokens.Count)
                    throw new System.FormatException("Niepełny warunek.");
                return Tokens[position++];
            }
        }
    }
}
