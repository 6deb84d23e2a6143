using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Sage.PL.Common.Business.Infrastructure.DAL;
using Sage.PL.Common.Business.Interfaces.HtmlPreview;
using Sage.PL.Common.Business.Interfaces.HtmlPreview.Repositories;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Business.Infrastructure.HtmlPreview
{
    /// <summary>
    /// The definition's query for the id (@p0); its first row as XML: the DataName element with an element per
    /// column. Binary values are given in base64, values that are XML as elements.
    /// </summary>
    public class HtmlPreviewDataRepository : IHtmlPreviewDataRepository
    {
        public string GetData(HtmlPreviewDefinition definition, int id, Dictionary<string, object> additionalParameters)
        {
            return DbAccess.Query(definition.Query, r => new XElement(definition.DataName,
                Enumerable.Range(0, r.FieldCount).Select(i => new XElement(r.GetName(i), Content(r.GetValue(i)))))
                , id).FirstOrDefault()?.ToString();
        }

        private static object Content(object value)
        {
            var text = value is byte[] bytes ? Convert.ToBase64String(bytes) : value is DBNull ? "" : ValueConverter.ToString(value);
            try
            {
                return text.StartsWith("<") ? XElement.Parse(text) : (object)text;
            }
            catch (XmlException)
            {
                return text;
            }
        }
    }
}
