/*
 * Gives the data for one object's HTML preview, by its definition, its id and extra parameters.
 */
using System.Collections.Generic;

namespace Sage.PL.Common.Business.Interfaces.HtmlPreview.Repositories
{
    public interface IHtmlPreviewDataRepository
    {
        string GetData(HtmlPreviewDefinition definition, int id, Dictionary<string, object> additionalParameters);
    }
}
