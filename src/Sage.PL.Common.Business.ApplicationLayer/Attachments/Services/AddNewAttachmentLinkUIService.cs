/*
 * Shows a popup form where the user enters a new attachment link, and returns both the popup
 * outcome and the link data. It creates a metadata-backed AddAttachmentLink object and passes its
 * XML to the popup as initial data. The form's data and UI metadata are fetched under the same
 * type name. When the user confirms, the edited XML is written back into the same object.
 */
using Sage.PL.Common.Business.Interfaces.Attachments;
using Sage.PL.Common.Business.Interfaces.Metadata.DTO;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Enums;
using Sage.PL.Common.Metadata.API.Services;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.Repositories;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.Tools;

namespace Sage.PL.Common.Business.ApplicationLayer.Attachments.Services
{
  public class AddNewAttachmentLinkUIService : IAddNewAttachmentLinkUIService
  {
    private readonly IPopupUIService _popupUIService;
    private readonly IDataMetadataService _dataMetadataService;
    private readonly IUIMetadataRepository _uiMetadataRepository;
    private readonly IMetadataDTOFactory _metadataDTOFactory;

    public AddNewAttachmentLinkUIService(
      IPopupUIService popupUIService,
      IDataMetadataService dataMetadataService,
      IUIMetadataRepository metadataRepository,
      IMetadataDTOFactory metadataDTOFactory)
    {
      _popupUIService = popupUIService;
      _dataMetadataService = dataMetadataService;
      _uiMetadataRepository = metadataRepository;
      _metadataDTOFactory = metadataDTOFactory;
    }

    public (PopupServiceResult, AddAttachmentLink) ShowAddNewAttachmentLinkPopup()
    {
      // The factory must return a MetadataDTOWrapper, because the object is cast below to read and
      // write its Xml; any other type throws InvalidCastException.
      var initialData = _metadataDTOFactory.Create<AddAttachmentLink>(nameof(AddAttachmentLink), true);

      var popupServiceArgs = new PopupServiceArgs
      {
        DataMetadata = _dataMetadataService.GetDataMetadataXml(nameof(AddAttachmentLink)),
        UiMetadata = _uiMetadataRepository.GetUIMetadata(nameof(AddAttachmentLink)),
        InitialData = ((MetadataDTOWrapper)initialData).Xml,
        PossibleButtons = PossibleResults.YesNoCancel,
        DataOperationsService = null,
      };
      var popupServicePresentationArgs = new PopupServicePresentationArgs
      {
        Title = "Dodaj nowy link",
        Width = 600,
        Height = 90,
        WindowType = WindowType.Simple
      };

      var popupServiceResult = _popupUIService.Show(popupServiceArgs, popupServicePresentationArgs);

      // Only a Yes answer copies the edited XML back. No or Cancel leave the factory's initial
      // content, so callers must check the returned result first.
      if(popupServiceResult.OperationResult == MessageResult.Yes)
      {
        ((MetadataDTOWrapper)initialData).Xml = popupServiceResult.ResultData;
      }

      // The link object is returned on every outcome, paired with the full popup result.
      return (popupServiceResult, initialData);
    }
  }
}
