/*
 * Pairs a contact's id and names with its contractor's id, which is nullable, and the contractor's
 * name.
 */
namespace Sage.PL.Common.Business.Interfaces.ContactPersons.DTO
{
    public class ContractorContactPersonDTO
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string SurName { get; set; }
        public string Name { get; set; }
        public int? ContractorId { get; set; }
        public string ContractorName { get; set; }
    }
}
