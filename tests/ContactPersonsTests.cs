using System.Collections.Generic;
using System.Linq;
using Sage.PL.Common.Business.Infrastructure.DAL;
using Sage.PL.Common.Business.Interfaces.ContactPerson;
using Sage.PL.Common.Business.Interfaces.ContactPersons;
using Sage.PL.Common.Business.Interfaces.ContactPersons.Enums;
using Sage.PL.Common.Business.Interfaces.Services;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Metadata.API.Services;
using Sage.PL.Users.Interfaces.Services;
using Stubs;
using Xunit;

namespace Tests
{
    public class ContactPersonsTests : TestHost
    {
        private static int Contractor(string name, string email = null)
            => DbAccess.Insert("INSERT INTO Contractors (Shortcut, Name, Email) VALUES (@p0, @p0, @p1)", "Contractors", name, email);

        private static int Contact(int? contractorId, string surName, int? supervisorId = null, bool active = true)
            => DbAccess.Insert("INSERT INTO ContactPersons (ContractorId, SurName, SupervisorId, IsActive) VALUES (@p0, @p1, @p2, @p3)",
                "ContactPersons", contractorId, surName, supervisorId, active);

        private static void Detail(int contactId, int type, string content, string documentTypes = null)
            => DbAccess.Execute("INSERT INTO ContactDetails (ContactPersonId, Type, Content, DocumentTypes) VALUES (@p0, @p1, @p2, @p3)",
                contactId, type, content, documentTypes);

        private static int[] Supervised(int supervisorId)
            => DbAccess.Query("SELECT Id FROM ContactPersons WHERE SupervisorId = @p0 ORDER BY Id", r => r.Get<int>("Id"), supervisorId).ToArray();

        [Fact]
        public void ContactsAreFoundWithTheirContractor()
        {
            var service = Resolve<IContactPersonsService>();
            var alfa = Contractor("Alfa");
            var kowalski = Contact(alfa, "Kowalski");
            var nowak = Contact(null, "Nowak");
            Contact(alfa, "Wiśniewski");

            var found = service.GetContactById(kowalski);

            Assert.Equal(("Kowalski", alfa, "Alfa"), (found.SurName, found.ContractorId, found.ContractorName));
            Assert.Null(service.GetContactById(999));
            Assert.Equal(new[] { "Kowalski", "Nowak" }, service.GetContactDtos(new[] { kowalski, nowak }).Select(c => c.SurName).OrderBy(n => n));
            Assert.Null(service.GetContactDtos(new[] { nowak }).Single().ContractorName);
            Assert.Equal(3, service.GetAllContactDtos().Count());
        }

        [Fact]
        public void ContractorContactsAreAllWithFullRightsElseTheSupervisedOnes()
        {
            var service = Resolve<IContractorContactPersonsService>();
            var alfa = Contractor("Alfa");
            Contact(alfa, "Mój", 1);
            Contact(alfa, "Cudzy", 2);
            Contact(Contractor("Beta"), "Inny", 1);

            Assert.Equal(new[] { "Mój" }, service.GetContactsWithContractor(alfa).Select(c => c.SurName));
            ((PermissionsStub)Resolve<IPermissionsManager>()).Granted.Add("{'Symfonia':'1000','SymfoniaERP':'CMF1000'}");
            Assert.Equal(new[] { "Cudzy", "Mój" }, service.GetContactsWithContractor(alfa).Select(c => c.SurName).OrderBy(n => n));
        }

        [Fact]
        public void RemovingKeepsContactsUsedInDocumentsAndSaysWhich()
        {
            var service = Resolve<IContractorContactPersonsService>();
            var alfa = Contractor("Alfa");
            var used = Contact(alfa, "Kowalski");
            var free = Contact(alfa, "Nowak");
            var other = Contact(alfa, "Wójcik");
            Detail(free, 3, "n@alfa.pl");
            DbAccess.Execute("INSERT INTO ContactPersonDocuments VALUES (@p0, 'FV 1/2026'), (@p0, 'FV 2/2026')", used);

            var removed = service.RemoveContacts(new[] { used, free, 999 }, out string warning);

            Assert.Equal(new[] { free }, removed);
            Assert.Equal(new[] { used, other }, DbAccess.Query("SELECT Id FROM ContactPersons ORDER BY Id", r => r.Get<int>("Id")));
            Assert.Equal(0L, DbAccess.Scalar("SELECT COUNT(*) FROM ContactDetails"));
            Assert.Equal("Nie usunięto kontaktu 'Kowalski': jest użyty w dokumentach FV 1/2026, FV 2/2026.\nNie usunięto kontaktu nr 999.",
                warning.Replace("\r", ""));

            Assert.Equal(new[] { other }, service.RemoveContacts(new[] { other }, out IEnumerable<string> warnings));
            Assert.Empty(warnings);
        }

        [Fact]
        public void DocumentEmailsComeFromActiveContactsOnceEach()
        {
            var service = Resolve<IContactPersonEmailService>();
            var alfa = Contractor("Alfa", " biuro@alfa.pl ");
            var active = Contact(alfa, "Kowalski");
            Detail(active, 3, "jan@alfa.pl", "1");
            Detail(active, 3, "faktury@alfa.pl", "2");
            Detail(active, 3, "bez.typu@alfa.pl");
            Detail(active, 1, "tel@alfa.pl", "1");
            Detail(Contact(alfa, "Nowak"), 3, " JAN@alfa.pl", "1");
            Detail(Contact(alfa, "Były", active: false), 3, "byly@alfa.pl", "1");
            Detail(Contact(Contractor("Beta"), "Obcy"), 3, "obcy@beta.pl", "1");

            Assert.Equal(new[] { "jan@alfa.pl" }, service.GetEmailListFromContractorId(alfa, ContactPersonDocumentTypes.StandardDocument, false));
            Assert.Equal("jan@alfa.pl;faktury@alfa.pl;biuro@alfa.pl",
                service.GetEmailsFromContractorId(alfa, ContactPersonDocumentTypes.CashlessDocument, ";", true));
            Assert.Empty(service.GetEmailListFromContractorId(0, ContactPersonDocumentTypes.StandardDocument, true));
        }

        [Fact]
        public void SupervisorOfSelectedContactsIsChangedThroughItsForm()
        {
            var service = Resolve<IContactPersonSupervisorSelectorService>();
            var engine = (FormsEngine)Resolve<IPopupUIService>();
            var first = Contact(null, "A");
            var second = Contact(null, "B");
            Contact(null, "C");

            engine.Answers.Enqueue(new FormAnswer(MessageResult.Ok, ("/ContactPersonSupervisorSelector/SupervisorId", "7")));
            Assert.True(service.SelectSupervisor(new[] { first, second }));
            Assert.Equal(new[] { first, second }, Supervised(7));
            Assert.Equal("2", System.Xml.Linq.XDocument.Parse(engine.Shown.Single().Args.InitialData).Root.Element("SelectedRows").Value);

            engine.Answers.Enqueue(new FormAnswer(MessageResult.Cancel, ("/ContactPersonSupervisorSelector/SupervisorId", "8")));
            engine.Answers.Enqueue(new FormAnswer(MessageResult.Ok));
            Assert.False(service.SelectSupervisor(new[] { first }));
            Assert.False(service.SelectSupervisor(new[] { first }));
            Assert.False(service.SelectSupervisor(new int[0]));
            Assert.Equal(3, engine.Shown.Count);
            Assert.Equal(new[] { first, second }, Supervised(7));
        }
    }
}
