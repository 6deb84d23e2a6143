/*
 * Gives the current user's Id and a UserLoggingOff event whose handlers receive CancelEventArgs.
 */
using System.ComponentModel;

namespace Sage.PL.Common
{
    public interface ILoginService
    {
        LoggedUser CurrentUser { get; }
        event CancelEventHandler UserLoggingOff;
    }

    public class LoggedUser
    {
        public int Id { get; set; }
    }
}
