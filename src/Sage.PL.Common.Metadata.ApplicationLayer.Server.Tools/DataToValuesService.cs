/*
 * Reads and writes single values in XML data located by XPath. Text that is read is converted
 * through ValueConverter, and missing elements are created when writing.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Services;

namespace Sage.PL.Common.Metadata.ApplicationLayer.Server.Tools
{
    public class DataToValuesService : IDataToValuesService
    {
        public object GetValueByXPath(object data, string xpath, Type type)
        {
            // Data that is not already an XDocument is parsed from its ToString text, so an
            // XElement or an XML string both work.
            var document = data as XDocument ?? XDocument.Parse(data.ToString());
            // A path that matches nothing passes null to the converter.
            return ValueConverter.FromString(document.XPathSelectElement(xpath)?.Value, type);
        }

        public void SetValueByXPath(XDocument data, string xpath, string value)
        {
            var element = data.XPathSelectElement(xpath);
            if (element == null)
            {
                element = data.Root;
                // When the path matches nothing, it is walked from the root, and its first segment
                // is skipped as the root's own name. For example, "/Form/Address/City" adds
                // Address and then City under Form wherever they are missing.
                foreach (var name in xpath.Split('/').Where(p => p.Length > 0).Skip(1))
                {
                    var child = element.Element(name);
                    if (child == null)
                    {
                        element.Add(child = new XElement(name));
                    }
                    element = child;
                }
            }
            // A null value empties the element instead of removing it.
            element.Value = value ?? string.Empty;
        }
    }
}
