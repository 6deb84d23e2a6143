/*
 * Declares opening a scheduler activity, either plainly or for the given contact ids.
 */
using System.Collections.Generic;

namespace Sage.PL.Common.Business.Interfaces.Services
{
    public interface ISchedulerActivityOpenerService
    {
        void OpenSchedulerActivity();
        void OpenSchedulerActivity(IEnumerable<int> contactsIds);
    }
}
