/*
 * Reads typed values from data and writes string values into an XDocument, each found by an XPath.
 */
using System;
using System.Xml.Linq;

namespace Sage.PL.Common.Metadata.API.Services
{
    public interface IDataToValuesService
    {
        object GetValueByXPath(object data, string xpath, Type type);
        void SetValueByXPath(XDocument data, string xpath, string value);
    }
}
