/*
 * Declares assigning a supervisor to the selected ids, with a bool result.
 */
using System.Collections.Generic;

namespace Sage.PL.Common.Business.Interfaces.ContactPerson
{
    public interface IContactPersonSupervisorSelectorService
    {
        bool SelectSupervisor(IEnumerable<int> selectedIds);
    }
}
