using System.Collections.Generic;
using Sage.PL.Common.Business.Interfaces.ContactPersons.DTO;

namespace Sage.PL.Common.Business.Interfaces.ContactPerson
{
    public interface IContactPersonRepository
    {
        ContractorContactPersonDTO GetContactWithContractor(int id);
        IEnumerable<ContractorContactPersonDTO> GetContactDtos(IEnumerable<int> ids);
        IEnumerable<ContractorContactPersonDTO> GetAllContactDtos();
        IEnumerable<Contact> GetContactsWithContactor(int contractorId);
        /// <summary>The contractor's contacts whose supervisor is the user.</summary>
        IEnumerable<Contact> GetContactsWithContactorForUser(int contractorId, int userId);
        /// <summary>The contractor's contacts with their contact details.</summary>
        IEnumerable<Contact> GetContactsWithContactorV2(int contractorId);
        void SetSupervisor(IEnumerable<int> ids, int supervisorId);
        /// <summary>Removes the contacts; notRemoved holds the ids it could not remove.</summary>
        void RemoveContacts(IEnumerable<int> ids, out IEnumerable<int> notRemoved);
    }
}
