/*
 * Exposes four System.IO.Path helpers through IPathWrapper: file name without extension,
 * extension, combining two paths, and the temporary folder. Each call passes straight through to
 * Path.
 */
using System.IO;
using Sage.PL.Common.Interfaces.StaticDependenciesWrappers.Windows;

namespace Sage.PL.Common.StaticDependenciesWrappers.Windows
{
    public class PathWrapper : IPathWrapper
    {
        public string GetFileNameWithoutExtension(string path) => Path.GetFileNameWithoutExtension(path);
        public string GetExtension(string path) => Path.GetExtension(path);
        public string Combine(string path1, string path2) => Path.Combine(path1, path2);
        public string GetTempPath() => Path.GetTempPath();
    }
}
