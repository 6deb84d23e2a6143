// Stand-in for the host's application info (IApplicationInfo): the module the caller sets.
using Sage.PL.App.Interfaces;

namespace Stubs
{
    public class ApplicationInfoStub : IApplicationInfo
    {
        public string ModuleCode { get; set; }
    }
}
