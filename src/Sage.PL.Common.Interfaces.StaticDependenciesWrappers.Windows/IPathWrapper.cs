/*
 * Puts path operations behind an interface: the name without extension, the extension, combining
 * two paths and the temp folder.
 */
namespace Sage.PL.Common.Interfaces.StaticDependenciesWrappers.Windows
{
    public interface IPathWrapper
    {
        string GetFileNameWithoutExtension(string path);
        string GetExtension(string path);
        string Combine(string path1, string path2);
        string GetTempPath();
    }
}
