/*
 * Declares reading contacts together with their contractor's id and name: one by id, several by
 * ids, or all of them.
 */
using System.Collections.Generic;
using Sage.PL.Common.Business.Interfaces.ContactPersons.DTO;

namespace Sage.PL.Common.Business.Interfaces.ContactPersons
{
    public interface IContactPersonsService
    {
        ContractorContactPersonDTO GetContactById(int id);
        IEnumerable<ContractorContactPersonDTO> GetContactDtos(IEnumerable<int> ids);
        IEnumerable<ContractorContactPersonDTO> GetAllContactDtos();
    }
}
