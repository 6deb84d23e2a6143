/*
 * Lists the window kinds in which a popup can be presented.
 */
namespace Sage.PL.Common.Metadata.API.Enums
{
    public enum WindowType
    {
        Window,
        ModalDialogWindow,
        Simple,
        Dialog
    }
}
