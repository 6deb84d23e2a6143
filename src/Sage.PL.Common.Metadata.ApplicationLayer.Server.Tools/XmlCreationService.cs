/*
 * Builds an empty data document from data metadata XML. It recurses through complex entries, so
 * the nesting of the data mirrors the metadata.
 */
using System.Linq;
using System.Xml.Linq;
using Sage.PL.Common.Metadata.API.Services;

namespace Sage.PL.Common.Metadata.ApplicationLayer.Server.Tools
{
    /// <summary>Initial data from data metadata: an element for each field; a list (IsList="true") starts empty.</summary>
    public class XmlCreationService : IXmlCreationService
    {
        public XDocument GetInitialDataFromXml(string dataMetadataXml)
        {
            return new XDocument(CreateElement(XDocument.Parse(dataMetadataXml).Root));
        }

        private static XElement CreateElement(XElement metadata)
        {
            // Every entry needs a Name child; without one this line throws.
            var element = new XElement(metadata.Element("Name").Value);
            // List entries get no children, so they start empty. A complex entry without
            // InnerElements also stays empty.
            if ((string)metadata.Attribute("IsList") != "true")
            {
                foreach (var inner in metadata.Element("InnerElements")?.Elements() ?? Enumerable.Empty<XElement>())
                {
                    // Only ComplexDataMetadata entries recurse; every other entry becomes one
                    // empty element named by its Name.
                    element.Add(inner.Name.LocalName == "ComplexDataMetadata"
                        ? CreateElement(inner)
                        : new XElement(inner.Element("Name").Value));
                }
            }
            return element;
        }
    }
}
