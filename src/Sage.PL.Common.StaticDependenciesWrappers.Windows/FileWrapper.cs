/*
 * Exposes File.WriteAllBytes through IFileWrapper; the call creates or overwrites the file at the
 * path.
 */
using System.IO;
using Sage.PL.Common.Interfaces.StaticDependenciesWrappers.Windows;

namespace Sage.PL.Common.StaticDependenciesWrappers.Windows
{
    public class FileWrapper : IFileWrapper
    {
        public void WriteAllBytes(string path, byte[] bytes) => File.WriteAllBytes(path, bytes);
    }
}
