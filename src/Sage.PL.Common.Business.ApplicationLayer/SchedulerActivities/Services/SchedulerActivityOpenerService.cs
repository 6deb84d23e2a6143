/*
 * Opens the scheduler activity window. It loads the data and UI metadata stored under the
 * SchedulerActivity key and requests no result buttons. It then shows them through the popup
 * service as a 600 by 600 single-instance window titled for a new activity. The overload taking
 * contact ids makes the same parameterless call.
 */
using System.Collections.Generic;
using Sage.PL.Common.Business.Interfaces.Services;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Enums;
using Sage.PL.Common.Metadata.API.Services;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.Repositories;

namespace Sage.PL.Common.Business.ApplicationLayer.SchedulerActivities.Services
{
    public class SchedulerActivityOpenerService : ISchedulerActivityOpenerService
    {
        private readonly IDataMetadataService _dataMetadataService;
        private readonly IUIMetadataRepository _uIMetadataRepository;
        private readonly IPopupUIService _popupUIService;

        public SchedulerActivityOpenerService(IDataMetadataService dataMetadataService,
            IUIMetadataRepository uIMetadataRepository, IPopupUIService popupUIService)
        {
            _dataMetadataService = dataMetadataService;
            _uIMetadataRepository = uIMetadataRepository;
            _popupUIService = popupUIService;
        }

        public void OpenSchedulerActivity()
        {
            // Both metadata lookups use the same key, so the data definition and the UI definition
            // must be stored under matching names.
            var popupServiceArgs = new PopupServiceArgs
            {
                DataMetadata = _dataMetadataService.GetDataMetadataXml("SchedulerActivity"),
                UiMetadata = _uIMetadataRepository.GetUIMetadata("SchedulerActivity"),
                PossibleButtons = Sage.PL.Common.Interfaces.PossibleResults.None
            };

            var popupServicePresentationArgs = new PopupServicePresentationArgs
            {
                Title = "Nowa czynność",
                Width = 600,
                Height = 600,
                WindowType = WindowType.Window,
                IsSingleInstanceWindow = true
            };
            
            _popupUIService.Show(popupServiceArgs, popupServicePresentationArgs);
        }

        public void OpenSchedulerActivity(IEnumerable<int> contactsIds)
        {
            OpenSchedulerActivity();
        }
    }
}
