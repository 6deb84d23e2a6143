/*
 * Loads a data name's metadata from the embedded "{name}.data.xml" resource, either as raw text or
 * as a parsed document.
 */
using System.Xml.Linq;
using Sage.PL.Common.Metadata.API;
using Sage.PL.Common.Metadata.API.Services;

namespace Sage.PL.Common.Metadata.ApplicationLayer.Server.Tools
{
    public class DataMetadataService : IDataMetadataService
    {
        public string GetDataMetadataXml(string dataName)
        {
            return MetadataResources.Read(dataName + ".data.xml");
        }

        public XDocument GetDataMetadataXDoc(string dataName)
        {
            var xml = GetDataMetadataXml(dataName);
            // A missing resource gives null instead of a parse error, but malformed XML still
            // throws from XDocument.Parse.
            return xml == null ? null : XDocument.Parse(xml);
        }
    }
}
