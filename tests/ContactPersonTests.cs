/*
 * Tests of contact person forms and services, run against the test container and database. Form
 * operations go through the FormsEngine stub on XML built by Doc and Detail. Database rows come
 * from the static Contractor, Contact and Detail inserts. MetadataFormOpenerStub records the forms
 * the code asks to open, and the tax-payer register stub supplies KAS and GUS lookups.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Sage.PL.Common.Business.Infrastructure.DAL;
using Sage.PL.Common.Business.Interfaces.ContactPerson;
using Sage.PL.Common.Business.Interfaces.ContactPersons;
using Sage.PL.Common.Business.Interfaces.ContactPersons.Enums;
using Sage.PL.Common.Business.Interfaces.Services;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Services;
using Sage.PL.Subjects.Interfaces.Contractors.Services;
using Sage.PL.Subjects.Interfaces.TaxPayer.DTO;
using Sage.PL.Users.Interfaces.Services;
using Stubs;
using Unity;
using Xunit;

namespace Tests;

public class ContactPersonTests : TestHost
{
    /// <summary>
    /// R is the form root, and D is the details list under it.
    /// </summary>
    private const string R = "/ContactPerson", D = R + "/ContactDetails";

    private FormsEngine Engine => (FormsEngine)Resolve<IPopupUIService>();
    /// <summary>
    /// Each entry is (mode, id, entity, module) for a form the code under test asked to open.
    /// </summary>
    private List<(string, int, string, string)> Opened => ((MetadataFormOpenerStub)Resolve<IMetadataFormOpener>()).Opened;

    private static XDocument Doc(string inner, params string[] details)
        => XDocument.Parse($"<ContactPerson>{inner}<ContactDetails>{string.Concat(details)}</ContactDetails></ContactPerson>");

    /// <summary>
    /// Builds one details row as XML, whereas the overload taking a contact id inserts a database
    /// row.
    /// </summary>
    private static string Detail(int type, string content = "", string docs = "", string isDefault = "false")
        => $"<ContactDetail><Type>{type}</Type><Content>{content}</Content><DocumentTypes>{docs}</DocumentTypes><IsDefault>{isDefault}</IsDefault></ContactDetail>";

    /// <summary>
    /// row is one-based, matching the XPath positions used in event paths.
    /// </summary>
    private static string Row(XDocument doc, int row, string field)
        => doc.Root.Element("ContactDetails").Elements().ElementAt(row - 1).Element(field).Value;

    private static (string, string) NameNip(XDocument doc) => (doc.Root.Element("Name").Value, doc.Root.Element("Nip").Value);

    private static Dictionary<string, object> P(string name, object value) => new Dictionary<string, object> { [name] = value };

    /// <summary>
    /// Shortcut and Name both take name; the new row's id is returned.
    /// </summary>
    private static int Contractor(string name, string nip = null, string email = null)
        => DbAccess.Insert("INSERT INTO Contractors (Shortcut, Name, Nip, Email) VALUES (@p0, @p0, @p1, @p2)", name, nip, email);

    private static int Contact(int? contractorId, string surName, int? supervisorId = null, bool active = true)
        => DbAccess.Insert("INSERT INTO ContactPersons (ContractorId, SurName, SupervisorId, IsActive) VALUES (@p0, @p1, @p2, @p3)",
            contractorId, surName, supervisorId, active);

    private static void Detail(int contactId, int type, string content, string docs = null)
        => DbAccess.Execute("INSERT INTO ContactDetails (ContactPersonId, Type, Content, DocumentTypes) VALUES (@p0, @p1, @p2, @p3)", contactId, type, content, docs);

    /// <summary>
    /// Field paths under D are routed to the details list and all others to the root. input sets
    /// IsDataInputMode, which defaults to false.
    /// </summary>
    private OperationResult Changed(XDocument doc, string path, object value, bool? input = false)
    {
        var parameters = P("EventParams", new ExecuteEventOperationParams { FieldPath = path, NewValue = value });
        parameters["IsDataInputMode"] = input;
        return Engine.Run(path.StartsWith(D) ? D : R, "ValueChanged", doc, parameters);
    }

    private OperationResult Nip(XDocument doc, string nip)
    {
        // The field is updated before the event, as when typed, and IsDataInputMode is true, which
        // allows a register lookup.
        doc.Root.Element("Nip").Value = nip;
        return Changed(doc, R + "/Nip", nip, true);
    }

    [Fact]
    public void InitializeFillsTheContactFromTheContractorParameter()
    {
        var id = Contractor("Alfa", "5260250274");
        var doc = Doc("");

        Engine.Run(R, "Initialize", doc, P("ContractorId", id));

        Assert.Equal(($"{id}", "Alfa", "5260250274"), (doc.Root.Element("ContractorId").Value, NameNip(doc).Item1, NameNip(doc).Item2));
    }

    [Fact]
    public void ValidationPutsEachErrorOnItsField()
    {
        // Errors expected: an empty FirstName on the root, the email "jan@firma" on detail 2 and a
        // 101-character tag on Tags. The phone "123" passes. Two 60-character tags pass, and a
        // document with only ContractorId raises nothing.
        var invalid = Doc($"<FirstName/><Tags>a,{new string('t', 101)}</Tags>", Detail(1, "123"), Detail(3, "jan@firma"));
        var valid = Doc($"<FirstName>Jan</FirstName><Tags>{new string('a', 60)},{new string('b', 60)}</Tags>", Detail(1, "1"), Detail(3, "j@f.pl"));

        var messages = Engine.Run(R, "Validation", invalid).Messages;

        Assert.Equal(new[] { R, D + "/ContactDetail[2]/Content", R + "/Tags" }, messages.Select(m => m.DataXPath));
        Assert.Empty(Engine.Run(R, "Validation", valid).Messages);
        Assert.Empty(Engine.Run(R, "Validation", Doc("<ContractorId>4</ContractorId>")).Messages);
    }

    [Fact]
    public void DetailRulesKeepDocumentTypesIconsAndOneDefaultPerType()
    {
        var doc = Doc("", Detail(3, "a@b.pl", "2,1", "true"), Detail(1, "x@y.pl", "1"), Detail(3, "c@d.pl", "2"), Detail(1, "1", "", "true"), Detail(3, "e@f.pl", "", "true"));

        // Row 2 becomes type 1 and loses its document types and default, and its TypeIcon follows
        // the type. Row 3 becomes type 3 and keeps "2".
        Changed(doc, D + "/ContactDetail[2]/Type", 1);
        Changed(doc, D + "/ContactDetail[3]/Type", 3);
        // Giving row 3 document type 2 after row 1 took "2,1" leaves row 1 with only "1", so each
        // document type is held by one detail.
        Changed(doc, D + "/ContactDetail[1]/DocumentTypes", "2,1");
        Changed(doc, D + "/ContactDetail[3]/DocumentTypes", "2");
        Assert.Equal(("", "1", "false"), (Row(doc, 2, "DocumentTypes"), Row(doc, 2, "TypeIcon"), Row(doc, 2, "IsDefault")));
        Assert.Equal(("2", "3", "false", "1"), (Row(doc, 3, "DocumentTypes"), Row(doc, 3, "TypeIcon"), Row(doc, 3, "IsDefault"), Row(doc, 1, "DocumentTypes")));

        // Defaulting row 5 clears row 1, the other type 3 default. Row 4 keeps its default after
        // moving to type 5, where it is alone, giving false, false, false, true, true.
        Changed(doc, D + "/ContactDetail[5]/IsDefault", true);
        Changed(doc, D + "/ContactDetail[4]/Type", 5);
        Assert.Equal(new[] { "false", "false", "false", "true", "true" }, Enumerable.Range(1, 5).Select(i => Row(doc, i, "IsDefault")));
    }

    [Fact]
    public void AddItemToListAddsTheFirstUnusedTypeAfterTheLast()
    {
        // With types 1 and 3 used, the new row gets type 2, and as the only one of its type it is
        // default. With all six types used it gets type 1, not default, because a type 1 default
        // exists. The empty list gets no row.
        var doc = Doc("", Detail(1, "1", "", "true"), Detail(3, "a@b.pl"));
        var full = Doc("", Enumerable.Range(1, 6).Select(t => Detail(t, "", "", "true")).ToArray());
        var empty = Doc("");

        foreach (var d in new[] { doc, full, empty })
            Engine.Run(D, "AddItemToList", d);

        Assert.Equal(("2", "2", "true"), (Row(doc, 3, "Type"), Row(doc, 3, "TypeIcon"), Row(doc, 3, "IsDefault")));
        Assert.Equal(("1", "false"), (Row(full, 7, "Type"), Row(full, 7, "IsDefault")));
        Assert.Empty(empty.Root.Element("ContactDetails").Elements());
    }

    [Fact]
    public void ContractorAndRegisterFillTheContact()
    {
        var register = (TaxPayerRegisterStub)Resolve<IContractorsSynchronizationService>();
        register.Kas.Add(new TaxPayerDataDTO { Name = "Beta KAS", Nip = "1234563218" });
        register.Gus.Add(new TaxPayerDataDTO { Name = "Gamma GUS", Nip = "7740001454", Krs = "0000012345" });
        var doc = Doc("");

        // Choosing a contractor copies its name and NIP; a NIP change with IsDataInputMode null
        // makes no lookup.
        Changed(doc, R + "/ContractorId", Contractor("Alfa", "5260250274"));
        Assert.Equal(("Alfa", "5260250274"), NameNip(doc));
        Changed(doc, R + "/Nip", "1234563218", null);
        Assert.Equal("Alfa", NameNip(doc).Item1);

        // The dashed NIP is normalised to digits and found in the KAS list. A number KAS lacks
        // gives the not-found message.
        Nip(doc, "123-456-32-18");
        Assert.Equal(("Beta KAS", "1234563218"), NameNip(doc));
        Assert.Equal("Nie znaleziono danych kontaktu w rejestrze podatników KAS.", Nip(doc, "0000012345").Messages.Single().Message);

        // With the RegonAPI provider, the lookup uses GUS: "0000012345" finds Gamma through its
        // KRS, while a NIP that GUS lacks gives a warning.
        DbAccess.Execute("INSERT INTO Parameters VALUES ('TaxPayerDataProviderServices', 'RegonAPI')");
        Nip(doc, "0000012345");
        Assert.Equal(("Gamma GUS", "7740001454"), NameNip(doc));
        var notInGus = Nip(doc, "1234563218").Messages.Single();
        Assert.Equal((MessageSeverity.Warning, "Nie znaleziono danych kontaktu w bazie GUS."), (notInGus.Severity, notInGus.Message));
    }

    [Fact]
    public void AddContractorCreatesItCutsTheShortcutAndOpensIt()
    {
        // The shortcut is cut to 10 characters, so "Przedsiębiorstwo Delta" becomes "Przedsiębi",
        // and the new contractor opens in Edit mode.
        DbAccess.Execute("INSERT INTO Parameters VALUES ('MaxContractorShortcutLength', '10')");
        var doc = Doc("<Name>Przedsiębiorstwo Delta</Name><Nip>5260250274</Nip>");

        Engine.Run(R, "AddContractor", doc);

        var id = int.Parse(doc.Root.Element("ContractorId").Value);
        Assert.Equal("Przedsiębi", DbAccess.Scalar("SELECT Shortcut FROM Contractors WHERE Id = @p0 AND Nip = '5260250274'", id));
        Assert.Equal(("Edit", id, "Contractor", "KH"), Opened.Single());
        // The add is refused when ContractorId is already set or IsEdited is false. A name cutting
        // to an existing shortcut gives two messages, and an empty Name is an error; none of these
        // opens a form.
        Assert.False(Engine.Run(R, "AddContractor", doc).Success);
        Assert.False(Engine.Run(R, "AddContractor", Doc("<Name>X</Name>"), P("IsEdited", false)).Success);
        var same = Engine.Run(R, "AddContractor", Doc("<Name>Przedsiębiorstwo Epsilon</Name>"));
        Assert.Equal(new[] { "Błąd tworzenia nowego kontrahenta:", "Kontrahent o kodzie 'Przedsiębi' już istnieje." }, same.Messages.Select(m => m.Message));
        Assert.True(Engine.Run(R, "AddContractor", Doc("<Name/>")).IsError);
        Assert.Single(Opened);
    }

    [Fact]
    public void ContractorDetailsAndSchedulerActivityOpenTheirForms()
    {
        Engine.Run(R + "/ContractorId", "ShowContractorDetails", Doc("<ContractorId>7</ContractorId>"));
        // An empty ContractorId opens nothing, so Opened keeps one entry.
        Engine.Run(R + "/ContractorId", "ShowContractorDetails", Doc("<ContractorId/>"));
        Engine.Run(R, "AddSchedulerActivity", Doc("<Id>3</Id>"));

        Assert.Equal(("View", 7, "Contractor", "KH"), Opened.Single());
        var form = Engine.Shown.Single();
        Assert.Equal("Nowa czynność", form.Presentation.Title);
        Assert.Contains("<Name>SchedulerActivity</Name>", form.Args.DataMetadata);
    }

    [Fact]
    public void ValueChangedOnlyWhileEditingAndUnknownOperationsRefused()
    {
        var doc = Doc("<Nip/>");
        // The service is registered under the name "path|service".
        var service = Container.Resolve<IDataOperationsService>(R + "|ContactPersonDataOperationsService");

        Assert.False(Engine.Run(R, "ValueChanged", doc, P("IsEdited", false)).Success);
        // IsLongOperation is true for changes to ContractorId and Nip and false for FirstName.
        Assert.Equal(new object[] { true, true, false }, new[] { "ContractorId", "Nip", "FirstName" }.Select(f => service.CanExecuteOperation(new ExecuteOperationArgs
        {
            OperationName = "ValueChanged", Data = doc,
            OperationParams = new Dictionary<string, object> { ["IsEdited"] = true, ["EventParams"] = new ExecuteEventOperationParams { FieldPath = R + "/" + f } }
        }).Properties["IsLongOperation"]));
        var unknown = Engine.Run(R, "Delete", doc).Messages.Single();
        Assert.Equal((MessageSeverity.Critical, "Operacja 'Delete' dla danych '/ContactPerson' nie jest zaimplementowana"), (unknown.Severity, unknown.Message));
    }

    [Fact]
    public void ContactsWithContractorAllOrSupervisedAndRemovalKeepsThoseInDocuments()
    {
        var contacts = Resolve<IContactPersonsService>();
        var service = Resolve<IContractorContactPersonsService>();
        var alfa = Contractor("Alfa");
        // The contacts under Alfa have supervisors 1 and 2.
        var mine = Contact(alfa, "Kowalski", 1);
        var other = Contact(alfa, "Nowak", 2);
        var free = Contact(null, "Inny", 1);
        DbAccess.Execute("INSERT INTO ContactPersonDocuments VALUES (@p0, 'FV 1/2026'), (@p0, 'FV 2/2026')", mine);

        Assert.Equal(("Kowalski", alfa, "Alfa"), contacts.GetContactById(mine) is var c ? (c.SurName, c.ContractorId, c.ContractorName) : default);
        Assert.Equal(new[] { "Inny" }, contacts.GetContactDtos(new[] { free }).Select(p => p.SurName));
        Assert.Equal(3, contacts.GetAllContactDtos().Count());

        // Before the permission is granted only the contact with supervisor 1 is returned; after
        // it, both are.
        Assert.Equal(new[] { mine }, service.GetContactsWithContractor(alfa).Select(c => c.Id));
        ((PermissionsStub)Resolve<IPermissionsManager>()).Granted.Add("{'Symfonia':'1000','SymfoniaERP':'CMF1000'}");
        Assert.Equal(new[] { mine, other }, service.GetContactsWithContractor(alfa).Select(c => c.Id));

        // Only the free contact is deleted. Kowalski is kept because documents use it, and id 999
        // is reported as not removed. The warning lines are compared with "\r" stripped.
        Assert.Equal(new[] { free }, service.RemoveContacts(new[] { mine, free, 999 }, out string warning));
        Assert.Equal(new[] { mine, other }, DbAccess.Query("SELECT Id FROM ContactPersons", r => r.Get<int>("Id")));
        Assert.Equal("Nie usunięto kontaktu 'Kowalski': jest użyty w dokumentach FV 1/2026, FV 2/2026.\nNie usunięto kontaktu nr 999.", warning.Replace("\r", ""));
        Assert.Equal(new[] { other }, service.RemoveContacts(new[] { other }, out IEnumerable<string> warnings));
        Assert.Empty(warnings);

        // A row elsewhere still refers to the contact: its delete is refused and its details stay.
        var kept = Contact(alfa, "Zieliński");
        Detail(kept, 3, "z@firma.pl");
        // RAISE(ABORT) in the trigger makes every delete on ContactPersons fail.
        DbAccess.Execute("CREATE TRIGGER Used BEFORE DELETE ON ContactPersons BEGIN SELECT RAISE(ABORT, 'used'); END");
        Assert.ThrowsAny<System.Exception>(() => service.RemoveContacts(new[] { kept }, out string _));
        Assert.Equal(new[] { "z@firma.pl" }, DbAccess.Query("SELECT Content FROM ContactDetails", r => r.Get<string>("Content")));
    }

    [Fact]
    public void DocumentEmailsComeFromActiveContactsOnceEach()
    {
        var service = Resolve<IContactPersonEmailService>();
        // The contractor's own address carries spaces, which appear trimmed in the result.
        var alfa = Contractor("Alfa", null, " biuro@alfa.pl ");
        var active = Contact(alfa, "Kowalski");
        Detail(active, 3, "jan@alfa.pl", "1");
        Detail(active, 3, "faktury@alfa.pl", "2");
        Detail(active, 3, "bez.typu@alfa.pl");
        Detail(active, 1, "tel@alfa.pl", "1");
        Detail(Contact(alfa, "Nowak"), 3, " JAN@alfa.pl", "1");
        Detail(Contact(alfa, "Były", active: false), 3, "byly@alfa.pl", "1");

        Assert.Equal(new[] { "jan@alfa.pl" }, service.GetEmailListFromContractorId(alfa, ContactPersonDocumentTypes.StandardDocument, false));
        Assert.Equal("jan@alfa.pl;faktury@alfa.pl;biuro@alfa.pl", service.GetEmailsFromContractorId(alfa, ContactPersonDocumentTypes.CashlessDocument, ";", true));
        Assert.Empty(service.GetEmailListFromContractorId(0, ContactPersonDocumentTypes.StandardDocument, true));
    }

    [Fact]
    public void SupervisorOfSelectedContactsIsChangedThroughItsForm()
    {
        var service = Resolve<IContactPersonSupervisorSelectorService>();
        var ids = new[] { Contact(null, "A"), Contact(null, "B") };
        Contact(null, "C");

        // Answers are consumed one per shown form: OK with supervisor 7, Cancel, then OK with no
        // supervisor value.
        Engine.Answers.Enqueue(new FormAnswer(MessageResult.Ok, ("/ContactPersonSupervisorSelector/SupervisorId", "7")));
        Engine.Answers.Enqueue(new FormAnswer(MessageResult.Cancel, ("/ContactPersonSupervisorSelector/SupervisorId", "8")));
        Engine.Answers.Enqueue(new FormAnswer(MessageResult.Ok));

        // Only the first call, with both ids, succeeds; its form's initial data reports 2 selected
        // rows. Cancel and the OK without a supervisor return false.
        Assert.True(service.SelectSupervisor(ids));
        Assert.Contains("<SelectedRows>2</SelectedRows>", Engine.Shown.Single().Args.InitialData);
        Assert.False(service.SelectSupervisor(ids.Take(1)));
        Assert.False(service.SelectSupervisor(ids.Take(1)));
        // An empty id list shows no form, so four calls show three forms.
        Assert.False(service.SelectSupervisor(new int[0]));
        Assert.Equal(3, Engine.Shown.Count);
        // Supervisor 7 is set on the two selected contacts only; C is untouched.
        Assert.Equal(ids, DbAccess.Query("SELECT Id FROM ContactPersons WHERE SupervisorId = 7", r => r.Get<int>("Id")));
    }
}
