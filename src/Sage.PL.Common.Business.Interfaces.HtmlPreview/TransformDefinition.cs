/*
 * Names the XSLT file of a preview transform and its parameters; each parameter has a name, a
 * string value and an int Order.
 */
using System.Collections.Generic;

namespace Sage.PL.Common.Business.Interfaces.HtmlPreview
{
    public class TransformDefinition
    {
        public string XsltFileName { get; set; }
        public List<TransformParameter> Parameters { get; set; } = new List<TransformParameter>();
    }

    public class TransformParameter
    {
        public string Name { get; set; }
        public int Order { get; set; }
        public string Value { get; set; }
    }
}
