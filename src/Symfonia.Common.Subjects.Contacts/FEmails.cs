/*
 * Accepts a trimmed, non-null address with exactly one @, no whitespace, and a dot-separated
 * domain of two or more non-empty parts.
 */
using System.Text.RegularExpressions;

namespace Symfonia.Common.Subjects.Contacts
{
    public static class FEmails
    {
        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s.]+(\.[^@\s.]+)+$");

        public static bool IsEmailValid(string email)
        {
            return email != null && EmailPattern.IsMatch(email.Trim());
        }
    }
}
