/*
 * Builds a form's initial data document from its data metadata XML.
 */
using System.Xml.Linq;

namespace Sage.PL.Common.Metadata.API.Services
{
    public interface IXmlCreationService
    {
        XDocument GetInitialDataFromXml(string dataMetadataXml);
    }
}
