using Sage.PL.Common.Business.Interfaces.HtmlPreview.Enums;

namespace Sage.PL.Common.Business.Interfaces.HtmlPreview
{
    /// <summary>Where attachments go in the data (Path of the element, under its parent); Tags (comma-separated) filter built-in ones.</summary>
    public class AttachmentDefinition
    {
        public AttachmentKind Kind { get; set; }
        public string Path { get; set; }
        public string Tags { get; set; }
    }
}
