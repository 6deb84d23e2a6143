using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Sage.PL.Common.Business.Infrastructure.DAL;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Services;
using Sage.PL.Subjects.Interfaces.Contractors.Services;
using Sage.PL.Subjects.Interfaces.TaxPayer.DTO;
using Stubs;
using Unity;
using Xunit;

namespace Tests
{
    public class ContactPersonFormTests : TestHost
    {
        private const string Root = "/ContactPerson", Details = "/ContactPerson/ContactDetails";

        private FormsEngine Engine => (FormsEngine)Resolve<IPopupUIService>();
        private MetadataFormOpenerStub Opener => (MetadataFormOpenerStub)Resolve<IMetadataFormOpener>();

        private static XDocument Doc(string inner, params string[] details)
            => XDocument.Parse($"<ContactPerson>{inner}<ContactDetails>{string.Concat(details)}</ContactDetails></ContactPerson>");

        private static string Detail(int type, string content = "", string docs = "", bool isDefault = false)
            => $"<ContactDetail><Type>{type}</Type><Content>{content}</Content><DocumentTypes>{docs}</DocumentTypes><IsDefault>{(isDefault ? "true" : "false")}</IsDefault></ContactDetail>";

        private static string Row(XDocument doc, int row, string field)
            => doc.Root.Element("ContactDetails").Elements().ElementAt(row - 1).Element(field).Value;

        private static int Contractor(string name, string nip)
            => DbAccess.Insert("INSERT INTO Contractors (Shortcut, Name, Nip) VALUES (@p0, @p0, @p1)", "Contractors", name, nip);

        private OperationResult Changed(XDocument doc, string path, object value, bool isDataInputMode = false)
        {
            return Engine.Run(path.StartsWith(Details) ? Details : Root, "ValueChanged", doc, new Dictionary<string, object>
            {
                ["EventParams"] = new ExecuteEventOperationParams { FieldPath = path, NewValue = value },
                ["IsDataInputMode"] = (bool?)isDataInputMode
            });
        }

        [Fact]
        public void InitializeFillsTheContactFromTheContractorParameter()
        {
            var id = Contractor("Alfa Sp. z o.o.", "5260250274");
            var doc = Doc("<ContractorId/><Name/><Nip/>");

            Engine.Run(Root, "Initialize", doc, new Dictionary<string, object> { ["ContractorId"] = id });

            Assert.Equal($"{id}", doc.Root.Element("ContractorId").Value);
            Assert.Equal("Alfa Sp. z o.o.", doc.Root.Element("Name").Value);
            Assert.Equal("5260250274", doc.Root.Element("Nip").Value);
        }

        [Fact]
        public void ValidationPutsEachErrorOnItsField()
        {
            var invalid = Doc($"<FirstName/><Name/><Tags>krótki,{new string('t', 101)}</Tags>",
                Detail(1, "123"), Detail(3, "jan@firma"));
            var valid = Doc($"<FirstName>Jan</FirstName><Tags>{new string('a', 60)},{new string('b', 60)}</Tags>",
                Detail(1, "123"), Detail(3, "jan@firma.pl"));
            var onlyContractor = Doc("<ContractorId>4</ContractorId>");

            var messages = Engine.Run(Root, "Validation", invalid).Messages;

            Assert.Equal(new[] { "/ContactPerson", "/ContactPerson/ContactDetails/ContactDetail[2]/Content", "/ContactPerson/Tags" },
                messages.Select(m => m.DataXPath));
            Assert.StartsWith("Wypełnij co najmniej jedno pole", messages[0].Message);
            Assert.Empty(Engine.Run(Root, "Validation", valid).Messages);
            Assert.Empty(Engine.Run(Root, "Validation", onlyContractor).Messages);
        }

        [Fact]
        public void ChangingATypeClearsDocumentTypesSetsIconAndDefault()
        {
            var doc = Doc("", Detail(3, "a@b.pl", "1", true), Detail(1, "x@y.pl", "1"), Detail(5, "c@d.pl", "2"));

            Changed(doc, Details + "/ContactDetail[2]/Type", 1);
            doc.Root.Element("ContactDetails").Elements().ElementAt(2).Element("Type").Value = "3";
            Changed(doc, Details + "/ContactDetail[3]/Type", 3);

            Assert.Equal(("", "1", "true"), (Row(doc, 2, "DocumentTypes"), Row(doc, 2, "TypeIcon"), Row(doc, 2, "IsDefault")));
            Assert.Equal(("2", "3", "false"), (Row(doc, 3, "DocumentTypes"), Row(doc, 3, "TypeIcon"), Row(doc, 3, "IsDefault")));
        }

        [Fact]
        public void StandardDocumentStaysAloneAndOneDefaultPerType()
        {
            var doc = Doc("", Detail(3, "a@b.pl", "2,1", true), Detail(3, "c@d.pl", "2"), Detail(1, "1", "", true), Detail(3, "e@f.pl", "", true));

            Changed(doc, Details + "/ContactDetail[1]/DocumentTypes", "2,1");
            Changed(doc, Details + "/ContactDetail[2]/DocumentTypes", "2");
            Changed(doc, Details + "/ContactDetail[4]/IsDefault", true);

            Assert.Equal("1", Row(doc, 1, "DocumentTypes"));
            Assert.Equal("2", Row(doc, 2, "DocumentTypes"));
            Assert.Equal(new[] { "false", "false", "true", "true" }, Enumerable.Range(1, 4).Select(i => Row(doc, i, "IsDefault")));
        }

        [Fact]
        public void AddItemToListAddsTheFirstUnusedTypeAfterTheLast()
        {
            var doc = Doc("", Detail(1, "1", "", true), Detail(3, "a@b.pl"));
            var full = Doc("", Enumerable.Range(1, 6).Select(t => Detail(t, "", "", true)).ToArray());
            var empty = Doc("");

            Engine.Run(Details, "AddItemToList", doc);
            Engine.Run(Details, "AddItemToList", full);
            Engine.Run(Details, "AddItemToList", empty);

            Assert.Equal(("2", "2", "true"), (Row(doc, 3, "Type"), Row(doc, 3, "TypeIcon"), Row(doc, 3, "IsDefault")));
            Assert.Equal(("1", "false"), (Row(full, 7, "Type"), Row(full, 7, "IsDefault")));
            Assert.Empty(empty.Root.Element("ContactDetails").Elements());
        }

        [Fact]
        public void ContractorAndRegisterFillTheContact()
        {
            var register = (TaxPayerRegisterStub)Resolve<IContractorsSynchronizationService>();
            register.Kas.Add(new TaxPayerDataDTO { Name = "Beta KAS", Nip = "1234563218", Regon = "123456785" });
            register.Gus.Add(new TaxPayerDataDTO { Name = "Gamma GUS", Nip = "7740001454", Krs = "0000012345" });
            var id = Contractor("Alfa", "5260250274");
            var doc = Doc("<ContractorId/><Nip/><Name/>");

            Changed(doc, Root + "/ContractorId", id);
            Assert.Equal(("Alfa", "5260250274"), (doc.Root.Element("Name").Value, doc.Root.Element("Nip").Value));

            doc.Root.Element("Nip").Value = "123-456-32-18";
            Assert.Empty(Changed(doc, Root + "/Nip", "123-456-32-18").Messages);
            Assert.Equal("Alfa", doc.Root.Element("Name").Value);
            Assert.Empty(Changed(doc, Root + "/Nip", "123-456-32-18", true).Messages);
            Assert.Equal(("Beta KAS", "1234563218"), (doc.Root.Element("Name").Value, doc.Root.Element("Nip").Value));
            doc.Root.Element("Nip").Value = "123456785";
            Changed(doc, Root + "/Nip", "123456785", true);
            Assert.Equal("1234563218", doc.Root.Element("Nip").Value);
            doc.Root.Element("Nip").Value = "0000012345";
            var notInKas = Changed(doc, Root + "/Nip", "0000012345", true);
            Assert.Equal("Nie znaleziono danych kontaktu w rejestrze podatników KAS.", notInKas.Messages.Single().Message);

            DbAccess.Execute("INSERT INTO Parameters VALUES ('TaxPayerDataProviderServices', 'RegonAPI')");
            Changed(doc, Root + "/Nip", "0000012345", true);
            Assert.Equal(("Gamma GUS", "7740001454"), (doc.Root.Element("Name").Value, doc.Root.Element("Nip").Value));
            doc.Root.Element("Nip").Value = "1234563218";
            var notInGus = Changed(doc, Root + "/Nip", "1234563218", true);
            Assert.Equal(MessageSeverity.Warning, notInGus.Messages.Single().Severity);
            Assert.EndsWith("w bazie GUS.", notInGus.Messages.Single().Message);
        }

        [Fact]
        public void AddContractorCreatesItCutsTheShortcutAndOpensIt()
        {
            DbAccess.Execute("INSERT INTO Parameters VALUES ('MaxContractorShortcutLength', '10')");
            var doc = Doc("<ContractorId/><Name>Przedsiębiorstwo Delta</Name><Nip>5260250274</Nip>");

            Engine.Run(Root, "AddContractor", doc);

            var id = int.Parse(doc.Root.Element("ContractorId").Value);
            Assert.Equal("Przedsiębi", DbAccess.Scalar("SELECT Shortcut FROM Contractors WHERE Id = @p0 AND Nip = '5260250274'", id));
            Assert.Equal(("Edit", id, "Contractor", "KH"), Opener.Opened.Single());
            Assert.False(Engine.Run(Root, "AddContractor", doc).Success);
            Assert.False(Engine.Run(Root, "AddContractor", Doc("<Name>X</Name>"), new Dictionary<string, object> { ["IsEdited"] = false }).Success);

            var same = Engine.Run(Root, "AddContractor", Doc("<ContractorId/><Name>Przedsiębiorstwo Epsilon</Name>"));
            Assert.Equal(new[] { "Błąd tworzenia nowego kontrahenta:", "Kontrahent o kodzie 'Przedsiębi' już istnieje." }, same.Messages.Select(m => m.Message));
            var empty = Engine.Run(Root, "AddContractor", Doc("<ContractorId/><Name/>"));
            Assert.True(empty.IsError);
            Assert.Single(Opener.Opened);
        }

        [Fact]
        public void ContractorDetailsAndSchedulerActivityOpenTheirForms()
        {
            Engine.Run(Root + "/ContractorId", "ShowContractorDetails", Doc("<ContractorId>7</ContractorId>"));
            Engine.Run(Root + "/ContractorId", "ShowContractorDetails", Doc("<ContractorId/>"));
            Engine.Run(Root, "AddSchedulerActivity", Doc("<Id>3</Id>"));

            Assert.Equal(("View", 7, "Contractor", "KH"), Opener.Opened.Single());
            var form = Engine.Shown.Single();
            Assert.Equal("Nowa czynność", form.Presentation.Title);
            Assert.Contains("<Name>SchedulerActivity</Name>", form.Args.DataMetadata);
            Assert.NotNull(form.Args.UiMetadata);
        }

        [Fact]
        public void ValueChangedRunsOnlyWhileEditingAndUnknownOperationsAreRefused()
        {
            var doc = Doc("<ContractorId/><Nip/><FirstName/>");
            var service = Container.Resolve<IDataOperationsService>(Root + "|ContactPersonDataOperationsService");
            ExecuteOperationArgs Args(string field, bool edited) => new ExecuteOperationArgs
            {
                OperationName = "ValueChanged", DataXPath = Root, Data = doc,
                OperationParams = new Dictionary<string, object> { ["IsEdited"] = edited, ["EventParams"] = new ExecuteEventOperationParams { FieldPath = Root + "/" + field } }
            };

            Assert.False(service.CanExecuteOperation(Args("Nip", false)).Success);
            Assert.Equal(new object[] { true, true, false }, new[] { "ContractorId", "Nip", "FirstName" }
                .Select(f => service.CanExecuteOperation(Args(f, true)).Properties["IsLongOperation"]));
            var unknown = Engine.Run(Root, "Delete", doc);
            Assert.Equal(MessageSeverity.Critical, unknown.Messages.Single().Severity);
            Assert.Contains("nie jest zaimplementowana", unknown.Messages.Single().Message);
        }
    }
}
