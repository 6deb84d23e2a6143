using System.Collections.Generic;
using System.Linq;

namespace Sage.PL.Common.Business.Infrastructure.Attachments.Repositories
{
    /// <summary>Refuses files that may not be attached: those without an extension and programs or scripts.</summary>
    public class FileFormatChecker
    {
        private static readonly string[] ForbiddenExtensions =
        {
            ".exe", ".com", ".bat", ".cmd", ".msi", ".scr", ".pif", ".cpl", ".dll", ".vbs", ".vbe", ".js", ".jse",
            ".wsf", ".wsh", ".ps1", ".hta", ".jar", ".reg", ".lnk"
        };

        /// <summary>False for a refused format; the message is empty for a forbidden extension, else it says why.</summary>
        public bool CheckIfFormatIsOk(string extension, ref string message)
        {
            message = string.IsNullOrEmpty(extension) ? "Nie można dodać pliku bez rozszerzenia." : string.Empty;
            return message.Length == 0 && !ForbiddenExtensions.Contains(extension.ToLowerInvariant());
        }

        public string PrepareAndGetFormatedErrorMessage(List<string> fileNames)
        {
            return "Nie dodano plików w niedozwolonym formacie: " + string.Join(", ", fileNames) + ".";
        }
    }
}
