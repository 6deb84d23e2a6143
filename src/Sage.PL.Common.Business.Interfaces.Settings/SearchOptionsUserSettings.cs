/*
 * Keeps a user's search options: the parse mode and a check per column, with Columns starting as
 * an empty list.
 */
using System.Collections.Generic;

namespace Sage.PL.Common.Business.Interfaces.Settings
{
    public class SearchOptionsUserSettings
    {
        public string SearchPanelParseMode { get; set; }
        public List<SearchColumnUserSettings> Columns { get; set; } = new List<SearchColumnUserSettings>();
    }
}
