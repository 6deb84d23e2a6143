/*
 * Stores and reads XML previews of documents in the SodCloudDocumentPreviews table, keyed by
 * document GUID, through DbAccess with positional @pN parameters. Add writes the preview as XML
 * text. The reads share one column list and one Map, which parses that text back into an
 * XDocument. IsExist counts the matching rows, and Remove reports whether its delete touched any
 * row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using Sage.PL.Common.Business.Infrastructure.DAL;
using Sage.PL.Common.Business.Interfaces.SodCloud.DTO;
using Sage.PL.Common.Business.Interfaces.SodCloud.Repositories;

namespace Sage.PL.Common.Business.Infrastructure.SodCloud.Repositories
{
    public class SodCloudDocumentPreviewsRepository : ISodCloudDocumentPreviewsRepository
    {
        private const string Select = "SELECT DocumentGuid, SodDocumentPreview, DocumentFetchTime FROM SodCloudDocumentPreviews";

        public void Add(SodCloudDocumentPreviewDTO preview)
        {
            // A null preview is written as a null column, not as an empty string.
            DbAccess.Execute("INSERT INTO SodCloudDocumentPreviews (DocumentGuid, SodDocumentPreview, DocumentFetchTime) VALUES (@p0, @p1, @p2)",
                preview.DocumentGuid, preview.SodDocumentPreview?.ToString(), preview.DocumentFetchTime);
        }

        public SodCloudDocumentPreviewDTO GetById(Guid documentGuid)
        {
            // FirstOrDefault gives null when no row has the GUID.
            return DbAccess.Query(Select + " WHERE DocumentGuid = @p0", Map, documentGuid).FirstOrDefault();
        }

        public IEnumerable<SodCloudDocumentPreviewDTO> GetByList(IList<Guid> documentGuids)
        {
            // An empty list returns an empty result without any query.
            if (documentGuids.Count == 0)
            {
                return new List<SodCloudDocumentPreviewDTO>();
            }
            // InList is given the count so that its placeholders line up with the GUIDs passed
            // after it, in the same order.
            return DbAccess.Query(Select + " WHERE DocumentGuid IN " + DbAccess.InList(documentGuids.Count), Map,
                documentGuids.Cast<object>().ToArray());
        }

        public bool IsExist(Guid documentGuid)
        {
            return Convert.ToInt32(DbAccess.Scalar("SELECT COUNT(*) FROM SodCloudDocumentPreviews WHERE DocumentGuid = @p0", documentGuid)) > 0;
        }

        public bool Remove(Guid documentGuid)
        {
            return DbAccess.Execute("DELETE FROM SodCloudDocumentPreviews WHERE DocumentGuid = @p0", documentGuid) > 0;
        }

        private static SodCloudDocumentPreviewDTO Map(IDataRecord r)
        {
            // The column is read as a string first, so a null value gives a null preview instead
            // of reaching XDocument.Parse.
            var preview = r.Get<string>("SodDocumentPreview");
            return new SodCloudDocumentPreviewDTO
            {
                DocumentGuid = r.Get<Guid>("DocumentGuid"),
                SodDocumentPreview = preview == null ? null : XDocument.Parse(preview),
                DocumentFetchTime = r.Get<DateTime>("DocumentFetchTime")
            };
        }
    }
}
