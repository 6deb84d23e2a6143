/*
 * Loads and saves, per user and module, which card-index columns take part in search, together
 * with the search panel parse mode. The settings are stored as one XML value in the
 * layout-settings repository under a key built from the card index's description name, so loading
 * and saving must build that key the same way. LoadSettings lays stored ticks over defaults taken
 * from the column definitions, and UpdateSettings writes the given list unless it is empty.
 */
using System.Collections.Generic;
using System.Linq;
using Sage.PL.App.Interfaces;
using Sage.PL.Common.Business.ApplicationLayer.UserSettings.Interfaces;
using Sage.PL.Common.Business.Interfaces.Settings;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Interfaces.CardIndex;
using Sage.PL.Common.Interfaces.Entities;
using Sage.PL.Common.Metadata.API.Extensions;
using Sage.PL.Common.Metadata.API.Services;

namespace Sage.PL.Common.Business.ApplicationLayer.UserSettings.Services
{
    public class CardIndexSearchFilterChooserService : ICardIndexSearchFilterChooserService
    {
        private readonly IApplicationInfo applicationInfo;
        private readonly ILoginService loginService;
        private readonly ICommonLayoutSettingsRepository commonLayoutSettingsRepository;

        private const string COLUMNS_SETTINGS = "ColumnsSettings";
        private const string SearchConfiguration = "SearchConfiguration";

        public CardIndexSearchFilterChooserService(
            IApplicationInfo applicationInfo,
            ILoginService loginService,
            ICommonLayoutSettingsRepository commonLayoutSettingsRepository)
        {
            this.applicationInfo = applicationInfo;
            this.loginService = loginService;
            this.commonLayoutSettingsRepository = commonLayoutSettingsRepository;
        }

        /// <summary>
        /// The first projection works out each column's default tick, and the second replaces it
        /// with a stored tick matched by header text. Example: a non-custom column with
        /// IncludeInSerachPanel null starts checked, but a stored entry with IsChecked false leaves
        /// it unchecked; custom fields start unchecked. Only columns shown in the column chooser
        /// are returned, and the sequence is lazy, so the merge runs again on each enumeration.
        /// </summary>
        public (IEnumerable<SearchColumnUserSettings> Columns, string SearchPanelParseMode) LoadSettings(ICardIndexColumnsDefinition columnsDefinition)
        {
            var searchOptions = LoadColumnUserSettings(columnsDefinition.DescriptionName);

            return (columnsDefinition.ColumnDescriptions.Where(c => c.ShowInColumnChooser)
                .Select(c => new SearchColumnUserSettings
                {
                    ColumnName = c.HeaderText,
                    IsChecked = !c.IsCustomField && (c.IncludeInSerachPanel ?? true)
                })
                .Select(ci => new SearchColumnUserSettings
                {
                    ColumnName = ci.ColumnName,
                    IsChecked = searchOptions.Columns.FirstOrDefault(c => ci.ColumnName == c.ColumnName)?.IsChecked ?? ci.IsChecked
                }), searchOptions.SearchPanelParseMode);
        }

        public void UpdateSettings(ICardIndexColumnsDefinition columnsDefinition, IEnumerable<SearchColumnUserSettings> columns, string searchPanelParseMode)
        {
            // An empty list leaves the stored setting as it was, so no selection without columns
            // is ever saved.
            if (!columns.Any())
            {
                return;
            }

            UpdateUserSettings(columnsDefinition.DescriptionName, columns, searchPanelParseMode);
        }

        private void UpdateUserSettings(string cardIndexName, IEnumerable<SearchColumnUserSettings> columnSettings, string searchPanelParseMode)
        {
            var searchOptions = new SearchOptionsUserSettings
            {
                SearchPanelParseMode = searchPanelParseMode,
                Columns = columnSettings.ToList()
            };

            // Needs a logged-in user, because the setting is stored under that user's Id and the
            // current module code.
            int userId = this.loginService.CurrentUser.Id;
            CommonUserSetting commonUserSetting = new CommonUserSetting
            {
                UserId = userId,
                App = this.applicationInfo.ModuleCode,
                SettingKey = SearchConfiguration + " " + cardIndexName,
                SettingName = COLUMNS_SETTINGS,
                Value = searchOptions.ToXml()
            };
            this.commonLayoutSettingsRepository.SaveLayoutSetting(userId, commonUserSetting);
        }

        private SearchOptionsUserSettings LoadColumnUserSettings(string cardIndexName)
        {
            int userId = this.loginService.CurrentUser.Id;
            string settingKey = SearchConfiguration + " " + cardIndexName;
            // If the repository returns several matching settings, only the first is used.
            CommonUserSetting commonUserSetting = this.commonLayoutSettingsRepository.ReadLayoutSettings(userId, this.applicationInfo.ModuleCode, settingKey).FirstOrDefault();

            if (commonUserSetting != null)
            {
                // Any exception from the first parse starts the list-format fallback, and if that
                // parse also throws, the exception reaches the caller of LoadSettings.
                try
                {
                    return commonUserSetting.Value.FromXml<SearchOptionsUserSettings>();
                }
                catch
                {
                    SearchOptionsUserSettings searchOptions = new SearchOptionsUserSettings();

                    // Jeżeli próba przekonwertowania ustawień zakończyła się sukcesem to oznacza, że mamy do czynienia z takim samym zachowaniem jak dotychczas, gdzie był zaszyty typ List
                    // Jeżeli się nie uda to wewnątrz struktury SearchOptionsUserSettings ustawiamy jej listę kolumn.
                    searchOptions.Columns = commonUserSetting.Value.FromXml<List<SearchColumnUserSettings>>();
                    return searchOptions;
                }
            }

            // Jeżeli ustawień nie ma w bazie to zwracamy pusty obiekt
            return new SearchOptionsUserSettings();
        }
    }
}
