/*
 * Declares the storage of attachments: listing one owner's metadata, reading content or a URL link
 * by id, telling link and content attachments apart, and creating, updating and deleting them.
 */
using System.Collections.Generic;
using Sage.PL.Common.Business.Interfaces.Attachments.DTO;

namespace Sage.PL.Common.Business.Interfaces.Attachments
{
    public interface IAttachmentsRepository
    {
        IEnumerable<AttachmentMetadata> GetAttachmentsByOwner(string ownerType, int ownerId);
        byte[] GetAttachmentContent(int id);
        void UpdateAttachment(AttachmentUpdate update);
        bool IsLinkAttachment(int id);
        string GetAttachmentUrlLink(int id);
        bool IsContentAttachment(int id);
        int CreateAttachment(AttachmentMetadata metadata, byte[] content);
        void DeleteAttachment(int id);
    }
}
