/*
 * Wraps the form data for adding a link attachment: its Name and UrlLink fields, each looked up by
 * property name.
 */
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Business.Interfaces.Metadata.DTO
{
    public class AddAttachmentLink : MetadataDTOWrapper
    {
        public DataField<string> Name => Field<string>(nameof(Name));
        public DataField<string> UrlLink => Field<string>(nameof(UrlLink));
    }
}
