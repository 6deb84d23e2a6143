/*
 * Starts a file and frees the returned process handle at once; a null return is skipped.
 */
using System.Diagnostics;
using Sage.PL.Common.Interfaces.StaticDependenciesWrappers.Windows;

namespace Sage.PL.Common.StaticDependenciesWrappers.Windows
{
    public class ProcessWrapper : IProcessWrapper
    {
        public void Start(string fileName) => Process.Start(fileName)?.Dispose();
    }
}
