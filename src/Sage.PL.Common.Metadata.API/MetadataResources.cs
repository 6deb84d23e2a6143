/*
 * Reads a text resource embedded in this assembly under the "Metadata." name prefix.
 */
using System.IO;

namespace Sage.PL.Common.Metadata.API
{
    /// <summary>The form metadata shipped with the assembly (Metadata\{name}.data.xml, Metadata\{name}.ui.xml).</summary>
    public static class MetadataResources
    {
        public static string Read(string fileName)
        {
            using (var stream = typeof(MetadataResources).Assembly.GetManifestResourceStream("Metadata." + fileName))
            {
                // Returns null when no resource has that name, so callers can test for a missing
                // form.
                return stream == null ? null : new StreamReader(stream).ReadToEnd();
            }
        }
    }
}
