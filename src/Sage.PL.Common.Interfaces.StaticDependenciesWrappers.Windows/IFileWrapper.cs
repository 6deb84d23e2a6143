/*
 * Puts writing a whole byte array to a path behind an interface.
 */
namespace Sage.PL.Common.Interfaces.StaticDependenciesWrappers.Windows
{
    public interface IFileWrapper
    {
        void WriteAllBytes(string path, byte[] bytes);
    }
}
