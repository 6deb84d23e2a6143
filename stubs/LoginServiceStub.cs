// Stand-in for the host's sign-in (ILoginService): the current user is whom the caller sets; LogOff raises UserLoggingOff.
using System.ComponentModel;
using Sage.PL.Common;

namespace Stubs
{
    public class LoginServiceStub : ILoginService
    {
        public LoggedUser CurrentUser { get; set; }

        public event CancelEventHandler UserLoggingOff;

        public void LogOff()
        {
            UserLoggingOff?.Invoke(this, new CancelEventArgs());
        }
    }
}
