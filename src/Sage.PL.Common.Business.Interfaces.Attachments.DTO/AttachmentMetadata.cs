/*
 * Carries one attachment's stored description: its owner as a type and id, its creator and
 * creation time, module, send state, sender and recipients, privacy, tags, URL link and content
 * type.
 */
using System;
using System.Collections.Generic;

namespace Sage.PL.Common.Business.Interfaces.Attachments.DTO
{
    public class AttachmentMetadata
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string OwnerType { get; set; }
        public int OwnerId { get; set; }
        public int CreatedByUserId { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public string ModuleCode { get; set; }
        /// <summary>Null or 0: as the document decides, 1: not sent, 2: sent.</summary>
        public int? ShouldSend { get; set; }
        public bool IsPrivate { get; set; }
        public string UrlLink { get; set; }
        /// <summary>
        /// Starts as an empty list, so a new instance can be enumerated without a null check.
        /// </summary>
        public IEnumerable<string> Tags { get; set; } = new List<string>();
        /// <summary>Image type of an external attachment (its attribute in the preview data).</summary>
        public string Type { get; set; }
        public int? SentByUserId { get; set; }
        public DateTime? SentDateTime { get; set; }
        public string EmailRecipients { get; set; }
        public string ContentType { get; set; }
    }
}
