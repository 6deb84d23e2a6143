/*
 * Reads and writes rows of the Attachments table through DbAccess, passing arguments in @p0, @p1,
 * … order. An attachment can carry stored Content bytes or a UrlLink. IsLinkAttachment and
 * IsContentAttachment check which column is set. The list query leaves out Content, which
 * GetAttachmentContent fetches separately. Tags are stored as one comma-joined string and split
 * back into an array on read. Each call opens its own connection, so no two statements here share
 * a transaction.
 */
using System;
using System.Collections.Generic;
using Sage.PL.Common.Business.Infrastructure.DAL;
using Sage.PL.Common.Business.Interfaces.Attachments;
using Sage.PL.Common.Business.Interfaces.Attachments.DTO;

namespace Sage.PL.Common.Business.Infrastructure.Attachments.Repositories
{
    /// <summary>Attachments of an owner (its type and id): a file's content or a link; tags kept comma-separated.</summary>
    public class AttachmentsRepository : IAttachmentsRepository
    {
        public IEnumerable<AttachmentMetadata> GetAttachmentsByOwner(string ownerType, int ownerId)
        {
            // Rows are ordered by Id. A NULL Tags column becomes an empty array, and empty pieces
            // are dropped, so "a,,b" reads as ["a", "b"]. A NULL IsPrivate reads as false, and
            // NULL CreatedByUserId or OwnerId read as 0.
            return DbAccess.Query("SELECT Id, Name, Description, OwnerType, OwnerId, CreatedByUserId, CreatedDateTime, ModuleCode, ShouldSend, IsPrivate, UrlLink, Tags, " +
                "SentByUserId, SentDateTime, EmailRecipients, ContentType FROM Attachments WHERE OwnerType = @p0 AND OwnerId = @p1 ORDER BY Id", r => new AttachmentMetadata
            {
                Id = r.Get<int>("Id"),
                Name = r.Get<string>("Name"),
                Description = r.Get<string>("Description"),
                OwnerType = r.Get<string>("OwnerType"),
                OwnerId = r.Get<int>("OwnerId"),
                CreatedByUserId = r.Get<int>("CreatedByUserId"),
                CreatedDateTime = r.Get<DateTime>("CreatedDateTime"),
                ModuleCode = r.Get<string>("ModuleCode"),
                ShouldSend = r.Get<int?>("ShouldSend"),
                IsPrivate = r.Get<bool>("IsPrivate"),
                UrlLink = r.Get<string>("UrlLink"),
                Tags = (r.Get<string>("Tags") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries),
                SentByUserId = r.Get<int?>("SentByUserId"),
                SentDateTime = r.Get<DateTime?>("SentDateTime"),
                EmailRecipients = r.Get<string>("EmailRecipients"),
                ContentType = r.Get<string>("ContentType")
            }, ownerType, ownerId);
        }

        /// <summary>
        /// Returns null when there is no row or Content is NULL, because Scalar turns DBNull into
        /// null and the cast keeps it null.
        /// </summary>
        public byte[] GetAttachmentContent(int id) => (byte[])DbAccess.Scalar("SELECT Content FROM Attachments WHERE Id = @p0", id);

        public void UpdateAttachment(AttachmentUpdate update)
        {
            // ShouldSend is stored as a number: null stays NULL, true becomes 2 and false becomes
            // 1. GetAttachmentsByOwner returns this stored int? unchanged, not as a bool.
            DbAccess.Execute("UPDATE Attachments SET Description = @p1, ShouldSend = @p2, IsPrivate = @p3, Tags = @p4 WHERE Id = @p0",
                update.Id, update.Description, update.ShouldSend == null ? (int?)null : update.ShouldSend.Value ? 2 : 1,
                update.IsPrivate, string.Join(",", update.Tags));
        }

        /// <summary>
        /// True only when the row exists and its UrlLink is not NULL. A missing id gives false.
        /// </summary>
        public bool IsLinkAttachment(int id) => DbAccess.Scalar("SELECT 1 FROM Attachments WHERE Id = @p0 AND UrlLink IS NOT NULL", id) != null;

        public string GetAttachmentUrlLink(int id) => (string)DbAccess.Scalar("SELECT UrlLink FROM Attachments WHERE Id = @p0", id);

        public bool IsContentAttachment(int id) => DbAccess.Scalar("SELECT 1 FROM Attachments WHERE Id = @p0 AND Content IS NOT NULL", id) != null;

        /// <summary>
        /// Returns the Id that DbAccess.Insert reports for the new row.
        /// </summary>
        public int CreateAttachment(AttachmentMetadata metadata, byte[] content)
        {
            // Null Tags are stored as an empty string. The Sent* and EmailRecipients columns are
            // not written here.
            return DbAccess.Insert("INSERT INTO Attachments (Name, Description, OwnerType, OwnerId, CreatedByUserId, CreatedDateTime, ModuleCode, ShouldSend, IsPrivate, UrlLink, Tags, Content) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11)",
                metadata.Name, metadata.Description, metadata.OwnerType, metadata.OwnerId, metadata.CreatedByUserId, metadata.CreatedDateTime,
                metadata.ModuleCode, metadata.ShouldSend, metadata.IsPrivate, metadata.UrlLink, string.Join(",", metadata.Tags ?? new string[0]), content);
        }

        /// <summary>
        /// Only the attachment row itself is deleted.
        /// </summary>
        public void DeleteAttachment(int id) => DbAccess.Execute("DELETE FROM Attachments WHERE Id = @p0", id);
    }
}
