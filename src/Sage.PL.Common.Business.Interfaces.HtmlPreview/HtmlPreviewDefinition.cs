using System.Collections.Generic;

namespace Sage.PL.Common.Business.Interfaces.HtmlPreview
{
    /// <summary>How an object's HTML preview is made: its data (the query, @p0 = the object's id), the XSLT, attachments, modifiers.</summary>
    public class HtmlPreviewDefinition
    {
        public string DataName { get; set; }
        public string Query { get; set; }
        public bool Transformation { get; set; }
        public TransformDefinition Transform { get; set; }
        public List<HtmlPreviewModifier> Modifiers { get; set; } = new List<HtmlPreviewModifier>();
        public List<AttachmentDefinition> Attachments { get; set; } = new List<AttachmentDefinition>();
    }

    /// <summary>Replacements in the HTML, made when the OData condition holds on the data (or there is none).</summary>
    public class HtmlPreviewModifier
    {
        public string Condition { get; set; }
        public List<HtmlPreviewModifierAction> Actions { get; set; } = new List<HtmlPreviewModifierAction>();
    }

    public class HtmlPreviewModifierAction
    {
        public string OldValue { get; set; }
        public string NewValue { get; set; }
    }
}
