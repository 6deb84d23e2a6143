/*
 * Holds one document's preview as XML, keyed by the document's Guid, along with the time the
 * preview was fetched.
 */
using System;
using System.Xml.Linq;

namespace Sage.PL.Common.Business.Interfaces.SodCloud.DTO
{
    public class SodCloudDocumentPreviewDTO
    {
        public Guid DocumentGuid { get; set; }
        public XDocument SodDocumentPreview { get; set; }
        public DateTime DocumentFetchTime { get; set; }
    }
}
