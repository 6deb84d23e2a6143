/*
 * Tells whether an AttachmentDefinition covers built-in or external attachments; BuildIn is the
 * default, 0.
 */
namespace Sage.PL.Common.Business.Interfaces.HtmlPreview.Enums
{
    public enum AttachmentKind
    {
        BuildIn,
        External
    }
}
