/*
 * Returns a finished HTML preview with the data name and id it was made for, plus its related
 * files as strings.
 */
using System.Collections.Generic;

namespace Sage.PL.Common.Business.Interfaces.HtmlPreview.Services
{
    public class HtmlCreationResult
    {
        public string DataName { get; set; }
        public int Id { get; set; }
        public string Html { get; set; }
        public List<string> RelatedFiles { get; set; }
    }
}
