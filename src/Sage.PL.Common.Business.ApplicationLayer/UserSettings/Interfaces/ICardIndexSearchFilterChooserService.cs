/*
 * Declares a service that loads and saves search-column user settings, together with a search
 * panel parse mode string, for a given card index column definition.
 */
using Sage.PL.Common.Business.Interfaces.Settings;
using Sage.PL.Common.Interfaces.CardIndex;
using System.Collections.Generic;

namespace Sage.PL.Common.Business.ApplicationLayer.UserSettings.Interfaces
{
    public interface ICardIndexSearchFilterChooserService
    {
        (IEnumerable<SearchColumnUserSettings> Columns, string SearchPanelParseMode) LoadSettings(ICardIndexColumnsDefinition columnsDefinition);
        void UpdateSettings(ICardIndexColumnsDefinition columnsDefinition, IEnumerable<SearchColumnUserSettings> columns, string searchPanelParseMode);
    }
}
