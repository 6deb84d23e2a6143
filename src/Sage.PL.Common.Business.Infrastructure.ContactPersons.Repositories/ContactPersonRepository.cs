/*
 * Reads and updates ContactPersons, and their ContactDetails rows, through DbAccess. Two shared
 * SELECT texts are used. SelectWithContractor attaches the contractor's name for the DTO lists.
 * SelectOfContractor lists one contractor's people, and callers append conditions numbered from
 * @p1. Each statement runs on its own connection, except in RemoveContacts, which opens a
 * transaction per id for its two deletes.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Sage.PL.Common.Business.Infrastructure.DAL;
using Sage.PL.Common.Business.Interfaces.ContactPerson;
using Sage.PL.Common.Business.Interfaces.ContactPersons.DTO;
using Sage.PL.Common.Business.Interfaces.ContactPersons.Enums;

namespace Sage.PL.Common.Business.Infrastructure.ContactPersons.Repositories
{
    public class ContactPersonRepository : IContactPersonRepository
    {
        /// <summary>
        /// The LEFT JOIN keeps people without a contractor, whose ContractorId and ContractorName
        /// come back null.
        /// </summary>
        private const string SelectWithContractor = "SELECT p.Id, p.FirstName, p.SurName, p.Name, p.ContractorId, c.Name AS ContractorName " +
            "FROM ContactPersons p LEFT JOIN Contractors c ON c.Id = p.ContractorId";
        private const string SelectOfContractor = "SELECT Id, FirstName, SurName, Name, IsActive, SupervisorId FROM ContactPersons WHERE ContractorId = @p0";

        public ContractorContactPersonDTO GetContactWithContractor(int id)
        {
            // Returns null when no person has the id.
            return DbAccess.Query(SelectWithContractor + " WHERE p.Id = @p0", MapWithContractor, id).FirstOrDefault();
        }

        public IEnumerable<ContractorContactPersonDTO> GetContactDtos(IEnumerable<int> ids)
        {
            // The ids become positional arguments that line up with InList's placeholders. For
            // example, ids [4, 8] give IN (@p0, @p1). An empty list gives IN (NULL), which matches
            // no row.
            var args = ids.Cast<object>().ToArray();
            return DbAccess.Query(SelectWithContractor + " WHERE p.Id IN " + DbAccess.InList(args.Length), MapWithContractor, args);
        }

        public IEnumerable<ContractorContactPersonDTO> GetAllContactDtos()
        {
            return DbAccess.Query(SelectWithContractor, MapWithContractor);
        }

        public IEnumerable<Contact> GetContactsWithContactor(int contractorId)
        {
            return DbAccess.Query(SelectOfContractor, MapContact, contractorId);
        }

        public IEnumerable<Contact> GetContactsWithContactorForUser(int contractorId, int userId)
        {
            // A person whose SupervisorId is NULL never matches, since NULL = @p1 is not true.
            return DbAccess.Query(SelectOfContractor + " AND SupervisorId = @p1", MapContact, contractorId, userId);
        }

        public IEnumerable<Contact> GetContactsWithContactorV2(int contractorId)
        {
            // Query returns a filled List, so the loop sets ContactDetails on the same objects
            // that are returned. Each contact costs one extra query.
            var contacts = DbAccess.Query(SelectOfContractor, MapContact, contractorId);
            foreach (var contact in contacts)
            {
                // Type is cast from the stored int without a range check, and DocumentTypes stays
                // raw text.
                contact.ContactDetails = DbAccess.Query("SELECT Type, Content, DocumentTypes FROM ContactDetails WHERE ContactPersonId = @p0",
                    r => new ContactDetailDTO
                    {
                        Type = (ContactDetailType)r.Get<int>("Type"),
                        Content = r.Get<string>("Content"),
                        DocumentTypes = r.Get<string>("DocumentTypes")
                    }, contact.Id);
            }
            return contacts;
        }

        public void SetSupervisor(IEnumerable<int> ids, int supervisorId)
        {
            // supervisorId takes @p0, so the ids start at @p1. For ids [7, 9], args are
            // [supervisorId, 7, 9] and InList(2, 1) gives (@p1, @p2).
            var args = new object[] { supervisorId }.Concat(ids.Cast<object>()).ToArray();
            DbAccess.Execute("UPDATE ContactPersons SET SupervisorId = @p0 WHERE Id IN " + DbAccess.InList(args.Length - 1, 1), args);
        }

        public void RemoveContacts(IEnumerable<int> ids, out IEnumerable<int> notRemoved)
        {
            var failed = new List<int>();
            // ToList evaluates the ids once before any delete runs.
            foreach (var id in ids.ToList())
            {
                // Each id gets its own connection and transaction, so ids committed earlier stay
                // removed whatever happens to later ones.
                using (var connection = DbAccess.Open())
                using (var transaction = connection.BeginTransaction())
                {
                    DbAccess.Execute(transaction, "DELETE FROM ContactDetails WHERE ContactPersonId = @p0", id);
                    // If no person row was deleted, the transaction is not committed, so disposing
                    // it rolls back the details delete as well, and the id goes to notRemoved. A
                    // database error is not caught here and propagates instead.
                    if (DbAccess.Execute(transaction, "DELETE FROM ContactPersons WHERE Id = @p0", id) == 0)
                    {
                        failed.Add(id);
                    }
                    else
                    {
                        transaction.Commit();
                    }
                }
            }
            notRemoved = failed;
        }

        /// <summary>
        /// Column names must match the SelectWithContractor aliases.
        /// </summary>
        private static ContractorContactPersonDTO MapWithContractor(IDataRecord r)
        {
            return new ContractorContactPersonDTO
            {
                Id = r.Get<int>("Id"),
                FirstName = r.Get<string>("FirstName"),
                SurName = r.Get<string>("SurName"),
                Name = r.Get<string>("Name"),
                ContractorId = r.Get<int?>("ContractorId"),
                ContractorName = r.Get<string>("ContractorName")
            };
        }

        /// <summary>
        /// Column names must match SelectOfContractor. A NULL IsActive reads as false.
        /// </summary>
        private static Contact MapContact(IDataRecord r)
        {
            return new Contact
            {
                Id = r.Get<int>("Id"),
                FirstName = r.Get<string>("FirstName"),
                SurName = r.Get<string>("SurName"),
                Name = r.Get<string>("Name"),
                IsActive = r.Get<bool>("IsActive"),
                SupervisorId = r.Get<int?>("SupervisorId")
            };
        }
    }
}
