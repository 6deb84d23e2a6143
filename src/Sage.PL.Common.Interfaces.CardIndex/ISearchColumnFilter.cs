/*
 * Declares a search-column filter that is first checked per view name. It is then run either with
 * a load delegate (yielding a string and a per-column bool map) and an apply delegate, or with a
 * settings object.
 */
using System;
using System.Collections.Generic;

namespace Sage.PL.Common.Interfaces.CardIndex
{
    public interface ISearchColumnFilter
    {
        bool CanExecuteSearchColumnFilter(string viewName);
        bool ExecuteSearchColumnFilter(Func<(string, IDictionary<string, bool>)> loadSettings, Action<string, IDictionary<string, bool>> applySettings);
        bool ExecuteSearchColumnFilter(ICardIndexColumnsSearchSettings columnsSearchSettings);
        bool ApplySearchColumnSettings(ICardIndexColumnsSearchSettings columnsSearchSettings);
    }
}
