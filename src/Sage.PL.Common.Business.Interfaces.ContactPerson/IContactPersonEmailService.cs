/*
 * Declares reading a contractor's contact e-mails for a document type, either as one text joined
 * by spearator or as a list, optionally including the main address.
 */
using System.Collections.Generic;
using Sage.PL.Common.Business.Interfaces.ContactPersons.Enums;

namespace Sage.PL.Common.Business.Interfaces.ContactPerson
{
    public interface IContactPersonEmailService
    {
        string GetEmailsFromContractorId(int contractorId, ContactPersonDocumentTypes type, string spearator, bool useAlsoMainEmailAddress);
        List<string> GetEmailListFromContractorId(int contractorId, ContactPersonDocumentTypes type, bool useAlsoMainEmailAddress);
    }
}
