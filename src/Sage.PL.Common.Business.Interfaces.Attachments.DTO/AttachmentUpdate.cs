/*
 * Carries the fields an update gives for the attachment with this Id; ShouldSend is a nullable
 * bool here, not an int code.
 */
using System.Collections.Generic;

namespace Sage.PL.Common.Business.Interfaces.Attachments.DTO
{
    public class AttachmentUpdate
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public bool? ShouldSend { get; set; }
        public bool IsPrivate { get; set; }
        public List<string> Tags { get; set; }
    }
}
