/*
 * Shows a modal dialog that asks the user for a marker for a set of selected rows, then writes
 * that marker to those rows through the tag repository. SelectMarker builds a MarkerSelection DTO
 * seeded with the row count and wraps it with the data and UI metadata stored under the
 * MarkerSelection name. It shows the popup, and on Ok rebuilds the DTO from the returned XML. Tags
 * change only when a marker value was chosen. The protected virtual factory and metadata methods
 * let a subclass swap the DTO or either metadata source without touching the popup flow.
 */
using Sage.PL.Common.Business.Interfaces.Common;
using Sage.PL.Common.Business.Interfaces.Metadata.DTO;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Interfaces.CardIndex;
using Sage.PL.Common.Metadata.API;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Services;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.Repositories;
using Sage.PL.Common.Tools;
using System.Collections.Generic;
using System.Linq;

namespace Sage.PL.Common.Business.ApplicationLayer.Services
{
    public class MarkerSelectionServiceWithGui<T> : IMarkerSelectionService<T>
    {
        private readonly IPopupUIService _popupUIService;
        protected readonly IDataMetadataService _dataMetadataService;
        protected readonly IUIMetadataRepository _uIMetadataRepository;
        protected readonly IMetadataDTOFactory _dtoFactory;
        private readonly ICardIndexTagRepository<T> _tagsRepository;

        public MarkerSelectionServiceWithGui(IPopupUIService popupUIService,
            IDataMetadataService dataMetadataService,
            IUIMetadataRepository uIMetadataRepository,
            IMetadataDTOFactory dtoFactory,
            ICardIndexTagRepository<T> tagsRepository)
        {
            _popupUIService = popupUIService;
            _dataMetadataService = dataMetadataService;
            _uIMetadataRepository = uIMetadataRepository;
            _dtoFactory = dtoFactory;
            _tagsRepository = tagsRepository;
        }

        public bool SelectMarker(IEnumerable<int> selectedIds)
        {
            // selectedIds is enumerated here for the count shown in the dialog and again in
            // SetTags.
            var result = ShowPopup(selectedIds.Count());

            if (result.OperationResult == MessageResult.Ok)
            {
                // The dialog's result XML is turned back into a DTO so the chosen marker can be
                // read.
                var markerSelection = _dtoFactory.CreateFromData<MarkerSelection>(result.ResultData);

                // Cancel, or Ok with no marker chosen, returns false and no tags are written.
                if (markerSelection.Marker.Value != null)
                {
                    // The chosen marker goes through MarkerHelper.GetVisibleValue before it is
                    // stored on every selected id.
                    _tagsRepository.SetTags(selectedIds, MarkerHelper.GetVisibleValue(markerSelection.Marker.Value));
                    return true;
                }
            }
            return false;
        }

        private PopupServiceResult ShowPopup(int selectedRows)
        {
            var markerSelection = CreateMarkerSelectionDto();
            // The row count must be set before CreatePopupServiceArgs reads markerSelection.Xml,
            // or the dialog would not show it.
            markerSelection.SelectedRows.Value = selectedRows;
            var popupArgs = CreatePopupServiceArgs(markerSelection);
            var presentationArgs = CreatePopupPresentationArgs();

            return _popupUIService.Show(popupArgs, presentationArgs);
        }

        protected virtual MarkerSelection CreateMarkerSelectionDto()
        {
            return _dtoFactory.Create<MarkerSelection>(nameof(MarkerSelection), true);
        }

        protected virtual string GetDataMetadataXml()
        {
            return _dataMetadataService.GetDataMetadataXml(nameof(MarkerSelection));
        }

        protected virtual string GetUIMetadata()
        {
            return _uIMetadataRepository.GetUIMetadata(nameof(MarkerSelection));
        }

        private PopupServicePresentationArgs CreatePopupPresentationArgs()
        {
            const string popupTitle = "Ustawienie znacznika dla wybranych elementów";
            // A fixed 360 by 100 dialog; IsSingleInstanceWindow false means this window is not
            // limited to a single instance.
            return new PopupServicePresentationArgs()
            {
                Title = popupTitle,
                Width = 360,
                Height = 100,
                WindowType = Metadata.API.Enums.WindowType.Dialog,
                IsSingleInstanceWindow = false
            };
        }

        private PopupServiceArgs CreatePopupServiceArgs(MarkerSelection markerSelection)
        {
            // InitialData is the DTO's XML at this moment, so only values set on it before this
            // call reach the dialog.
            return new PopupServiceArgs()
            {
                DataMetadata = GetDataMetadataXml(),
                UiMetadata = GetUIMetadata(),
                InitialData = markerSelection.Xml,
                PossibleButtons = PossibleResults.OkCancel,
            };
        }
    }
}
