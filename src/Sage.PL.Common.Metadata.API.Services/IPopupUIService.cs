/*
 * Shows forms and message boxes and returns the button picked; the two Show overloads take the
 * same arguments in another order, and the first has no form name.
 */
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.API.Services
{
    public interface IPopupUIService
    {
        PopupServiceResult Show(PopupServiceArgs args, PopupServicePresentationArgs presentationArgs);
        PopupServiceResult Show(string name, PopupServicePresentationArgs presentationArgs, PopupServiceArgs args);
        MessageResult ShowQuestion(string question);
        MessageResult ShowMessage(string message, PossibleResults possibleResults, MessageType messageType, PopupServicePresentationArgs presentationArgs);
    }
}
