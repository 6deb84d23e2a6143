/*
 * Exposes contact-person lookups as a thin pass-through. Each method forwards its argument
 * straight to the contact-person repository and returns the result unchanged, so filtering,
 * unknown ids and ordering are left to the repository.
 */
using Sage.PL.Common.Business.Interfaces.ContactPerson;
using Sage.PL.Common.Business.Interfaces.ContactPersons;
using Sage.PL.Common.Business.Interfaces.ContactPersons.DTO;
using System.Collections.Generic;

namespace Sage.PL.Common.Business.ApplicationLayer.ContactPersons.Services
{
    public class ContactPersonsService : IContactPersonsService
    {
        private readonly IContactPersonRepository _contactPersonRepository;

        public ContactPersonsService(IContactPersonRepository contactPersonRepository)
        {
            _contactPersonRepository = contactPersonRepository;
        }

        /// <summary>
        /// The single-contact read uses the repository's GetContactWithContractor query, while the
        /// two list reads use its Dto queries.
        /// </summary>
        public ContractorContactPersonDTO GetContactById(int id)
        {
            return _contactPersonRepository.GetContactWithContractor(id);
        }

        public IEnumerable<ContractorContactPersonDTO> GetContactDtos(IEnumerable<int> ids)
        {
            return _contactPersonRepository.GetContactDtos(ids);
        }

        public IEnumerable<ContractorContactPersonDTO> GetAllContactDtos()
        {
            return _contactPersonRepository.GetAllContactDtos();
        }
    }
}
