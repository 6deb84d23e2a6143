/*
 * Shapes a contractor's contact for reading: its names, active flag, optional supervisor id and
 * list of contact details. Each detail has a ContactDetailType, its content, and its document
 * types held as one text rather than a list.
 */
using System.Collections.Generic;
using Sage.PL.Common.Business.Interfaces.ContactPersons.Enums;

namespace Sage.PL.Common.Business.Interfaces.ContactPersons.DTO
{
    /// <summary>A contact of a contractor.</summary>
    public class Contact
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string SurName { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public int? SupervisorId { get; set; }
        public List<ContactDetailDTO> ContactDetails { get; set; }
    }

    public class ContactDetailDTO
    {
        public ContactDetailType Type { get; set; }
        public string Content { get; set; }
        public string DocumentTypes { get; set; }
    }
}
