/*
 * Wraps one row of a contact person's ContactDetails: its type as an int, an icon text, content,
 * document types and a default flag.
 */
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Business.Interfaces.Metadata.DTO
{
    /// <summary>A row of a contact person's ContactDetails.</summary>
    public class ContactDetail : MetadataDTOWrapper
    {
        /// <summary>
        /// The codes that Type holds as an int; Email's 3 equals
        /// ContactDetailType.ContactDetailForDocument.
        /// </summary>
        public enum CMType
        {
            Phone = 1,
            Mobile = 2,
            Email = 3,
            Fax = 4,
            Www = 5,
            Other = 6
        }

        public DataField<int> Type => Field<int>(nameof(Type));
        /// <summary>
        /// ContactPerson.AddContactDetail sets this to the type's number as text, for example "3"
        /// for Email.
        /// </summary>
        public DataField<string> TypeIcon => Field<string>(nameof(TypeIcon));
        public DataField<string> Content => Field<string>(nameof(Content));
        /// <summary>Document types (ContactPersonDocumentTypes) separated by commas; e-mails only.</summary>
        public DataField<string> DocumentTypes => Field<string>(nameof(DocumentTypes));
        public DataField<bool> IsDefault => Field<bool>(nameof(IsDefault));
    }
}
