/*
 * Tests of the attachments feature, driven through the forms engine stub. Each test seeds the
 * attachments repository with Add and loads an owner document through the "ReadExt" operation with
 * Read. It then edits the XML rows and runs named operations against list or column paths. Finally
 * it checks the repository, the document, and the stubbed message and process services. The
 * constructor registers the class as IProcessWrapper, so every file or URL the code under test
 * would launch is only appended to started. The preview tests call the HTML creation service
 * directly, either with repository data or with an XSLT definition written to a temporary folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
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
        /// <summary>
        /// List is the attachment grid, FileName is the column that single-row operations target,
        /// and Link is the URL field of the add-link form.
        /// </summary>
        private const string List = "/ContactPerson/Attachments", FileName = List + "/Attachment/FileName", Link = "/AddAttachmentLink/UrlLink";
        /// <summary>
        /// Holds every path passed to Start, in call order, so the first launch is at index 0 and
        /// later ones follow it.
        /// </summary>
        private readonly List<string> started = new List<string>();
        /// <summary>
        /// The cast assumes the popup service resolves to the FormsEngine stub, which runs
        /// operations and replays queued form answers.
        /// </summary>
        private FormsEngine Engine => (FormsEngine)Resolve<IPopupUIService>();
        private ShowMessageStub Msg => (ShowMessageStub)Resolve<IShowMessage>();
        private IAttachmentsRepository Repo => Resolve<IAttachmentsRepository>();
        private IHtmlCreationService Html => Resolve<IHtmlCreationService>();
        /// <summary>
        /// Holds the attachments of ContactPerson 5, the owner Read loads by default; tests index
        /// into this list in repository order.
        /// </summary>
        private List<AttachmentMetadata> Saved => Repo.GetAttachmentsByOwner("ContactPerson", 5).ToList();

        /// <summary>
        /// With this registration, launching a file or link only records its path in started.
        /// </summary>
        public AttachmentsTests() => Container.RegisterInstance<IProcessWrapper>(this);

        public void Start(string fileName) => started.Add(fileName);

        /// <summary>
        /// When url is null the row is a file whose content is the UTF-8 bytes of its name, which
        /// the open and preview checks read back; with a url it is a link with no content. Tags
        /// holds the one tag given, or is empty when tag is null.
        /// </summary>
        private void Add(string name, string url = null, int owner = 5, string type = "ContactPerson", string module = "HMF", string tag = null)
            => Repo.CreateAttachment(new AttachmentMetadata { Name = name, Description = "", OwnerType = type, OwnerId = owner, ModuleCode = module, UrlLink = url, Tags = new[] { tag }.Where(t => t != null) }, url == null ? Encoding.UTF8.GetBytes(name) : null);

        private XDocument Read(string owner = "ContactPerson", int id = 5)
        {
            // ReadExt fills the empty Attachments element for the owner named by the Id element.
            var doc = XDocument.Parse($"<{owner}><Id>{id}</Id><Attachments/></{owner}>");
            Engine.Run("/" + owner, "ReadExt", doc);
            return doc;
        }

        /// <summary>
        /// Rows are in document order. Values throws if a row lacks the named element.
        /// </summary>
        private static List<XElement> Rows(XDocument doc) => doc.Root.Element("Attachments").Elements().ToList();

        private static IEnumerable<string> Values(XDocument doc, string name) => Rows(doc).Select(r => r.Element(name).Value);

        /// <summary>
        /// Each call makes a new uniquely named temporary folder, and the tests delete it at the
        /// end.
        /// </summary>
        private static string Folder() => Directory.CreateDirectory(Path.GetTempPath() + Guid.NewGuid()).FullName;

        /// <summary>
        /// FocusedItem is a zero-based row index or null, and SelectedItems holds zero-based row
        /// indexes.
        /// </summary>
        private static Dictionary<string, object> Params(int? focused, params int[] selected)
            => new Dictionary<string, object> { ["FocusedItem"] = focused, ["SelectedItems"] = selected.ToList() };

        /// <summary>
        /// The row in the field path is an XPath position and so one-based, unlike the indexes
        /// Params takes.
        /// </summary>
        private static Dictionary<string, object> Event(int row, string field, object value)
            => new Dictionary<string, object> { ["EventParams"] = new ExecuteEventOperationParams { FieldPath = $"{List}/Attachment[{row}]/{field}", NewValue = value } };

        [Fact]
        public void ReadAndCanExecute()
        {
            // The expected UserInfo value "jan" comes from this user row.
            DbAccess.Execute("INSERT INTO Users VALUES (0, 'jan')");
            Add("foto.png", tag: "IsPhoto");
            // The seeded rows exercise filtering: ContactPerson 5 lists the HMF file and the FK
            // link. Owner 6 is not listed. Contractor 7 lists only its HMF file, with HMF the only
            // module granted below.
            Add("sage", "sage.pl", module: "FK");
            Add("inny.pdf", owner: 6);
            Add("hmf.pdf", owner: 7, type: "Contractor");
            Add("fk.pdf", owner: 7, type: "Contractor", module: "FK");
            ((PermissionsStub)Resolve<IPermissionsManager>()).Modules.Add("HMF");

            var doc = Read();
            Assert.Equal(new[] { "foto.png", "sage" }, Values(doc, "FileName"));
            Assert.Equal(new[] { "jan", "jan" }, Values(doc, "UserInfo"));
            // IsPhoto is read from the IsPhoto tag, so only foto.png shows true.
            Assert.Equal(new[] { "true", "false" }, Values(doc, "IsPhoto"));
            Assert.Equal(new[] { "hmf.pdf" }, Values(Read("Contractor", 7), "FileName"));
            // Owner id 0 yields no rows, an Update on such a document fails, and an operation name
            // the list does not know is an error.
            Assert.Empty(Rows(Read(id: 0)));
            Assert.False(Engine.Run("/ContactPerson", "Update", Read(id: 0)).Success);
            Assert.True(Engine.Run(List, "Nieznana", doc).IsError);
        }

        [Fact]
        public void UpdateAndValueChanged()
        {
            Add("a.png", tag: "IsPhoto");
            Add("b.png");
            var doc = Read();
            // LeaveInBuffer saves the edits: ShouldSend "2" is stored as 2, while row 0's
            // untouched ShouldSend stays null.
            Rows(doc)[0].Element("Description").Value = "umowa";
            Rows(doc)[1].Element("IsPrivate").Value = "true";
            Rows(doc)[1].Element("ShouldSend").Value = "2";
            Engine.Run("/ContactPerson", "LeaveInBuffer", doc);
            Assert.Equal(("umowa", false, null, true, 2), (Saved[0].Description, Saved[0].IsPrivate, Saved[0].ShouldSend, Saved[1].IsPrivate, Saved[1].ShouldSend));

            // Setting IsPhoto on the second row clears it on the first, so at most one row carries
            // the photo flag.
            Engine.Run(List, "ValueChanged", doc, Event(2, "IsPhoto", true));
            Assert.Equal(new[] { "false", "true" }, Values(doc, "IsPhoto"));

            // ValueChanged saves only the row named by the event. The first row's edited
            // description therefore stays "umowa" in the repository, while the second becomes
            // "faktura" and keeps its IsPhoto tag.
            Rows(doc)[0].Element("Description").Value = "nie zapisany";
            Rows(doc)[1].Element("Description").Value = "faktura";
            Engine.Run(List, "ValueChanged", doc, Event(2, "Description", "faktura"));
            Assert.Equal(new[] { "umowa", "faktura" }, Saved.Select(a => a.Description));
            Assert.Equal(new[] { "IsPhoto" }, Saved[1].Tags);

            // After the delete and re-read, the remaining attachment is row 1, and the event
            // updates it.
            Repo.DeleteAttachment(Saved[0].Id);
            doc = Read();
            Rows(doc)[0].Element("IsPrivate").Value = "false";
            Engine.Run(List, "ValueChanged", doc, Event(1, "IsPrivate", false));
            Assert.False(Saved[0].IsPrivate);
        }

        [Fact]
        public void OpenAttachmentAndOpenLink()
        {
            Add("umowa.pdf");
            // The links are a host with no scheme, an ftp URL and a UNC path.
            var urls = new[] { "sage.pl", "ftp://sage.pl/a", @"\\serwer\dział" };
            foreach (var url in urls)
                Add(url, url);
            var doc = Read();

            // The file is written to the temp folder as its name plus "_", a GUID and its
            // extension, holding its stored content, and then launched.
            Engine.Run(FileName, "OpenAttachment", doc, Params(0));
            Assert.Matches("^" + Path.GetTempPath() + @"umowa_[0-9a-f-]{36}\.pdf$", started[0]);
            Assert.Equal("umowa.pdf", File.ReadAllText(started[0]));
            File.Delete(started[0]);
            // Rows 1 to 3 are the links, so each OpenLink call appends one launch target.
            for (var i = 1; i < 4; i++)
                Engine.Run(FileName, "OpenLink", doc, Params(i));

            // A null or negative focus, or an operation on the wrong kind of row (a file operation
            // on a link, a link operation on a file), is an error and launches nothing.
            Assert.True(Engine.Run(FileName, "OpenAttachment", doc, Params(null)).IsError);
            Assert.True(Engine.Run(FileName, "OpenLink", doc, Params(-1)).IsError);
            Assert.True(Engine.Run(FileName, "OpenAttachment", doc, Params(1)).IsError);
            Assert.True(Engine.Run(FileName, "OpenLink", doc, Params(0)).IsError);
            Assert.Equal(urls.Select(u => u == "sage.pl" ? "http://sage.pl" : u), started.Skip(1));
        }

        [Fact]
        public void SaveAttachmentToFile()
        {
            var folder = Folder();
            // The existing empty umowa.pdf forces the saved copies to take numbered names.
            File.WriteAllText(Path.Combine(folder, "umowa.pdf"), "");
            Add("umowa.pdf");
            Add("sage", "sage.pl");
            Add("umowa.pdf");
            var doc = Read();

            // Selecting only the link row fails with one error, because a link has no file to
            // save.
            Assert.False(Engine.Run(List, "SaveAttachmentToFile", doc, Params(null, 1)).Success);
            Assert.Single(Msg.Errors);

            // The folder dialog runs modally on this thread. The WinForms timer ticks inside its
            // message loop every 100 ms until a form is open. It then sets the dialog's path and
            // closes the form with OK.
            var ticks = 0;
            var timer = new System.Windows.Forms.Timer { Interval = 100, Enabled = true };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().LastOrDefault();
                if (form == null && ++ticks < 100)
                    return;
                timer.Stop();
                ((FolderBrowserDialog)form.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).SelectedPath = folder;
                form.DialogResult = DialogResult.OK;
            };
            // Rows 2, 1 and 0 are selected: two files and the link. Both files are named
            // umowa.pdf, and that name is taken, so they become umowa(1).pdf and umowa(2).pdf. The
            // link gives one warning, and the summary reports 2 of 3 saved.
            Assert.True(Engine.Run(List, "SaveAttachmentToFile", doc, Params(null, 2, 1, 0)).Success);

            Assert.Equal(new[] { "umowa(1).pdf", "umowa(2).pdf", "umowa.pdf" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Single(Msg.Warnings);
            Assert.Equal("Poprawnie zapisano 2 z 3 załączników.", Msg.Messages.Single());
            Directory.Delete(folder, true);
        }

        [Fact]
        public void AddNewLink()
        {
            // The URL is 312 characters long. The stored name is cut to its first 256 characters,
            // while UrlLink keeps the whole URL.
            var url = "http://a.pl/" + new string('a', 300);
            // The first answer gives only a URL, so the name is taken from it; the second sets the
            // name "Strona". The third run has no queued answer and adds nothing.
            Engine.Answers.Enqueue(new FormAnswer(MessageResult.Yes, (Link, url)));
            Engine.Answers.Enqueue(new FormAnswer(MessageResult.Yes, ("/AddAttachmentLink/Name", "Strona"), (Link, "sage.pl")));
            var doc = Read();
            for (var i = 0; i < 3; i++)
                Engine.Run(List, "AddNewLink", doc);

            Assert.Equal(new[] { url.Substring(0, 256), "Strona" }, Saved.Select(l => l.Name));
            Assert.Equal(new[] { url, "sage.pl" }, Saved.Select(l => l.UrlLink));
        }

        [Fact]
        public void RemoveItemsFromList()
        {
            Add("a.pdf");
            Add("b.pdf");
            Add("c.pdf");
            var doc = Read();
            // With no confirmation answer queued the first removal keeps all three rows; after Yes
            // is queued, rows 0 and 2 go and b.pdf remains.
            Engine.Run(List, "RemoveItemsFromList", doc, Params(null, 0, 2));
            Assert.Equal(3, Rows(doc).Count);
            Msg.Answers.Enqueue(MessageResult.Yes);
            Engine.Run(List, "RemoveItemsFromList", doc, Params(null, 0, 2));
            Assert.Equal(new[] { "b.pdf" }, Values(doc, "FileName"));
        }

        [Fact]
        public void LinkForm()
        {
            // A bare host, an ftp URL and a UNC path pass. Plain text and a localhost URL each put
            // one message on the UrlLink path. Validating the whole form with an empty URL gives
            // one message.
            XDocument Form(string url) => XDocument.Parse($"<AddAttachmentLink><UrlLink>{url}</UrlLink></AddAttachmentLink>");
            foreach (var url in new[] { "sage.pl", "ftp://ftp.sage.pl", @"\\serwer\dział\a.pdf" })
                Assert.Empty(Engine.Run(Link, "Validation", Form(url)).Messages);
            foreach (var url in new[] { "nie link", "http://localhost" })
                Assert.Equal(Link, Engine.Run(Link, "Validation", Form(url)).Messages.Single().DataXPath);
            Assert.Single(Engine.Run("/AddAttachmentLink", "Validation", Form("")).Messages);

            // This uses the real system clipboard; the operation copies its text into UrlLink.
            Clipboard.SetText("ftp://a.pl");
            var doc = Form("");
            Engine.Run("/AddAttachmentLink", "PasteUrlFromClipboard", doc);
            Assert.Equal("ftp://a.pl", doc.Root.Element("UrlLink").Value);
        }

        [Fact]
        public void ContactPersonPreview()
        {
            // The company name holds "&", so the preview must escape it as "&amp;".
            DbAccess.Execute("INSERT INTO ContactPersons (Id, FirstName, SurName, Name) VALUES (5, 'Jan', 'Kowalski', 'Kowalski & Syn')");
            Add("foto.png", tag: "IsPhoto");
            Add("skan.png");
            // Only foto.png, the tagged png, becomes an image. The untagged png and the tagged pdf
            // produce none.
            Add("umowa.pdf", tag: "IsPhoto");

            var html = Html.CreateHtml("ContactPerson", 5);
            Assert.Contains("<td>Kowalski &amp; Syn</td>", html.Html);
            // The image source is a png data URI holding the base64 of the stored bytes, which Add
            // set to the UTF-8 of the name.
            Assert.Equal("data: image/png; base64,Zm90by5wbmc=", (string)XDocument.Parse(html.Html).Descendants("img").Single().Attribute("src"));
            Assert.Contains("font-family", html.Html);
            // An unknown owner type gives a null result, while an unknown contact id gives a
            // result whose Html is null.
            Assert.Null(Html.CreateHtml("Brak", 5));
            Assert.Null(Html.CreateHtml("ContactPerson", 6).Html);
            DbAccess.Execute("INSERT INTO ContactPersons (Id, FirstName, SurName, Name) VALUES (7, 'Anna', 'Nowak', '<bez firmy>')");
            Assert.Contains("<td>&lt;bez firmy&gt;</td>", Html.CreateHtml("ContactPerson", 7).Html);
            // The error overload escapes its title text into the h1.
            Assert.Contains("<h1>a &lt;b&gt;</h1>", Html.CreateHtml("a <b>", new Exception("c")).Html);
            Assert.Equal("<!DOCTYPE html><html/>", Html.CreateEmptyHtml().Html);
        }

        [Fact]
        public void PreviewByDefinition()
        {
            var folder = Folder();
            var logo = folder + "/l.gif";
            File.WriteAllBytes(logo, new byte[] { 9, 9 });
            var xslt = folder + "/r.xslt";
            // The stylesheet takes parameters S, L and G. G becomes the first img source, each
            // Logos/Logo becomes another img, and the paragraph joins S, L and Login before the
            // markers M1 to M3 that modifiers rewrite.
            File.WriteAllText(xslt, @"<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>
<xsl:param name='S'/><xsl:param name='L'/><xsl:param name='G'/><xsl:template match='/R'><html><link rel='icon' href='ContactPerson.css'/>
<img src='{$G}'/><xsl:for-each select='Logos/Logo'><img src='{.}'/></xsl:for-each><p><xsl:value-of select='concat($S, $L, Login)'/> M1 M2 M3</p></html>
</xsl:template></xsl:stylesheet>");
            // M builds a modifier that replaces marker m with "tak" when condition c holds.
            HtmlPreviewModifier M(string c, string m)
                => new HtmlPreviewModifier { Condition = c, Actions = { new HtmlPreviewModifierAction { OldValue = m, NewValue = "tak" } } };
            // The query row, with @p0 = 1, has Id 1, Login jan and A 10. M1 therefore holds (10 >
            // 9.5 and a Logo exists), M2 is false (not 10 >= 10, and Login is jan), and M3 has no
            // condition; only M2 is left in the output.
            var definition = new HtmlPreviewDefinition
            {
                DataName = "R",
                Query = "SELECT @p0 AS Id, 'jan' AS Login, '<Logo Type=\"gif\">R0lG</Logo>' AS Logos, @p0 * 10 AS A",
                Transformation = true,
                Transform = new TransformDefinition { XsltFileName = xslt, Parameters = { new TransformParameter { Name = "S", Value = "x" }, new TransformParameter { Name = "L", Value = "-" } } },
                Attachments = { new AttachmentDefinition { Kind = AttachmentKind.External, Path = "/R/Logos/Logo" } },
                Modifiers =
                {
                    M("Login eq 'jan' and (A gt 9.5 or Id eq 7) and Logos/Logo ne null", "M1"),
                    M("not (A ge 10) or Login ne 'jan'", "M2"),
                    M(null, "M3")
                }
            };

            // The call's S value "nowy" overrides the definition's "x", L keeps "-", and G is the
            // logo file path.
            var html = Html.CreateHtml(definition, 1, new Dictionary<string, object> { ["S"] = "nowy", ["G"] = logo });
            Assert.Contains("<p>nowy-jan tak M2 tak</p>", html.Html);
            // The G file path is replaced by a gif data URI of the file's bytes. The External
            // attachment inlines the Logo text as a gif using its Type attribute.
            Assert.Matches("<img src=\"data: image/gif; base64,CQk=\" />\\s*<img src=\"data: image/gif; base64,R0lG\" />", html.Html);
            // The relative stylesheet href is rewritten to a path ending in
            // HtmlPreview/ContactPerson.css, and RelatedFiles lists the logo file and that
            // stylesheet.
            Assert.Contains("net48/HtmlPreview/ContactPerson.css\"", html.Html);
            Assert.Equal(new[] { logo, "ContactPerson.css" }, html.RelatedFiles);

            // Without transformation, Html is the query data as XML under the root R.
            definition.Transformation = false;
            Assert.StartsWith("<R>", Html.CreateHtml(definition, 1).Html);
            // An already cancelled token yields a result with null Html.
            var cts = new CancellationTokenSource();
            cts.Cancel();
            Assert.Null(Html.CreateHtml(definition, 1, null, cts).Html);
            Directory.Delete(folder, true);
        }
    }
}
