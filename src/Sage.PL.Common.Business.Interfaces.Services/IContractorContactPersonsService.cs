/*
 * Declares listing a contractor's contacts and removing contacts. Removal returns an int sequence,
 * with the warnings given either as one text or as separate strings.
 */
using System.Collections.Generic;
using Sage.PL.Common.Business.Interfaces.ContactPersons.DTO;

namespace Sage.PL.Common.Business.Interfaces.Services
{
    public interface IContractorContactPersonsService
    {
        IEnumerable<Contact> GetContactsWithContractor(int contactorId);
        IEnumerable<int> RemoveContacts(IEnumerable<int> ids, out string warning);
        IEnumerable<int> RemoveContacts(IEnumerable<int> ids, out IEnumerable<string> warnings);
    }
}
