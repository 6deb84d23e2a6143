/*
 * Tells which contacts are named in documents and builds the messages shown when contacts cannot
 * be deleted, each naming the contact and listing its document numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sage.PL.Common.Business.Infrastructure.DAL;
using Sage.PL.Common.Business.Interfaces.ContactPerson;

namespace Sage.PL.Common.Business.Infrastructure.ContactPersons.Repositories
{
    /// <summary>The documents that name a contact (ContactPersonDocuments).</summary>
    public class ContactsDocumentUseRepository : IContactsDocumentUseRepository
    {
        public IEnumerable<int> GetContactIdsUsedInDocuments(IEnumerable<int> ids)
        {
            var args = ids.Cast<object>().ToArray();
            // DISTINCT returns each used id once, however many documents name it. The ids are
            // copied into an array first, so they are enumerated once and match the placeholder
            // count.
            return DbAccess.Query("SELECT DISTINCT ContactPersonId FROM ContactPersonDocuments WHERE ContactPersonId IN " + DbAccess.InList(args.Length),
                r => r.Get<int>("ContactPersonId"), args);
        }

        public IEnumerable<string> GetContactDeleteFailMessages(IEnumerable<int> ids)
        {
            return ids.Select(id =>
            {
                var documents = DbAccess.Query("SELECT DocumentNo FROM ContactPersonDocuments WHERE ContactPersonId = @p0", r => r.Get<string>("DocumentNo"), id);
                // Joins the non-empty FirstName, SurName and Name with spaces, so "A", null, ""
                // gives "A". With no row or no names, the message falls back to nr and the id.
                var name = string.Join(" ", DbAccess.Query("SELECT FirstName, SurName, Name FROM ContactPersons WHERE Id = @p0",
                    r => new[] { r.Get<string>("FirstName"), r.Get<string>("SurName"), r.Get<string>("Name") }, id)
                    .SelectMany(n => n).Where(n => !string.IsNullOrEmpty(n)));
                var contact = name.Length > 0 ? $"'{name}'" : $"nr {id}";
                return documents.Any()
                    ? $"Nie usunięto kontaktu {contact}: jest użyty w dokumentach {string.Join(", ", documents)}."
                    : $"Nie usunięto kontaktu {contact}.";
            }).ToList();
        }

        public string GetContactDeleteFailMessage(IEnumerable<int> ids)
        {
            var messages = GetContactDeleteFailMessages(ids).ToList();
            // Null rather than an empty string when no ids are given; otherwise one message per
            // line.
            return messages.Any() ? string.Join(Environment.NewLine, messages) : null;
        }
    }
}
