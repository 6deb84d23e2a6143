using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Sage.PL.Common.Business.Infrastructure.Attachments.Repositories;
using Sage.PL.Common.Business.Infrastructure.DAL;
using Sage.PL.Common.Business.Interfaces.Attachments;
using Sage.PL.Common.Business.Interfaces.Attachments.DTO;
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
    public class AttachmentsTests : TestHost
    {
        private class ProcessRecorder : IProcessWrapper
        {
            public List<string> Started { get; } = new List<string>();
            public void Start(string fileName) => Started.Add(fileName);
        }

        private const string List = "/ContactPerson/Attachments";
        private readonly ProcessRecorder process = new ProcessRecorder();
        private FormsEngine Engine => (FormsEngine)Resolve<IPopupUIService>();
        private ShowMessageStub Messages => (ShowMessageStub)Resolve<IShowMessage>();
        private IAttachmentsRepository Repository => Resolve<IAttachmentsRepository>();

        public AttachmentsTests()
        {
            Container.RegisterInstance<IProcessWrapper>(process);
        }

        private int Add(string name, byte[] content = null, string url = null, int owner = 5, string ownerType = "ContactPerson", string module = "HMF", params string[] tags)
            => Repository.CreateAttachment(new AttachmentMetadata { Name = name, Description = "", OwnerType = ownerType, OwnerId = owner, CreatedByUserId = 1, CreatedDateTime = DateTime.Now, ModuleCode = module, UrlLink = url, Tags = tags }, content);

        private static XDocument Doc(string owner = "ContactPerson", int id = 5) => XDocument.Parse($"<{owner}><Id>{id}</Id><Attachments/></{owner}>");

        private XDocument Read(XDocument doc = null)
        {
            doc = doc ?? Doc();
            Engine.Run("/" + doc.Root.Name.LocalName, "ReadExt", doc);
            return doc;
        }

        private static List<XElement> Rows(XDocument doc) => doc.Root.Element("Attachments").Elements().ToList();

        private static Dictionary<string, object> Params(int? focused, params int[] selected)
            => new Dictionary<string, object> { ["FocusedItem"] = focused, ["SelectedItems"] = selected.ToList() };

        [Fact]
        public void ReadListsOwnersAttachmentsWithLoginPhotoFlagAndAllowedModules()
        {
            DbAccess.Execute("INSERT INTO Users (Id, Login) VALUES (1, 'jkowalski')");
            Add("zdjecie.png", new byte[] { 1 }, tags: "IsPhoto");
            Add("sage", url: "www.sage.pl", module: "FK");
            Add("inny.pdf", new byte[] { 2 }, owner: 6);
            Add("hmf.pdf", new byte[] { 3 }, owner: 7, ownerType: "Contractor");
            Add("fk.pdf", new byte[] { 4 }, owner: 7, ownerType: "Contractor", module: "FK");
            ((PermissionsStub)Resolve<IPermissionsManager>()).Modules.Add("HMF");

            var rows = Rows(Read());
            Assert.Equal(new[] { "zdjecie.png", "sage" }, rows.Select(r => r.Element("FileName").Value));
            Assert.Equal(new[] { "jkowalski", "jkowalski" }, rows.Select(r => r.Element("UserInfo").Value));
            Assert.Equal(new[] { "true", "false" }, rows.Select(r => r.Element("IsPhoto").Value));
            Assert.Equal(new[] { "hmf.pdf" }, Rows(Read(Doc("Contractor", 7))).Select(r => r.Element("FileName").Value));
            Assert.Empty(Rows(Read(Doc(id: 0))));
        }

        [Fact]
        public void UpdateAndValueChangedSaveRowsAndPhotoIsExclusive()
        {
            Add("a.png", new byte[] { 1 }, tags: "IsPhoto");
            Add("b.png", new byte[] { 2 });
            var doc = Read();
            var rows = Rows(doc);
            rows[0].Element("Description").Value = "umowa";
            rows[1].Element("IsPrivate").Value = "true";
            rows[1].Element("ShouldSend").Value = "2";
            Engine.Run("/ContactPerson", "LeaveInBuffer", doc);

            var saved = Repository.GetAttachmentsByOwner("ContactPerson", 5).ToList();
            Assert.Equal(("umowa", false, (int?)null), (saved[0].Description, saved[0].IsPrivate, saved[0].ShouldSend));
            Assert.Equal((true, (int?)2), (saved[1].IsPrivate, saved[1].ShouldSend));

            Engine.Run(List, "ValueChanged", doc, Event("/ContactPerson/Attachments/Attachment[2]/IsPhoto", true));
            Assert.Equal(new[] { "false", "true" }, Rows(doc).Select(r => r.Element("IsPhoto").Value));
            Assert.Equal(new[] { "IsPhoto" }, Repository.GetAttachmentsByOwner("ContactPerson", 5).First().Tags);

            Rows(doc)[0].Element("Description").Value = "nie zapisany";
            Rows(doc)[1].Element("Description").Value = "faktura";
            Engine.Run(List, "ValueChanged", doc, Event("/ContactPerson/Attachments/Attachment[2]/Description", "faktura"));
            saved = Repository.GetAttachmentsByOwner("ContactPerson", 5).ToList();
            Assert.Equal(new[] { "umowa", "faktura" }, saved.Select(a => a.Description));
            Assert.Equal(new[] { "IsPhoto" }, saved[1].Tags);
            Assert.Equal("faktura", Rows(doc)[1].Element("Description").Value);
        }

        [Fact]
        public void ValueChangedOfTheOnlyRowSavesIt()
        {
            Add("a.pdf", new byte[] { 1 });
            var doc = Read();
            Rows(doc)[0].Element("IsPrivate").Value = "true";
            Engine.Run(List, "ValueChanged", doc, Event("/ContactPerson/Attachments/Attachment[1]/IsPrivate", true));
            Assert.True(Repository.GetAttachmentsByOwner("ContactPerson", 5).Single().IsPrivate);
        }

        private static Dictionary<string, object> Event(string path, object value)
            => new Dictionary<string, object> { ["EventParams"] = new ExecuteEventOperationParams { FieldPath = path, NewValue = value } };

        [Fact]
        public void OpenAttachmentWritesATempFileAndOpensIt()
        {
            Add("umowa.pdf", new byte[] { 7, 8 });
            Add("sage", url: "www.sage.pl");
            var doc = Read();
            const string FileName = "/ContactPerson/Attachments/Attachment/FileName";

            Assert.False(Engine.Run(FileName, "OpenAttachment", doc, Params(0, 0)).IsError);
            Engine.Run(FileName, "OpenAttachment", doc, Params(0, 0));
            Assert.Equal(2, process.Started.Distinct().Count());
            var path = process.Started[0];
            Assert.Equal(Path.GetTempPath().TrimEnd('/'), Path.GetDirectoryName(path));
            Assert.Matches(@"^umowa_[0-9a-f-]{36}\.pdf$", Path.GetFileName(path));
            Assert.Equal(new byte[] { 7, 8 }, File.ReadAllBytes(path));
            process.Started.ForEach(File.Delete);

            Assert.Equal("Brak aktywnego wiersza", Engine.Run(FileName, "OpenAttachment", doc, Params(null)).Messages.Single().Message);
            Assert.True(Engine.Run(FileName, "OpenAttachment", doc, Params(1, 1)).IsError);
            Assert.True(Engine.Run(FileName, "OpenLink", doc, Params(0, 0)).IsError);
            Assert.True(Engine.Run(FileName, "OpenLink", doc, Params(-1)).IsError);
            Assert.Equal(2, process.Started.Count);
        }

        [Fact]
        public void OpenLinkAddsHttpOnlyWithoutAScheme()
        {
            foreach (var url in new[] { "www.sage.pl", "https://sage.pl", "ftp://ftp.sage.pl/a.txt", @"\\serwer\udzial" })
                Add(url, url: url);
            var doc = Read();
            for (var i = 0; i < 4; i++)
                Engine.Run("/ContactPerson/Attachments/Attachment/FileName", "OpenLink", doc, Params(i, i));
            Assert.Equal(new[] { "http://www.sage.pl", "https://sage.pl", "ftp://ftp.sage.pl/a.txt", @"\\serwer\udzial" }, process.Started);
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

            var result = Engine.Run(List, "SaveAttachmentToFile", doc, Params(null, 1));
            Assert.False(result.Success);
            Assert.Equal("Nie wybrano żadnego załącznika typu plikowego. Operacja przerwana.", Messages.Errors.Single());

            var ticks = 0;
            var timer = new Timer { Interval = 100 };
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

            Assert.Equal("stara", File.ReadAllText(Path.Combine(folder, "umowa.pdf")));
            Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(Path.Combine(folder, "umowa(1).pdf")));
            Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(Path.Combine(folder, "umowa(2).pdf")));
            Assert.Equal(3, Directory.GetFiles(folder).Length);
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
            var doc = Doc();
            for (var i = 0; i < 4; i++)
                Engine.Run(List, "AddNewLink", doc);

            var links = Repository.GetAttachmentsByOwner("ContactPerson", 5).ToList();
            Assert.Equal(new[] { longUrl.Substring(0, 256), "Strona" }, links.Select(l => l.Name));
            Assert.Equal(new[] { longUrl, "www.sage.pl" }, links.Select(l => l.UrlLink));
            Assert.All(links, l => Assert.True(Repository.IsLinkAttachment(l.Id) && !Repository.IsContentAttachment(l.Id)));
            Assert.Equal(2, Rows(doc).Count);
            Assert.Equal("Dodaj nowy link", Engine.Shown[0].Presentation.Title);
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
            Assert.Equal(new[] { "b.pdf" }, Rows(doc).Select(r => r.Element("FileName").Value));
            Assert.Contains("zaznaczone załączniki", Messages.Questions.Last());
        }

        [Fact]
        public void OperationsOtherThanReadNeedASavedOwner()
        {
            var doc = Doc(id: 0);
            Assert.False(Engine.Run("/ContactPerson", "Update", doc).Success);
            Assert.False(Engine.Run(List, "AddNewLink", doc).Success);
            Assert.Empty(Engine.Shown);
            Assert.True(Engine.Run("/ContactPerson", "ReadExt", doc).Success);
            Assert.True(Engine.Run(List, "Nieznana", Doc()).IsError);
        }

        [Fact]
        public void FileFormatCheckerRefusesProgramsAndFilesWithoutExtension()
        {
            var checker = new FileFormatChecker();
            string message = null;
            Assert.True(checker.CheckIfFormatIsOk(".pdf", ref message));
            Assert.False(checker.CheckIfFormatIsOk(".EXE", ref message));
            Assert.Equal("", message);
            Assert.False(checker.CheckIfFormatIsOk("", ref message));
            Assert.NotEmpty(message);
        }

        [Fact]
        public void LinkFormValidatesUrlsAndPastesFromClipboard()
        {
            XDocument Form(string url) => XDocument.Parse($"<AddAttachmentLink><Name/><UrlLink>{url}</UrlLink></AddAttachmentLink>");
            foreach (var url in new[] { "www.sage.pl", "https://sage.pl/a?b=1", "ftp://ftp.sage.pl", @"\\serwer\udzial\plik.pdf" })
                Assert.Empty(Engine.Run("/AddAttachmentLink/UrlLink", "Validation", Form(url)).Messages);
            foreach (var url in new[] { "nie link", "http://localhost", "sage" })
                Assert.Equal("/AddAttachmentLink/UrlLink", Engine.Run("/AddAttachmentLink/UrlLink", "Validation", Form(url)).Messages.Single().DataXPath);
            Assert.Single(Engine.Run("/AddAttachmentLink", "Validation", Form("")).Messages);

            Clipboard.SetText("https://sage.pl/pomoc");
            var doc = Form("");
            Engine.Run("/AddAttachmentLink", "PasteUrlFromClipboard", doc);
            Assert.Equal("https://sage.pl/pomoc", doc.Root.Element("UrlLink").Value);
        }
    }
}
