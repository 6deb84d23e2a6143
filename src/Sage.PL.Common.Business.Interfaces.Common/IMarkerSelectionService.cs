/*
 * Declares applying a marker to the selected ids, with a bool result.
 */
using System.Collections.Generic;

namespace Sage.PL.Common.Business.Interfaces.Common
{
    public interface IMarkerSelectionService<T>
    {
        bool SelectMarker(IEnumerable<int> selectedIds);
    }
}
