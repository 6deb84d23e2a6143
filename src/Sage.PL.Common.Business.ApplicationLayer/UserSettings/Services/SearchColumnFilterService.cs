/*
 * Lets a user pick which columns feed a search panel and which parse mode that panel uses, through
 * a Yes/No popup, and passes on the choices only when they differ from the starting state. There
 * are two entry points: one reads and writes settings through caller-supplied delegates, and the
 * other loads and saves them through the card index chooser service and writes them onto a column
 * definition. Both turn saved column settings into SearchFilterLight rows and open the dialog with
 * those rows and the current mode. On Yes they read the rows back and compare them with the
 * starting rows. The public ApplySearchColumnSettings re-applies stored settings to a column
 * definition without showing the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sage.PL.Administration.ApplicationLayer.Server.BaseData.GenericDictionary.Services;
using Sage.PL.Common.Business.Interfaces.Metadata.DTO;
using Sage.PL.Common.Business.Interfaces.Settings;
using Sage.PL.Common.Business.InfrastructureLayer.Server.Repositories.LocalSettingsStore;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Interfaces.CardIndex;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Enums;
using Sage.PL.Common.Metadata.API.Repositories;
using Sage.PL.Common.Metadata.API.Services;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.Repositories;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.Tools;
using Sage.PL.Common.Business.ApplicationLayer.Server.Contractors.Services;
using Sage.PL.App.Interfaces;
using Sage.PL.Common.Business.ApplicationLayer.UserSettings.Interfaces;
using Sage.PL.Common.Tools;
using Sage.PL.App.Interfaces.DynamicDataAccess;

namespace Sage.PL.Common.Business.ApplicationLayer.UserSettings.Services
{
    public class SearchColumnFilterService : ISearchColumnFilter
    {
        private readonly IPopupUIService popupUIService;
        private readonly IDataMetadataService dataMetadataService;
        private readonly IUIMetadataRepository uIMetadataRepository;
        private readonly IMemoryElementsRepository memoryElementsRepository;
        private readonly IMetadataDTOFactory metadataDTOFactory;
        private readonly IServiceFactory serviceFactory;
        private readonly ICardIndexSearchFilterChooserService cardIndexSearchFilterChooserService;
        private readonly IApplicationInfo applicationInfo;

        public SearchColumnFilterService(IPopupUIService popupUIService,
                                  IDataMetadataService dataMetadataService,
                                  IUIMetadataRepository uIMetadataRepository,
                                  IMemoryElementsRepository memoryElementsRepository,
                                  IMetadataDTOFactory metadataDTOFactory,
                                  IServiceFactory serviceFactory,
                                  ICardIndexSearchFilterChooserService cardIndexSearchFilterChooserService,
                                  IApplicationInfo applicationInfo)
        {
            this.popupUIService = popupUIService;
            this.dataMetadataService = dataMetadataService;
            this.uIMetadataRepository = uIMetadataRepository;
            this.memoryElementsRepository = memoryElementsRepository;
            this.metadataDTOFactory = metadataDTOFactory;
            this.serviceFactory = serviceFactory;
            this.cardIndexSearchFilterChooserService = cardIndexSearchFilterChooserService;
            this.applicationInfo = applicationInfo;
        }

        /// <summary>
        /// The view name is ignored; the feature is enabled only for the two module codes tested
        /// here.
        /// </summary>
        public bool CanExecuteSearchColumnFilter(string viewName)
        {
            return applicationInfo.ModuleCode == "HMF" || applicationInfo.ModuleCode == "FKF";
        }

        /// <summary>
        /// loadSettings supplies the parse mode and a column-name-to-checked map; applySettings is
        /// called only when a flag or the mode changed, and the method returns true exactly in that
        /// case.
        /// </summary>
        public bool ExecuteSearchColumnFilter(Func<(string, IDictionary<string, bool>)> loadSettings, Action<string, IDictionary<string, bool>> applySettings)
        {
            var settings = loadSettings();
            // Rows are sorted by column name, so the dialog lists them alphabetically; the query
            // is deferred, so Compare later re-projects it from the loaded map and does not see
            // the dialog's edits.
            var searchFilters = CreateSearchFilters(settings.Item2.Select(i => new SearchColumnUserSettings { IsChecked = i.Value, ColumnName = i.Key }).OrderBy(i => i.ColumnName));
            var searchPanelParseMode = settings.Item1;

            var result = ShowSearchSettingsDialog(searchPanelParseMode, searchFilters);

            if (result.OperationResult == MessageResult.Yes)
            {
                var searchFilter = metadataDTOFactory.CreateFromData<SearchFilterForm>(result.ResultData);

                // ToDictionary below throws if the returned form holds two rows with the same
                // column name.
                var currentGridState = GetCurrentGridState(searchFilter);

                // Example: loaded {A:true, B:false} with the dialog returning A unchecked gives
                // Compare -1, so the new state is applied even if the mode is unchanged.
                if (Compare(searchFilters, currentGridState) != 0 || searchPanelParseMode != searchFilter.SearchPanelParseMode.Value)
                {
                    applySettings(searchFilter.SearchPanelParseMode.Value, currentGridState.ToDictionary(x => x.ColumnName, x => x.IsChecked));

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Card index variant: settings come from the chooser service, and changes are persisted
        /// there and then written onto the live column definition.
        /// </summary>
        public bool ExecuteSearchColumnFilter(ICardIndexColumnsSearchSettings columnsSearchSettings)
        {
            var settings = cardIndexSearchFilterChooserService.LoadSettings(columnsSearchSettings.ColumnsDefinition);
            var searchFilters = CreateSearchFilters(settings.Item1);
            // An empty stored mode falls back to the mode currently set on the column settings
            // object.
            var searchPanelParseMode = !string.IsNullOrEmpty(settings.Item2) ? settings.Item2 : columnsSearchSettings.SearchPanelParseMode;

            var result = ShowSearchSettingsDialog(searchPanelParseMode, searchFilters);

            if (result.OperationResult == MessageResult.Yes)
            {
                var searchFilter = metadataDTOFactory.CreateFromData<SearchFilterForm>(result.ResultData);

                var currentGridState = GetCurrentGridState(searchFilter);

                // The mode check uses the value currently on columnsSearchSettings, not the
                // possibly stored one shown in the dialog.
                if (Compare(searchFilters, currentGridState) != 0 || columnsSearchSettings.SearchPanelParseMode != searchFilter.SearchPanelParseMode.Value)
                {
                    // Saving runs before the live definition is updated, so the stored settings
                    // match what the grid gets.
                    cardIndexSearchFilterChooserService.UpdateSettings(columnsSearchSettings.ColumnsDefinition, currentGridState, searchFilter.SearchPanelParseMode.Value);
                    ApplySearchColumnSettings(columnsSearchSettings, currentGridState, searchFilter.SearchPanelParseMode.Value);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the form from the given mode and rows, wires the parse-mode dictionary and the
        /// data operations service, and returns the popup result unchanged to the caller.
        /// </summary>
        private PopupServiceResult ShowSearchSettingsDialog(string searchPanelParseMode, IEnumerable<SearchFilterLight> searchFilters)
        {
            var dictionaryElements = new[]
            {
                new DictionaryElement { Shortcut = "Mixed", Title = "Mieszany (mixed)" },
                new DictionaryElement { Shortcut = "Exact", Title = "Dokładny (exact)" },
                new DictionaryElement { Shortcut = "Or", Title = "Lub (or)" },
                new DictionaryElement { Shortcut = "And", Title = "I (and)" }
            };

            // Registers the four parse modes under a fixed dictionary name so the form can offer
            // them as choices; the entry is rewritten on every call.
            memoryElementsRepository.CreateOrUpdateDictionary("SearchPanelParseModeDictionary", dictionaryElements);
            var dataForm = metadataDTOFactory.Create<SearchFilterForm>("SearchFilterForm", true);
            dataForm.SearchPanelParseMode.Value = searchPanelParseMode;
            dataForm.SearchFilters.AddItems<SearchFilterLight, SearchFilter>(searchFilters.ToList(), SearchFilterLight.Props);
            dataForm.SearchFilters.SetModified();
            dataForm.SetModified();

            // The cast throws InvalidCastException if the factory returns any other type.
            var searchColumnFilterDataOperationsService = (SearchColumnFilterDataOperationsService)serviceFactory.ConstructService(typeof(SearchColumnFilterDataOperationsService));

            // Metadata and initial data both use the "SearchFilterForm" key; with YesNo buttons,
            // callers act only on Yes.
            var popupArgs = new PopupServiceArgs
            {
                DataMetadata = dataMetadataService.GetDataMetadataXml("SearchFilterForm"),
                UiMetadata = uIMetadataRepository.GetUIMetadata("SearchFilterForm"),
                InitialData = dataForm.Xml,
                PossibleButtons = PossibleResults.YesNo,
                DataOperationsService = searchColumnFilterDataOperationsService
            };

            var popupPresentationArgs = new PopupServicePresentationArgs
            {
                Title = "Opcje wyszukiwania po kolumnach",
                Width = 300,
                Height = 350,
                WindowType = WindowType.Window,
                IsSingleInstanceWindow = false
            };

            return popupUIService.Show(popupArgs, popupPresentationArgs);
        }

        /// <summary>
        /// Returns -1 when any row in data1 has a same-named entry in data2 with a different flag,
        /// otherwise 0; names found in only one side are ignored, so this is an equality test, not
        /// an ordering.
        /// </summary>
        private int Compare(IEnumerable<SearchFilterLight> data1, IEnumerable<SearchColumnUserSettings> data2)
        {
            foreach (var item in data1)
            {
                // Example: data1 {A:active} and data2 {A:unchecked} returns -1; data2
                // {C:unchecked} alone returns 0.
                if (data2.Any(x => x.ColumnName == item.Name && x.IsChecked != item.IsActive))
                    return -1;
            }

            return 0;
        }

        /// <summary>
        /// Projects the dialog's rows back into column settings; the result is deferred and is
        /// evaluated each time it is enumerated.
        /// </summary>
        private IEnumerable<SearchColumnUserSettings> GetCurrentGridState(SearchFilterForm searchFilterForm)
        {
            return searchFilterForm.SearchFilters.GetItems<SearchFilterLight>(SearchFilterLight.Props).Select(i => new SearchColumnUserSettings
            {
                IsChecked = i.IsActive,
                ColumnName = i.Name
            });
        }

        private IEnumerable<SearchFilterLight> CreateSearchFilters(IEnumerable<SearchColumnUserSettings> cardIndexColumns)
        {
            return cardIndexColumns.Select(c => CreateSearchFilterPosition(c));
        }

        private SearchFilterLight CreateSearchFilterPosition(SearchColumnUserSettings column)
        {
            return new SearchFilterLight
            {
                IsActive = column.IsChecked,
                Name = column.ColumnName,
            };
        }

        /// <summary>
        /// Re-applies stored settings without a dialog; returns true if any column flag or the
        /// parse mode changed.
        /// </summary>
        public bool ApplySearchColumnSettings(ICardIndexColumnsSearchSettings columnsSearchSettings)
        {
            var settings = cardIndexSearchFilterChooserService.LoadSettings(columnsSearchSettings.ColumnsDefinition);

            return ApplySearchColumnSettings(columnsSearchSettings, settings.Item1, settings.Item2);
        }

        private bool ApplySearchColumnSettings(ICardIndexColumnsSearchSettings columnsSearchSettings, IEnumerable<SearchColumnUserSettings> columns, string searchPanelParseMode)
        {
            var result = ApplySearchColumnSettings(columnsSearchSettings.ColumnsDefinition, columns);

            // A null or empty stored mode leaves the current mode untouched and does not count as
            // a change.
            var searchPanelModeModified = !string.IsNullOrEmpty(searchPanelParseMode) && columnsSearchSettings.SearchPanelParseMode != searchPanelParseMode;

            if (searchPanelModeModified)
            {
                columnsSearchSettings.SearchPanelParseMode = searchPanelParseMode;
            }

            return result || searchPanelModeModified;
        }

        /// <summary>
        /// Only columns shown in the column chooser are considered; settings are matched to columns
        /// by HeaderText against ColumnName, and settings with no matching column are ignored.
        /// </summary>
        private bool ApplySearchColumnSettings(ICardIndexColumnsDefinition columnsDefinition, IEnumerable<SearchColumnUserSettings> columns)
        {
            bool result = false;

            // With no stored settings, nothing is touched and false is returned.
            if (!columns.Any())
            {
                return result;
            }

            foreach (var column in columnsDefinition.ColumnDescriptions.Where(c => c.ShowInColumnChooser))
            {
                // Picks only a setting whose flag differs from the column's; if a name appears
                // twice, the first differing entry wins.
                var changedColumnSettings = columns.FirstOrDefault(c => c.ColumnName == column.HeaderText && c.IsChecked != column.IncludeInSerachPanel);

                if (changedColumnSettings != null)
                {
                    column.IncludeInSerachPanel = changedColumnSettings.IsChecked;

                    result = true;
                }
            }

            return result;
        }
    }
}
