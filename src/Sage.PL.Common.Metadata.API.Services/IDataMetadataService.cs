/*
 * Declares fetching named data metadata either as XML text or as an XDocument.
 */
using System.Xml.Linq;

namespace Sage.PL.Common.Metadata.API.Services
{
    public interface IDataMetadataService
    {
        string GetDataMetadataXml(string dataName);
        XDocument GetDataMetadataXDoc(string dataName);
    }
}
