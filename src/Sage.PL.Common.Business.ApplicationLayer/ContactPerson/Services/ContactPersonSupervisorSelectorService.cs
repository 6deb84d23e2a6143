/*
 * Lets the user pick one supervisor for a set of contact persons and stores it for all of them.
 * SelectSupervisor shows a popup built from the ContactPersonSupervisorSelector data and UI
 * metadata. The popup is seeded with a DTO carrying only the number of selected rows, and on OK
 * its returned data is read back into the same DTO type. The supervisor is written through the
 * contact person repository only when a positive id was chosen, and the method returns true
 * exactly in that case.
 */
using System.Collections.Generic;
using System.Linq;
using Sage.PL.App.Interfaces;
using Sage.PL.Common.Business.Interfaces.ContactPerson;
using Sage.PL.Common.Business.Interfaces.Metadata.DTO;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Metadata.API;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Enums;
using Sage.PL.Common.Metadata.API.Extensions;
using Sage.PL.Common.Metadata.API.Services;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.Repositories;
using Sage.PL.Common.Tools;
using Sage.PL.Users.Interfaces.Services;
using Symfonia.Common.DAL;


namespace Sage.PL.Common.Business.ApplicationLayer.ContactPerson.Services
{
    public class ContactPersonSupervisorSelectorService:IContactPersonSupervisorSelectorService
    {
        private readonly IPopupUIService _popupUIService;
        private readonly IDataMetadataService _dataMetadataService;
        private readonly IUIMetadataRepository _uIMetadataRepository;
        private readonly IMetadataDTOFactory _meatadataDTOFactory;
        private readonly IContactPersonRepository _contactPersonRepository;

        public ContactPersonSupervisorSelectorService(IPopupUIService popupUIService,
                                                      IDataMetadataService dataMetadataService,
                                                      IUIMetadataRepository uIMetadataRepository,
                                                      IMetadataDTOFactory metadataDTOFactory,
                                                      IContactPersonRepository contactPersonRepository)
        {
            _popupUIService = popupUIService;
            _dataMetadataService = dataMetadataService;
            _uIMetadataRepository = uIMetadataRepository;
            _meatadataDTOFactory = metadataDTOFactory;
            _contactPersonRepository = contactPersonRepository;
        }

        public bool SelectSupervisor(IEnumerable<int> selectedIds)
        {
            // A null or empty selection returns false without opening the popup.
            if (selectedIds == null || selectedIds.Count() == 0) return false;

            var result = ShowPopup(selectedIds.Count());
            if (result.OperationResult == MessageResult.OK)
            {
                var model =_meatadataDTOFactory.CreateFromData<ContactPersonSupervisorSelector>(result.ResultData);
                // A cancelled dialog, or OK with no supervisor chosen (an id of zero or less),
                // returns false and writes nothing. Otherwise every selected id gets the same
                // supervisor in one repository call.
                if (model.SupervisorId.Value > 0)
                {
                    _contactPersonRepository.SetSupervisor(selectedIds, model.SupervisorId.Value);
                    return true;
                }
            }

            return false;
        }

        private PopupServiceResult ShowPopup(int selectedRows)
        {
            // The popup receives only the count of selected rows; the ids themselves stay in
            // SelectSupervisor until the repository call.
            var viewModel = _meatadataDTOFactory.Create<ContactPersonSupervisorSelector>("ContactPersonSupervisorSelector", true);

            viewModel.SelectedRows.Value = selectedRows;

            PopupServiceArgs popupServiceArgs = CreatePopupServiceArgs(viewModel);
            PopupServicePresentationArgs popupPresentationArgs = CreatePopupPresentationArgs();
            return (_popupUIService.Show(popupServiceArgs, popupPresentationArgs));
        }


        private PopupServicePresentationArgs CreatePopupPresentationArgs()
        {
            return new PopupServicePresentationArgs
            {
                Title = "Zmiana opiekuna",
                Width = 360,
                Height = 100,
                WindowType = WindowType.ModalDialogWindow,
                IsSingleInstanceWindow = false

            };
        }

        /// <summary>
        /// Data metadata, UI metadata and the view model all use the same name, and the initial
        /// data is the DTO's Xml.
        /// </summary>
        private PopupServiceArgs CreatePopupServiceArgs(ContactPersonSupervisorSelector dto)
        {
            return new PopupServiceArgs
            {
                DataMetadata = _dataMetadataService.GetDataMetadataXml("ContactPersonSupervisorSelector"),
                UiMetadata = _uIMetadataRepository.GetUIMetadata("ContactPersonSupervisorSelector"),
                InitialData = dto.Xml,
                PossibleButtons = PossibleResults.OkCancel
            };
        }
    }
}
