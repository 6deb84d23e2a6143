using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Sage.PL.Common.Business.Infrastructure.DAL;
using Sage.PL.Common.Business.Interfaces.Attachments;
using Sage.PL.Common.Business.Interfaces.Attachments.DTO;
using Sage.PL.Common.Business.Interfaces.HtmlPreview;
using Sage.PL.Common.Business.Interfaces.HtmlPreview.Enums;
using Sage.PL.Common.Business.Interfaces.HtmlPreview.Services;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Interfaces.StaticDependenciesWrappers.Windows;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Services;
using Sage.PL.Users.Interfaces.Services;
using Stubs;
using Unity;
using Xunit;

namespace Tests
{
    public class AttachmentsTests : TestHost, IProcessWrapper
    {
        private const string List = "/ContactPerson/Attachments", FileName = List + "/Attachment/FileName";
        private readonly List<string> started = new List<string>();
        private FormsEngine Engine => (FormsEngine)Resolve<IPopupUIService>();
        private ShowMessageStub Messages => (ShowMessageStub)Resolve<IShowMessage>();
        private IAttachmentsRepository Repository => Resolve<IAttachmentsRepository>();

        public AttachmentsTests() => Container.RegisterInstance<IProcessWrapper>(this);

        public void Start(string fileName) => started.Add(fileName);

        private IHtmlCreationService Html => Resolve<IHtmlCreationService>();

        private void Add(string name, byte[] content = null, string url = null, int owner = 5, string type = "ContactPerson", string module = "HMF", string tag = null)
            => Repository.CreateAttachment(new AttachmentMetadata { Name = name, Description = "", OwnerType = type, OwnerId = owner, CreatedByUserId = 1, ModuleCode = module, UrlLink = url, Tags = new[] { tag }.Where(t => t != null) }, content);

        private XDocument Read(string owner = "ContactPerson", int id = 5)
        {
            var doc = XDocument.Parse($"<{owner}><Id>{id}</Id><Attachments/></{owner}>");
            Engine.Run("/" + owner, "ReadExt", doc);
            return doc;
        }

        private static List<XElement> Rows(XDocument doc) => doc.Root.Element("Attachments").Elements().ToList();

        private static IEnumerable<string> Values(XDocument doc, string name) => Rows(doc).Select(r => r.Element(name).Value);

        private static Dictionary<string, object> Params(int? focused, params int[] selected)
            => new Dictionary<string, object> { ["FocusedItem"] = focused, ["SelectedItems"] = selected.ToList() };

        private static Dictionary<string, object> Event(int row, string field, object value)
            => new Dictionary<string, object> { ["EventParams"] = new ExecuteEventOperationParams { FieldPath = $"{List}/Attachment[{row}]/{field}", NewValue = value } };

        [Fact]
        public void ReadListsOwnersAttachmentsWithLoginPhotoFlagAndAllowedModules()
        {
            DbAccess.Execute("INSERT INTO Users (Id, Login) VALUES (1, 'jan')");
            Add("foto.png", new byte[] { 1 }, tag: "IsPhoto");
            Add("sage", url: "www.sage.pl", module: "FK");
            Add("inny.pdf", new byte[] { 2 }, owner: 6);
            Add("hmf.pdf", new byte[] { 3 }, owner: 7, type: "Contractor");
            Add("fk.pdf", new byte[] { 4 }, owner: 7, type: "Contractor", module: "FK");
            ((PermissionsStub)Resolve<IPermissionsManager>()).Modules.Add("HMF");

            var doc = Read();
            Assert.Equal(new[] { "foto.png", "sage" }, Values(doc, "FileName"));
            Assert.Equal(new[] { "jan", "jan" }, Values(doc, "UserInfo"));
            Assert.Equal(new[] { "true", "false" }, Values(doc, "IsPhoto"));
            Assert.Equal(new[] { "hmf.pdf" }, Values(Read("Contractor", 7), "FileName"));
            Assert.Empty(Rows(Read(id: 0)));
        }

        [Fact]
        public void UpdateAndValueChangedSaveRowsAndPhotoIsExclusive()
        {
            Add("a.png", new byte[] { 1 }, tag: "IsPhoto");
            Add("b.png", new byte[] { 2 });
            var doc = Read();
            Rows(doc)[0].Element("Description").Value = "umowa";
            Rows(doc)[1].Element("IsPrivate").Value = "true";
            Rows(doc)[1].Element("ShouldSend").Value = "2";
            Engine.Run("/ContactPerson", "LeaveInBuffer", doc);
            var saved = Repository.GetAttachmentsByOwner("ContactPerson", 5).ToList();
            Assert.Equal(("umowa", false, (int?)null), (saved[0].Description, saved[0].IsPrivate, saved[0].ShouldSend));
            Assert.Equal((true, (int?)2), (saved[1].IsPrivate, saved[1].ShouldSend));

            Engine.Run(List, "ValueChanged", doc, Event(2, "IsPhoto", true));
            Assert.Equal(new[] { "false", "true" }, Values(doc, "IsPhoto"));

            Rows(doc)[0].Element("Description").Value = "nie zapisany";
            Rows(doc)[1].Element("Description").Value = "faktura";
            Engine.Run(List, "ValueChanged", doc, Event(2, "Description", "faktura"));
            saved = Repository.GetAttachmentsByOwner("ContactPerson", 5).ToList();
            Assert.Equal(new[] { "umowa", "faktura" }, saved.Select(a => a.Description));
            Assert.Equal(new[] { "IsPhoto" }, saved[1].Tags);

            Repository.DeleteAttachment(saved[0].Id);
            doc = Read();
            Rows(doc)[0].Element("IsPrivate").Value = "false";
            Engine.Run(List, "ValueChanged", doc, Event(1, "IsPrivate", false));
            Assert.False(Repository.GetAttachmentsByOwner("ContactPerson", 5).Single().IsPrivate);
        }

        [Fact]
        public void OpenAttachmentAndOpenLinkOpenOnlyTheirKindOfFocusedRow()
        {
            Add("umowa.pdf", new byte[] { 7, 8 });
            foreach (var url in new[] { "www.sage.pl", "https://sage.pl", "ftp://ftp.sage.pl/a", @"\\serwer\dział" })
                Add(url, url: url);
            var doc = Read();

            Engine.Run(FileName, "OpenAttachment", doc, Params(0, 0));
            Assert.Matches("^" + Path.GetTempPath() + @"umowa_[0-9a-f-]{36}\.pdf$", started.Single());
            Assert.Equal(new byte[] { 7, 8 }, File.ReadAllBytes(started[0]));
            File.Delete(started[0]);
            started.Clear();
            for (var i = 1; i < 5; i++)
                Engine.Run(FileName, "OpenLink", doc, Params(i));
            Assert.Equal(new[] { "http://www.sage.pl", "https://sage.pl", "ftp://ftp.sage.pl/a", @"\\serwer\dział" }, started);

            Assert.Equal("Brak aktywnego wiersza", Engine.Run(FileName, "OpenAttachment", doc, Params(null)).Messages.Single().Message);
            Assert.True(Engine.Run(FileName, "OpenLink", doc, Params(-1)).IsError);
            Assert.True(Engine.Run(FileName, "OpenAttachment", doc, Params(1)).IsError);
            Assert.True(Engine.Run(FileName, "OpenLink", doc, Params(0)).IsError);
            Assert.Equal(4, started.Count);
        }

        [Fact]
        public void SaveAttachmentToFileWritesChosenFilesUnderNewNames()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            File.WriteAllText(Path.Combine(folder, "umowa.pdf"), "stara");
            Add("umowa.pdf", new byte[] { 1 });
            Add("sage", url: "www.sage.pl");
            Add("umowa.pdf", new byte[] { 2 });
            var doc = Read();

            Assert.False(Engine.Run(List, "SaveAttachmentToFile", doc, Params(null, 1)).Success);
            Assert.Equal("Nie wybrano żadnego załącznika typu plikowego. Operacja przerwana.", Messages.Errors.Single());

            var ticks = 0;
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().LastOrDefault();
                if (form == null && ++ticks < 100)
                    return;
                timer.Stop();
                ((FolderBrowserDialog)form.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).SelectedPath = folder;
                form.DialogResult = DialogResult.OK;
            };
            timer.Start();
            Assert.True(Engine.Run(List, "SaveAttachmentToFile", doc, Params(null, 2, 1, 0)).Success);

            Assert.Equal(new[] { "umowa(1).pdf", "umowa(2).pdf", "umowa.pdf" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(Path.Combine(folder, "umowa(2).pdf")));
            Assert.Equal("Załącznik sage nie jest typu plikowego i zostanie pominięty.", Messages.Warnings.Single());
            Assert.Equal("Poprawnie zapisano 2 z 3 załączników.", Messages.Messages.Single());
            Directory.Delete(folder, true);
        }

        [Fact]
        public void AddNewLinkStoresTheConfirmedLink()
        {
            var longUrl = "https://sage.pl/" + new string('a', 300);
            Engine.Answers.Enqueue(new FormAnswer(MessageResult.Yes, ("/AddAttachmentLink/UrlLink", longUrl)));
            Engine.Answers.Enqueue(new FormAnswer(MessageResult.Yes, ("/AddAttachmentLink/Name", "Strona"), ("/AddAttachmentLink/UrlLink", "www.sage.pl")));
            Engine.Answers.Enqueue(new FormAnswer(MessageResult.Yes, ("/AddAttachmentLink/UrlLink", "nie link")));
            Engine.Answers.Enqueue(new FormAnswer(MessageResult.No, ("/AddAttachmentLink/UrlLink", "www.sage.pl")));
            var doc = Read();
            for (var i = 0; i < 4; i++)
                Engine.Run(List, "AddNewLink", doc);

            var links = Repository.GetAttachmentsByOwner("ContactPerson", 5).ToList();
            Assert.Equal(new[] { longUrl.Substring(0, 256), "Strona" }, links.Select(l => l.Name));
            Assert.Equal(new[] { longUrl, "www.sage.pl" }, links.Select(l => l.UrlLink));
            Assert.True(Repository.IsLinkAttachment(links[0].Id) && !Repository.IsContentAttachment(links[0].Id));
            Assert.Equal(2, Rows(doc).Count);
            Assert.Equal("Link: Podaj poprawny link.", Engine.Shown[2].ValidationMessages.Single().Message);
        }

        [Fact]
        public void RemoveItemsFromListDeletesOnlyAfterConfirmation()
        {
            Add("a.pdf", new byte[] { 1 });
            Add("b.pdf", new byte[] { 2 });
            Add("c.pdf", new byte[] { 3 });
            var doc = Read();
            Messages.Answers.Enqueue(MessageResult.No);
            Engine.Run(List, "RemoveItemsFromList", doc, Params(null, 0, 2));
            Assert.Equal(3, Rows(doc).Count);

            Messages.Answers.Enqueue(MessageResult.Yes);
            Engine.Run(List, "RemoveItemsFromList", doc, Params(null, 0, 2));
            Assert.Equal(new[] { "b.pdf" }, Values(doc, "FileName"));
        }

        [Fact]
        public void OperationsOtherThanReadNeedASavedOwner()
        {
            var doc = Read(id: 0);
            Assert.False(Engine.Run("/ContactPerson", "Update", doc).Success);
            Assert.False(Engine.Run(List, "AddNewLink", doc).Success);
            Assert.Empty(Engine.Shown);
            Assert.True(Engine.Run("/ContactPerson", "ReadExt", doc).Success);
            Assert.True(Engine.Run(List, "Nieznana", Read()).IsError);
        }

        [Fact]
        public void LinkFormValidatesUrlsAndPastesFromClipboard()
        {
            XDocument Form(string url) => XDocument.Parse($"<AddAttachmentLink><Name/><UrlLink>{url}</UrlLink></AddAttachmentLink>");
            foreach (var url in new[] { "www.sage.pl", "https://sage.pl/a?b=1", "ftp://ftp.sage.pl", @"\\serwer\dział\plik.pdf" })
                Assert.Empty(Engine.Run("/AddAttachmentLink/UrlLink", "Validation", Form(url)).Messages);
            foreach (var url in new[] { "nie link", "http://localhost", "sage" })
                Assert.Equal("/AddAttachmentLink/UrlLink", Engine.Run("/AddAttachmentLink/UrlLink", "Validation", Form(url)).Messages.Single().DataXPath);
            Assert.Single(Engine.Run("/AddAttachmentLink", "Validation", Form("")).Messages);

            Clipboard.SetText("https://sage.pl/pomoc");
            var doc = Form("");
            Engine.Run("/AddAttachmentLink", "PasteUrlFromClipboard", doc);
            Assert.Equal("https://sage.pl/pomoc", doc.Root.Element("UrlLink").Value);
        }

        [Fact]
        public void ContactPersonPreviewHasDataTaggedPhotosAndStylesheet()
        {
            DbAccess.Execute("CREATE TABLE IF NOT EXISTS ContactPersons (Id INTEGER PRIMARY KEY, FirstName TEXT, SurName TEXT, Name TEXT)");
            DbAccess.Execute("INSERT INTO ContactPersons (Id, FirstName, SurName, Name) VALUES (5, 'Jan', 'Kowalski', 'Kowalski & Syn')");
            Add("foto.png", new byte[] { 1, 2, 3 }, tag: "IsPhoto");
            Add("skan.png", new byte[] { 4 });
            Add("umowa.pdf", new byte[] { 5 }, tag: "IsPhoto");

            var result = Html.CreateHtml("ContactPerson", 5);

            Assert.Contains("<title>Osoba kontaktowa</title>", result.Html);
            Assert.Contains("<td>Kowalski &amp; Syn</td>", result.Html);
            Assert.Contains("src=\"data: image/png; base64,AQID\"", result.Html);
            Assert.Single(result.Html.Split(new[] { "<img" }, StringSplitOptions.None).Skip(1));
            Assert.Contains("font-family", result.Html);
            Assert.DoesNotContain("<link", result.Html);
            Assert.Equal(new[] { "ContactPerson.css" }, result.RelatedFiles);
            Assert.Contains("<title>Kontakt</title>", Html.CreateHtml("ContactPerson", 5, new Dictionary<string, object> { ["Title"] = "Kontakt" }).Html);
            Assert.Null(Html.CreateHtml("Brak", 5));
            Assert.Null(Html.CreateHtml("ContactPerson", 6).Html);
        }

        [Fact]
        public void DefinitionDrivesTransformExternalAttachmentsFilesAndModifiers()
        {
            DbAccess.Execute("INSERT INTO Users (Id, Login) VALUES (1, 'jan')");
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            var logo = Path.Combine(folder, "logo.gif");
            File.WriteAllBytes(logo, new byte[] { 9, 9 });
            var xslt = Path.Combine(folder, "raport.xslt");
            File.WriteAllText(xslt, @"<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>
<xsl:param name='Status'/><xsl:param name='Label'/><xsl:param name='Logo'/>
<xsl:template match='/Report'><html><head><link rel='icon' href='ContactPerson.css'/></head><body>
<img src='{$Logo}'/><xsl:for-each select='Logos/Logo'><img src='{.}'/></xsl:for-each>
<p><xsl:value-of select='concat($Status, "" "", $Label, "" "", Login)'/> M1 M2 M3 M4</p></body></html></xsl:template></xsl:stylesheet>");
            HtmlPreviewModifier Modifier(string condition, string marker)
                => new HtmlPreviewModifier { Condition = condition, Actions = { new HtmlPreviewModifierAction { OldValue = marker, NewValue = "tak" } } };
            var definition = new HtmlPreviewDefinition
            {
                DataName = "Report",
                Query = "SELECT Id, Login, '<Logo Type=\"gif\">R0lG</Logo>' AS Logos, @p0 * 10 AS Amount FROM Users WHERE Id = @p0",
                Transformation = true,
                Transform = new TransformDefinition
                {
                    XsltFileName = xslt,
                    Parameters = { new TransformParameter { Name = "Status", Value = "domyślny" }, new TransformParameter { Name = "Label", Value = "etykieta" } }
                },
                Attachments = { new AttachmentDefinition { Kind = AttachmentKind.External, Path = "/Report/Logos/Logo" } },
                Modifiers =
                {
                    Modifier("Login eq 'jan' and (Amount gt 5 or Id eq 7)", "M1"),
                    Modifier("not (Amount ge 10) or Login ne 'jan'", "M2"),
                    Modifier("Logos/Logo ne null and Amount le 10.0", "M3"),
                    Modifier(null, "M4")
                }
            };

            var result = Html.CreateHtml(definition, 1, new Dictionary<string, object> { ["Status"] = "nowy", ["Logo"] = logo });

            Assert.Contains("<p>nowy etykieta jan tak M2 tak tak</p>", result.Html);
            Assert.Matches("<img src=\"data: image/gif; base64,CQk=\" />\\s*<img src=\"data: image/gif; base64,R0lG\" />", result.Html);
            Assert.Contains($"href=\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HtmlPreview", "ContactPerson.css")}\"", result.Html);
            Assert.Equal(new[] { logo, "ContactPerson.css" }, result.RelatedFiles);

            definition.Transformation = false;
            Assert.Equal("<Report>", Html.CreateHtml(definition, 1).Html.Substring(0, 8));
            var cancelled = new CancellationTokenSource();
            cancelled.Cancel();
            Assert.Null(Html.CreateHtml(definition, 1, null, cancelled).Html);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ErrorAndEmptyPages()
        {
            var html = Html.CreateHtml("Podglad <b>", new InvalidOperationException("Brak danych & co")).Html;
            Assert.Contains("<h1>Podglad &lt;b&gt;</h1>", html);
            Assert.Contains("<p>Brak danych &amp; co</p>", html);
            Assert.Equal("<!DOCTYPE html><html/>", Html.CreateEmptyHtml().Html);
        }
    }
}
