/*
 * Holds a contractor's name, Nip and contact; the contact carries only an email address.
 */
namespace Sage.PL.Subjects.Interfaces.Contractors.DTO
{
    public class Contractor
    {
        public string Name { get; set; }
        public string Nip { get; set; }
        public ContractorContact Contact { get; set; }
    }

    public class ContractorContact
    {
        public string Email { get; set; }
    }
}
