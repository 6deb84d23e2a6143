using System.Collections.Generic;

namespace Sage.PL.Common.Business.Interfaces.ContactPerson
{
    public interface IContactsDocumentUseRepository
    {
        IEnumerable<int> GetContactIdsUsedInDocuments(IEnumerable<int> ids);
        IEnumerable<string> GetContactDeleteFailMessages(IEnumerable<int> ids);
        /// <summary>The messages in one text; null when there is none.</summary>
        string GetContactDeleteFailMessage(IEnumerable<int> ids);
    }
}
