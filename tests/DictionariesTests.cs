/*
 * Exercises dictionary-backed view models, the contractor bank-account handler and the interest
 * popup against a test database and a scripted forms stub supplied by TestHost. Each test seeds
 * rows directly with DbAccess.Execute and then either builds a view model or fires an operation
 * through Engine.Run. It then checks the shaped lists, the joined selection strings or the edited
 * contractor XML. Popup replies are queued on Engine.Answers before the call that shows a form,
 * and Engine.Shown records what was displayed, so the queue order must match the order of prompts.
 * The bank-account tests share the Contractor, ChangeAccountNo and Account helpers, which all work
 * on the second BankAccount element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Sage.PL.Common.Business.ApplicationLayer.Dictionaries.ViewModels;
using Sage.PL.Common.Business.Infrastructure.DAL;
using Sage.PL.Common.Business.Interfaces.ChargingInterest;
using Sage.PL.Common.Business.Interfaces.Dictionaries.Enums;
using Sage.PL.Common.Business.Interfaces.Dictionaries.Repositories;
using Sage.PL.Common.Business.Interfaces.Settings.Enums;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Services;
using Sage.PL.Forte.Dictionaries.Interfaces.Services;
using Stubs;
using Xunit;

namespace Tests
{
    public class DictionariesTests : TestHost
    {
        /// <summary>
        /// The view models look their dictionaries up by these GUIDs: a test must insert a
        /// Dictionaries row under the GUID before building the model, and
        /// JpkV7TitleGivenOrMissingDictionary relies on the row being absent at first.
        /// </summary>
        private static readonly Guid JpkV7 = new Guid("75552639-4E43-4002-AD56-43C4FD584445");
        private static readonly Guid RightsGroups = new Guid("DEBA7687-E550-4CBC-9FE9-8175984F1AD4");
        /// <summary>
        /// AddElement stores an element's sale or purchase type under this attribute name. The
        /// first test adds an unrelated attribute to BFK and still expects it to read as Both, so
        /// only attributes with this name carry the type.
        /// </summary>
        private const string TypeAttribute = "Typ atrybutu dokumentu JPK V7";

        /// <summary>
        /// Resolved again on each access: answers queued through one access and Shown read through
        /// another only line up if the container hands back a single FormsEngine instance.
        /// </summary>
        private FormsEngine Engine => (FormsEngine)Resolve<IPopupUIService>();

        private static void AddDictionary(Guid guid, string name) => DbAccess.Execute("INSERT INTO Dictionaries (Guid, Name) VALUES (@p0, @p1)", guid, name);

        /// <summary>
        /// Description is always "Opis " plus the shortcut, so a test can tell which element a
        /// description came from, while Title is optional. A type row is written whenever type is
        /// non-null. An empty string therefore still gets a blank type row, and null leaves the
        /// element with no type attribute at all.
        /// </summary>
        private static void AddElement(Guid dictionary, int id, string shortcut, string title = null, string type = null)
        {
            DbAccess.Execute("INSERT INTO DictionaryElements (Id, DictionaryGuid, Shortcut, Title, Description) VALUES (@p0, @p1, @p2, @p3, @p4)",
                id, dictionary, shortcut, title, "Opis " + shortcut);
            if (type != null)
            {
                DbAccess.Execute("INSERT INTO DictionaryElementAttributes (ElementId, Name, Value) VALUES (@p0, @p1, @p2)", id, TypeAttribute, type);
            }
        }

        /// <summary>
        /// Title, information and type default to empty and null. The first test relies on these
        /// defaults to get the dictionary's own name as Title and an unfiltered list.
        /// </summary>
        private JPKV7DocumentsAttributesViewModel JpkV7Model(string selected, string title = "", string information = "", JPKV7DocumentsAttributeType? type = null)
            => new JPKV7DocumentsAttributesViewModel(Resolve<IDictionaryService>(), Resolve<IDictionaryElementsRepository>(), selected, title, information, false, type);

        [Fact]
        public void JpkV7AttributesAreSortedTypedMarkedFilteredAndJoined()
        {
            AddDictionary(JpkV7, "Atrybuty dokumentów JPK_V7");
            AddElement(JpkV7, 1, "MPP", type: "Sale");
            AddElement(JpkV7, 2, "FP", type: "Sale");
            AddElement(JpkV7, 3, "IMP", type: "Purchase");
            AddElement(JpkV7, 4, "EE", type: "Both");
            // WSTO gets a blank type and BFK gets none. Both come out as Both below, so a missing
            // or empty type counts as applying to sale and purchase alike.
            AddElement(JpkV7, 5, "WSTO", type: "");
            AddElement(JpkV7, 6, "BFK");
            DbAccess.Execute("INSERT INTO DictionaryElementAttributes (ElementId, Name, Value) VALUES (6, 'Kolor', 'Czerwony')");

            var model = JpkV7Model("FP,IMP");

            Assert.Equal("Atrybuty dokumentów JPK_V7", model.Title);
            // Ordered by shortcut, not by id: MPP was inserted first yet sits fifth.
            Assert.Equal(new[] { "BFK", "EE", "FP", "IMP", "MPP", "WSTO" }, model.JPKV7DocumentsAttributes.Select(a => a.Shortcut));
            // Traced in shortcut order: BFK (no type) is Both, EE is Both, FP is Sale, IMP is
            // Purchase, MPP is Sale and WSTO (blank) is Both.
            Assert.Equal(new[] { JPKV7DocumentsAttributeType.Both, JPKV7DocumentsAttributeType.Both, JPKV7DocumentsAttributeType.Sale, JPKV7DocumentsAttributeType.Purchase,
                JPKV7DocumentsAttributeType.Sale, JPKV7DocumentsAttributeType.Both }, model.JPKV7DocumentsAttributes.Select(a => a.Type).ToArray());
            // The comma-separated selection string passed to the constructor marks the matching
            // elements as selected.
            Assert.Equal(new[] { "FP", "IMP" }, model.JPKV7DocumentsAttributes.Where(a => a.IsSelected).Select(a => a.Shortcut));
            Assert.Equal("Opis MPP", model.JPKV7DocumentsAttributes.Single(a => a.Shortcut == "MPP").Description);

            // A Purchase filter keeps Purchase and Both elements and drops FP and MPP. The Sale
            // filter that follows brings them back and drops IMP, so each reload filters the full
            // dictionary, not the previous list.
            model.ReloadDocumentsAttributes(JPKV7DocumentsAttributeType.Purchase);
            Assert.Equal(new[] { "BFK", "EE", "IMP", "WSTO" }, model.JPKV7DocumentsAttributes.Select(a => a.Shortcut));
            model.ReloadDocumentsAttributes(JPKV7DocumentsAttributeType.Sale);
            Assert.Equal(new[] { "BFK", "EE", "FP", "MPP", "WSTO" }, model.JPKV7DocumentsAttributes.Select(a => a.Shortcut));

            // Only the Sale-filtered list is visible here. FP is unticked, and EE and MPP are
            // ticked.
            foreach (var attribute in model.JPKV7DocumentsAttributes)
            {
                attribute.IsSelected = attribute.Shortcut == "EE" || attribute.Shortcut == "MPP";
            }
            model.SetSelectedAttributes();
            // IMP was selected at construction and is hidden by the current Sale filter, yet it
            // stays in the result. FP drops out and EE joins, and the result comes out
            // comma-joined in shortcut order.
            Assert.Equal("EE,IMP,MPP", model.SelectedDocumentAttributes);
        }

        [Fact]
        public void JpkV7TitleGivenOrMissingDictionary()
        {
            // With no dictionary under the JpkV7 GUID the list stays null rather than empty.
            Assert.Null(JpkV7Model("").JPKV7DocumentsAttributes);

            AddDictionary(JpkV7, "Atrybuty dokumentów JPK_V7");
            AddElement(JpkV7, 1, "TP", type: "Purchase");
            // A given title and information override the dictionary name. The Sale filter excludes
            // the only element, TP (Purchase), so the list is empty but not null.
            var model = JpkV7Model("", "Wybierz atrybuty", "Atrybuty zakupu", JPKV7DocumentsAttributeType.Sale);

            Assert.Equal("Wybierz atrybuty", model.Title);
            Assert.Equal("Atrybuty zakupu", model.Information);
            Assert.Empty(model.JPKV7DocumentsAttributes);
            model.SetSelectedAttributes();
            // With nothing selected the joined result is an empty string, not null.
            Assert.Equal("", model.SelectedDocumentAttributes);
        }

        [Fact]
        public void ContractorGroupsAreLimitedToTheUsersRightsGroups()
        {
            AddDictionary(RightsGroups, "Grupy uprawnień kontrahentów");
            AddElement(RightsGroups, 10, "HURT", "Hurtownie");
            AddElement(RightsGroups, 11, "DETAL", "Detal");
            AddElement(RightsGroups, 12, "EKSPORT", "Eksport");
            // User 1 belongs to groups 10 and 12, and user 2 to group 11 only. User 3, used below,
            // has no rows.
            DbAccess.Execute("INSERT INTO UserRightsGroups (UserId, ContractorRightGroup) VALUES (1, 10), (1, 12), (2, 11)");

            // Unlike the JPK list, this selection string is separated by semicolons.
            var model = new MultiSelectViewModel(Resolve<IDictionaryService>(), Resolve<IDictionaryElementsRepository>(), "EKSPORT;DETAL", 1, MultiSelectType.Grupy);

            Assert.Equal("Grupy uprawnień kontrahentów", model.Title);
            // The model's Description is a fixed column caption. Each element's Description is
            // filled from the element Title, not from the "Opis" text AddElement writes.
            Assert.Equal("Nazwa grupy", model.Description);
            // DETAL is named in the selection string but is missing because user 1 lacks group 11.
            // HURT precedes EKSPORT, so these are not sorted by shortcut.
            Assert.Equal(new[] { ("HURT", "Hurtownie", false), ("EKSPORT", "Eksport", true) },
                model.DictionaryElements.Select(e => (e.Shortcut, e.Description, e.IsSelected)));

            foreach (var element in model.DictionaryElements)
            {
                element.IsSelected = true;
            }
            model.SetSelectedDictionaryElements();
            Assert.Equal("HURT;EKSPORT", model.SelectedDictionaryElements);
            // Names and ids are both joined with semicolons, in the list's order.
            Assert.Equal("10;12", model.SelectedDictionaryElementsIds);

            // User 3 has no rights groups, so no elements are offered and the id string is empty.
            var none = new MultiSelectViewModel(Resolve<IDictionaryService>(), Resolve<IDictionaryElementsRepository>(), "", 3, MultiSelectType.Grupy);
            Assert.Empty(none.DictionaryElements);
            none.SetSelectedDictionaryElements();
            Assert.Equal("", none.SelectedDictionaryElementsIds);
        }

        /// <summary>
        /// The first account must come through every change untouched. The second starts with the
        /// placeholder number "NEW", old bank data and a Verified status. Only the
        /// IsInTaxPayerRegistry flag follows the verified argument, and the tests show that this
        /// flag, not the status, decides whether the user is asked before the change.
        /// </summary>
        private static XDocument Contractor(bool verified) => XDocument.Parse(
            "<Contractor><Id>5</Id><BankAccounts>" +
            "<BankAccount><AccountNo>11114020040000300201355387</AccountNo><BankName>mBank SA</BankName></BankAccount>" +
            "<BankAccount><AccountNo>NEW</AccountNo><BankName>Stary bank</BankName><SwiftBicNumber>OLDBPLPW</SwiftBicNumber>" +
            $"<IsInTaxPayerRegistry>{(verified ? "true" : "false")}</IsInTaxPayerRegistry><IsInTaxPayerRegistryStatus>Verified</IsInTaxPayerRegistryStatus>" +
            "<VerificationDate>2024-05-01T00:00:00</VerificationDate></BankAccount></BankAccounts></Contractor>");

        /// <summary>
        /// The new number is written into the XML before the event, as the edited field would
        /// already hold it. FieldPath uses XPath's 1-based BankAccount[2] for the element
        /// ElementAt(1) edits. OldValue "OLD" is what a No answer restores, which is why the XML's
        /// "NEW" never reappears.
        /// </summary>
        private OperationResult ChangeAccountNo(XDocument doc, string newValue)
        {
            doc.Root.Element("BankAccounts").Elements().ElementAt(1).Element("AccountNo").Value = newValue;
            return Engine.Run("/Contractor/BankAccounts", "ValueChanged", doc, new Dictionary<string, object>
            {
                ["EventParams"] = new ExecuteEventOperationParams
                {
                    FieldName = "BankAccounts", FieldPath = "/Contractor/BankAccounts/BankAccount[2]/AccountNo", NewValue = newValue, OldValue = "OLD"
                }
            });
        }

        /// <summary>
        /// Returns the second account, the one ChangeAccountNo edits.
        /// </summary>
        private static XElement Account(XDocument doc) => doc.Root.Element("BankAccounts").Elements().ElementAt(1);

        [Fact]
        public void NewAccountNumberFillsTheBankAndResetsVerification()
        {
            var doc = Contractor(false);

            var result = ChangeAccountNo(doc, "PL61 1020 1026 0000 0422 7020 1111");

            Assert.False(result.IsError);
            // The flag is false, so no question is shown.
            Assert.Empty(Engine.Shown);
            var account = Account(doc);
            // The number is kept as typed, with its country prefix and spaces. The bank name and
            // SWIFT code are then filled from it, and verification is reset: flag false, status
            // Unknown, empty date.
            Assert.Equal("PL61 1020 1026 0000 0422 7020 1111", (string)account.Element("AccountNo"));
            Assert.Equal("PKO Bank Polski SA", (string)account.Element("BankName"));
            Assert.Equal("BPKOPLPW", (string)account.Element("SwiftBicNumber"));
            Assert.Equal("false", (string)account.Element("IsInTaxPayerRegistry"));
            Assert.Equal("Unknown", (string)account.Element("IsInTaxPayerRegistryStatus"));
            Assert.Equal("", (string)account.Element("VerificationDate"));
            Assert.Equal("mBank SA", (string)doc.Root.Element("BankAccounts").Elements().First().Element("BankName"));
        }

        [Fact]
        public void UnknownBankOrNoNrbLeavesBankDataButResetsVerification()
        {
            // One number whose bank part is not recognised and one that is not a domestic NRB at
            // all. Both keep the old bank name and SWIFT code, but the verification is still
            // reset.
            foreach (var number in new[] { "99 9999 0000 0000 0000 0000 0000", "DE89370400440532013000" })
            {
                var doc = Contractor(false);

                ChangeAccountNo(doc, number);

                var account = Account(doc);
                Assert.Equal("Stary bank", (string)account.Element("BankName"));
                Assert.Equal("OLDBPLPW", (string)account.Element("SwiftBicNumber"));
                Assert.Equal("Unknown", (string)account.Element("IsInTaxPayerRegistryStatus"));
                Assert.Equal("", (string)account.Element("VerificationDate"));
            }
        }

        [Fact]
        public void VerifiedAccountAsksFirstAndRestoresTheOldNumberOnNo()
        {
            var doc = Contractor(true);
            // The flag is true, so a question will be shown: the No reply must be queued before
            // the change fires.
            Engine.Answers.Enqueue(new FormAnswer(MessageResult.No));

            ChangeAccountNo(doc, "11114020040000300201355387");

            // On No, the number returns to the OldValue from the event parameters, and the bank
            // and verification fields are left as they were.
            Assert.Contains("Rejestrze podatników", Engine.Shown.Single().Message);
            var account = Account(doc);
            Assert.Equal("OLD", (string)account.Element("AccountNo"));
            Assert.Equal("Stary bank", (string)account.Element("BankName"));
            Assert.Equal("true", (string)account.Element("IsInTaxPayerRegistry"));
            Assert.Equal("Verified", (string)account.Element("IsInTaxPayerRegistryStatus"));

            doc = Contractor(true);
            // On Yes the change goes ahead as for an unverified account: bank data is filled from
            // the number and the verification is reset.
            Engine.Answers.Enqueue(new FormAnswer(MessageResult.Yes));

            ChangeAccountNo(doc, "11114020040000300201355387");

            account = Account(doc);
            Assert.Equal("11114020040000300201355387", (string)account.Element("AccountNo"));
            Assert.Equal("mBank SA", (string)account.Element("BankName"));
            Assert.Equal("BREXPLPW", (string)account.Element("SwiftBicNumber"));
            Assert.Equal("false", (string)account.Element("IsInTaxPayerRegistry"));
            Assert.Equal("Unknown", (string)account.Element("IsInTaxPayerRegistryStatus"));
        }

        [Fact]
        public void OtherFieldsAndOperationsAreNotHandled()
        {
            var doc = Contractor(false);
            var result = Engine.Run("/Contractor/BankAccounts", "ValueChanged", doc, new Dictionary<string, object>
            {
                ["EventParams"] = new ExecuteEventOperationParams { FieldName = "BankAccounts", FieldPath = "/Contractor/BankAccounts/BankAccount[2]/BankName", NewValue = "X" }
            });
            // A ValueChanged on a BankName path returns no data and leaves the verification
            // untouched, so only AccountNo changes are acted on.
            Assert.Null(result.Data);
            Assert.Equal("Verified", (string)Account(doc).Element("IsInTaxPayerRegistryStatus"));

            // An operation other than ValueChanged on this data path comes back as an error naming
            // both the operation and the path.
            result = Engine.Run("/Contractor/BankAccounts", "Validation", doc);
            Assert.True(result.IsError);
            Assert.Equal("Operacja 'Validation' dla danych '/Contractor/BankAccounts' nie jest zaimplementowana", result.Messages.Single().Message);
        }

        [Fact]
        public void ChargingInterestPopupIsShownAndItsResultReturned()
        {
            // Only one answer is queued: the first popup gets Ok. The second call below has
            // nothing queued and comes back as Cancel.
            Engine.Answers.Enqueue(new FormAnswer(MessageResult.Ok));

            var result = Resolve<IChargingInterestUIService>().ShowChargingInterestSettingsPopup("Naliczanie odsetek",
                ChargingInterestSubject.Liabilities, ShowAdditionalSettings.Visible);

            Assert.Equal(MessageResult.Ok, result.OperationResult);
            var shown = Engine.Shown.Single();
            Assert.Equal("ChargingInterest", shown.Name);
            Assert.Equal("Naliczanie odsetek", shown.Presentation.Title);
            Assert.Equal(PossibleResults.OkCancel, shown.Args.PossibleButtons);
            Assert.Equal(ChargingInterestSubject.Liabilities, shown.Args.ValuesDict["ChargingInterestSubject"]);
            Assert.Equal(ShowAdditionalSettings.Visible, shown.Args.ValuesDict["ShowAdditionalSettings"]);
            // The caller never passes ModuleCode, so the service adds it to the popup values
            // itself, next to the subject and the additional-settings flag.
            Assert.Equal("HMF", shown.Args.ValuesDict["ModuleCode"]);

            Assert.Equal(MessageResult.Cancel, Resolve<IChargingInterestUIService>()
                .ShowChargingInterestSettingsPopup("Naliczanie odsetek", ChargingInterestSubject.Receivables, ShowAdditionalSettings.Hidden).OperationResult);
        }
    }
}
