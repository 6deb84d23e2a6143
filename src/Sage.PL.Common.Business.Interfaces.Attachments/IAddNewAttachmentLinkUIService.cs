/*
 * Declares a popup that asks for a new attachment link and returns the popup's outcome together
 * with the entered link.
 */
using Sage.PL.Common.Business.Interfaces.Metadata.DTO;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Business.Interfaces.Attachments
{
    public interface IAddNewAttachmentLinkUIService
    {
        (PopupServiceResult, AddAttachmentLink) ShowAddNewAttachmentLinkPopup();
    }
}
