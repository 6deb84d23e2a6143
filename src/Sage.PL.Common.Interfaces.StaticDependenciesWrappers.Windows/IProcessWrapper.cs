/*
 * Puts starting a process from a file name behind an interface.
 */
namespace Sage.PL.Common.Interfaces.StaticDependenciesWrappers.Windows
{
    public interface IProcessWrapper
    {
        void Start(string fileName);
    }
}
