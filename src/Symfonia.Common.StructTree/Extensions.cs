/*
 * Copies any sequence into a new ObservableCollection, enumerating it once, so later changes to
 * the collection raise change notifications.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Symfonia.Common.StructTree
{
    public static class Extensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items)
        {
            return new ObservableCollection<T>(items);
        }
    }
}
