/*
 * Serves the attachments list of a form as named data operations over an XDocument whose root
 * element name is the owner type and whose Attachments child holds one Attachment element per
 * stored record. GetOperations advertises which operation names apply to a given data path,
 * CanExecuteOperation gates them, and ExecuteOperation dispatches each name to a handler. Handlers
 * that change data go through the attachments repository and then usually call ExecuteRead, which
 * rebuilds the whole Attachments node from the repository so the form shows persisted state. List
 * rows are addressed by zero-based indices into the Attachments children, passed in as FocusedItem
 * or SelectedItems.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.XPath;
using Sage.PL.Common.Business.Interfaces.Attachments;
using Sage.PL.Common.Business.Interfaces.Attachments.DTO;
using Sage.PL.Common.Business.Interfaces.Metadata.DTO;
using Sage.PL.Common.Business.Infrastructure.Attachments.Repositories;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Interfaces.StaticDependenciesWrappers.Windows;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Extensions;
using Sage.PL.Common.Metadata.API.Services;
using Sage.PL.App.Interfaces;
using Sage.PL.Users.Interfaces.Services;
using Microsoft.Win32;

namespace Sage.PL.Common.Business.ApplicationLayer.Attachments.Services
{
    /// <summary>
    /// Implements IDataOperationsService; holds no mutable state of its own beyond the injected
    /// services, so every call works only from its ExecuteOperationArgs and the repository.
    /// </summary>
    public class AttachmentUIDataOperationsService : IDataOperationsService
    {
        /// <summary>
        /// Message templates take the file name as {0} and a size in megabytes or a count as {1},
        /// filled in with string.Format at the call sites.
        /// </summary>
        private const string BigFileWarning = "Plik: \"{0}\" przekracza {1}MB.";
        private const string FileTooBigError = "Plik: \"{0}\" jest za duży i nie zostanie zapisany. Maksymalny rozmiar pliku to {1}MB.";
        private const string FilesSavedMessage = "Poprawnie zapisano {0} z {1} załączników.";
        private const string FileCannotBeSavedMessage = "Załącznik {0} nie jest typu plikowego i zostanie pominięty.";
        private const string NoContentTypeAttachmentMessage = "Nie wybrano żadnego załącznika typu plikowego. Operacja przerwana.";
        /// <summary>
        /// Size limits are compared in bytes after multiplying by BytesInMegabyte: 25 * 1048576 =
        /// 26214400 bytes is the hard limit, 5 * 1048576 = 5242880 bytes triggers only a warning.
        /// </summary>
        private const int MaxAttachmentSizeInMb = 25;
        private const int WarningAttachmentSizeInMb = 5;
        private const int BytesInMegabyte = 1048576;

        /// <summary>
        /// Operation names shared by GetOperations, CanExecuteOperation and ExecuteOperation; the
        /// three switches must use the same strings or an operation is advertised but reported as
        /// not implemented.
        /// </summary>
        private const string SaveAttachmentToFile = "SaveAttachmentToFile";
        private const string OpenAttachment = "OpenAttachment";
        private const string OpenLink = "OpenLink";
        private const string AddNewLink = "AddNewLink";        
        /// <summary>
        /// Scheme prefixes used by ExecuteOpenLink to decide whether a stored URL already has a
        /// scheme; Http is also the prefix prepended when none matches.
        /// </summary>
        private const string Http = "http://";
        private const string Https = "https://";

        private readonly IAttachmentsRepository attachmentRepositiory;
        private readonly IFileWrapper fileWrapper;
        private readonly IPathWrapper pathWrapper;
        private readonly IProcessWrapper processWrapper;
        private readonly ILoginService loginService;
        private readonly IUsersService usersService;
        private readonly IShowMessage showMessage;
        private readonly IApplicationInfo applicationInfo;
        private readonly IModulePermissionService modulePermissionService;
        private readonly IAddNewAttachmentLinkUIService _addNewAttachmentLinkUIService;

        /// <summary>
        /// Only stores the injected services; no argument is checked here, so a missing dependency
        /// surfaces when the handler that uses it runs.
        /// </summary>
        public AttachmentUIDataOperationsService(
            IAttachmentsRepository attachmentRepositiory,
            IFileWrapper fileWrapper,
            IPathWrapper pathWrapper,
            IProcessWrapper processWrapper,
            ILoginService loginService,
            IUsersService usersService,
            IShowMessage showMessage,
            IApplicationInfo applicationInfo,
            IModulePermissionService modulePermissionService,
            IAddNewAttachmentLinkUIService addNewAttachmentLinkUIService)
        {
            this.attachmentRepositiory = attachmentRepositiory;
            this.fileWrapper = fileWrapper;
            this.pathWrapper = pathWrapper;
            this.processWrapper = processWrapper;
            this.loginService = loginService;
            this.usersService = usersService;
            this.showMessage = showMessage;
            this.applicationInfo = applicationInfo;
            this.modulePermissionService = modulePermissionService;
            this._addNewAttachmentLinkUIService = addNewAttachmentLinkUIService;
        }

        /// <summary>
        /// Every list and row operation is allowed only when the owner Id is nonzero, so nothing
        /// can be attached to an owner that has not been saved yet; ReadExt is always allowed, and
        /// any other name yields the not-implemented error result.
        /// </summary>
        public OperationResult CanExecuteOperation(ExecuteOperationArgs operationArgs)
        {
            var isEdited = (bool?)operationArgs.OperationParams?["IsEdited"] ?? false;
            var isNew = (int)operationArgs.OperationParams?["Id"] == 0;
            switch (operationArgs.OperationName)
            {
                case "AddItemToList":
                case "LeaveInBuffer":
                case "RemoveItemsFromList":
                case "Update":
                case "UpdateWithoutValidation":
                case "ValueChanged":
                case SaveAttachmentToFile:
                case OpenLink:
                case OpenAttachment:
                case AddNewLink:
                    return new OperationResult(operationArgs, !isNew);

                case "ReadExt":
                    return new OperationResult(operationArgs, true);

                default:
                    return ExecuteOperationNotImplemented(operationArgs);
            }
        }

        /// <summary>
        /// Returns an error-severity result naming both the operation and the data path, so callers
        /// see which pair had no handler.
        /// </summary>
        public OperationResult ExecuteOperationNotImplemented(ExecuteOperationArgs operationArgs)
        {
            return new OperationResult(operationArgs, $"Operacja '{operationArgs.OperationName}' dla danych '{operationArgs.DataXPath}' nie jest zaimplementowana", MessageSeverity.Error);
        }

        /// <summary>
        /// Dispatches by operation name; Update, UpdateWithoutValidation and LeaveInBuffer share
        /// one handler that persists every attachment row and rereads.
        /// </summary>
        public OperationResult ExecuteOperation(ExecuteOperationArgs operationArgs)
        {
            switch (operationArgs.OperationName)
            {
                case "Update":
                case "UpdateWithoutValidation":
                case "LeaveInBuffer":
                    return ExecuteUpdate(operationArgs);
                case "ReadExt":
                    return ExecuteRead(operationArgs);
                case "ValueChanged":
                    return ExecuteValueChanged(operationArgs);
                case "AddItemToList":
                    return ExecuteAddItemToList(operationArgs);
                case "RemoveItemsFromList":
                    return ExecuteRemoveItemsFromList(operationArgs);
                case OpenAttachment:
                    return ExecuteOpenAttachment(operationArgs);
                case OpenLink:
                    return ExecuteOpenLink(operationArgs);
                case SaveAttachmentToFile:
                    return ExecuteSaveAttachment(operationArgs);
                case AddNewLink:
                    return ExecuteAddNewLink(operationArgs);
                default:
                    return ExecuteOperationNotImplemented(operationArgs);
            }
        }

        /// <summary>
        /// Reacts to a single field edit in the grid; only the photo flag and three persisted
        /// fields get special handling, any other field returns a plain success.
        /// </summary>
        public OperationResult ExecuteValueChanged(ExecuteOperationArgs operationArgs)
        {
            var xdoc = operationArgs.Data as XDocument;
            var attachmentNode = xdoc?.Root.Element("Attachments");

            var paramsEvent = operationArgs.GetParam<ExecuteEventOperationParams>("EventParams");

            // Checking IsPhoto on one row clears it on every other Attachment and sets it on the
            // edited one, so at most one attachment is marked as photo; only the in-memory XML is
            // changed here and the Attachments node is returned under its own XPath.
            if (paramsEvent.FieldPath.EndsWith("IsPhoto"))
            {
                object newValue = paramsEvent.NewValue;
                if (newValue is bool)
                {
                    var isChecked = (bool)newValue;
                    if (isChecked)
                    {
                        foreach (var attachmentXElement in attachmentNode?.Elements("Attachment"))
                        {
                            attachmentXElement.Element("IsPhoto").Value = "false";
                        }

                        xdoc.Root.GetElement(paramsEvent.FieldPath).Value = "true";
                        var data = new Dictionary<string, object> {{attachmentNode.GetXPath(), attachmentNode}};
                        return new OperationResult(operationArgs, data);
                    }
                }
            }

            // Unchecking IsPhoto falls through to here and, since IsPhoto is not among these
            // names, ends in a success without changes.
            var fieldName = paramsEvent.FieldPath.Name();
            if (fieldName.Equals("Description") || fieldName.Equals("IsPrivate") || fieldName.Equals("ShouldSend"))
            {
                // The parent path of the edited field identifies its Attachment row, so only that
                // row is written back instead of the whole list.
                var element = paramsEvent.FieldPath.Parent();
                return ExecuteUpdate(operationArgs, element);
            }
            return new OperationResult(operationArgs, true);
        }

        /// <summary>
        /// Writes rows from the XML back to the repository; with no elementPath every Attachment is
        /// written, otherwise only the one whose GetXPath equals elementPath. The method always
        /// finishes with ExecuteRead, so the returned data reflects the repository after the
        /// update.
        /// </summary>
        public OperationResult ExecuteUpdate(ExecuteOperationArgs operationArgs, string elementPath = null)
        {
            var xdoc = operationArgs.Data as XDocument;
            var attachmentNode = xdoc?.Root.Element("Attachments");
            if (attachmentNode != null)
            {
                // When the list has exactly one Attachment, the path is cut at its last "[1]", so
                // the indexed form of that single row's path can be matched by the comparison
                // below.
                var checkAttachmentCount = attachmentNode.Elements("Attachment")?.Count() == 1;
                if (!string.IsNullOrWhiteSpace(elementPath) && checkAttachmentCount)
                    elementPath = elementPath.Substring(0, elementPath.LastIndexOf("[1]"));

                foreach (var a in !string.IsNullOrWhiteSpace(elementPath) ? attachmentNode.Elements("Attachment").Where(x=>x.GetXPath()== elementPath) : attachmentNode.Elements("Attachment"))
                {
                    // Tags are rebuilt for each row from IsPhoto alone: "IsPhoto" is present only
                    // when the element text is "true", case-insensitive.
                    var tags = new List<string>();

                    if (a.Element("IsPhoto")?.Value.ToLower() != "true")
                    {
                        tags.RemoveAll(x => x == "IsPhoto");
                    }
                    else if (!tags.Contains("IsPhoto"))
                        tags.Add("IsPhoto");

                    // Id defaults to 0 when the element is absent; IsPrivate is required and
                    // parsed with Convert.ToBoolean, ShouldSend goes through the three-state
                    // mapping below.
                    attachmentRepositiory.UpdateAttachment(new AttachmentUpdate()
                    {
                        Id = Convert.ToInt32(a.Element("Id")?.Value ?? "0"),
                        Description = a.Element("Description")?.Value,
                        ShouldSend = ConvertToNullableBool(a, "ShouldSend"),
                        IsPrivate = Convert.ToBoolean(a.Element("IsPrivate").Value),
                        Tags = tags
                    });
                }
            }
            return ExecuteRead(operationArgs);
        }

        /// <summary>
        /// Maps the stored three-state code to a nullable flag: "2" gives true, "1" gives false,
        /// and empty, missing, "0" or any other text give null.
        /// </summary>
        private static bool? ConvertToNullableBool(XElement element, string elementName)
        {
            var value = element.Element(elementName)?.Value;
            if (string.IsNullOrEmpty(value) || value == "0")
                return null;
            else if (value == "2")
                return true;
            else if (value == "1")
                return false;

            return null;
        }

        /// <summary>
        /// Opens the URL of the focused link attachment with the process wrapper; without a valid
        /// focused row the list is reread and an error returned.
        /// </summary>
        private OperationResult ExecuteOpenLink(ExecuteOperationArgs operationArgs)
        {
            var focusedIndex = operationArgs.OperationParams["FocusedItem"] as int?;
            if (focusedIndex == null || focusedIndex.Value < 0)
            {
                ExecuteRead(operationArgs);
                return new OperationResult(operationArgs, "Brak aktywnego wiersza", MessageSeverity.Error);
            }

            var xdoc = operationArgs.Data as XDocument;
            var attachmentNode = xdoc.Root.Element("Attachments");
            // The focused index counts all children of Attachments, and an index past the end
            // yields no row, in which case nothing is opened and success is still returned.
            if (attachmentNode != null && operationArgs.OperationParams.ContainsKey("SelectedItems"))
            {
                var attachmentItem = attachmentNode.Elements().ElementAtOrDefault(focusedIndex.Value);
                if (attachmentItem != null)
                {
                    var id = Convert.ToInt32(attachmentItem.Element("Id").Value);
                    // Rows that are not link attachments are rejected before the URL is fetched.
                    if (!attachmentRepositiory.IsLinkAttachment(id))
                        return new OperationResult(operationArgs, "Załącznik nie posiada adresu url.", MessageSeverity.Error);

                    string url = attachmentRepositiory.GetAttachmentUrlLink(id);
                    if (!url.StartsWith(Http) && !url.StartsWith(Https) && !url.StartsWith("ftp://") && !url.StartsWith(@"\\"))
                        url = Http + url;

                    processWrapper.Start(url);
                }

            }

            return new OperationResult(operationArgs, true);
        }

        /// <summary>
        /// Opens a file attachment by writing its content to a new temp file and launching that
        /// file with the process wrapper; guarded by the focused row exactly like ExecuteOpenLink.
        /// </summary>
        private OperationResult ExecuteOpenAttachment(ExecuteOperationArgs operationArgs)
        {
            var focusedIndex = operationArgs.OperationParams["FocusedItem"] as int?;
            if (focusedIndex == null || focusedIndex.Value < 0)
            {
                ExecuteRead(operationArgs);
                return new OperationResult(operationArgs, "Brak aktywnego wiersza", MessageSeverity.Error);
            }

            var xdoc = operationArgs.Data as XDocument;
            var attachmentNode = xdoc.Root.Element("Attachments");
            if (attachmentNode != null && operationArgs.OperationParams.ContainsKey("SelectedItems"))
            {
                var attachmentItem = attachmentNode.Elements().ElementAtOrDefault(focusedIndex.Value);
                if (attachmentItem != null)
                {
                    var id = Convert.ToInt32(attachmentItem.Element("Id").Value);

                    // Link attachments have no content, so they are rejected here before
                    // GetAttachmentContent is called.
                    if (!attachmentRepositiory.IsContentAttachment(id))
                        return new OperationResult(operationArgs, "Załącznik nie jest typu plikowego.", MessageSeverity.Error);

                    byte[] fileContent = attachmentRepositiory.GetAttachmentContent(id);

                    var fileName = attachmentItem.Element("FileName").Value;
                    var fileNameWithoutExtension = pathWrapper.GetFileNameWithoutExtension(fileName);
                    // The base name is capped at 100 characters before the GUID and extension are
                    // appended, which keeps the temp path length bounded.
                    if (fileNameWithoutExtension.Length > 100)
                        fileNameWithoutExtension = fileNameWithoutExtension.Substring(0, 100);

                    // The GUID makes each open produce a distinct file, e.g. "invoice.pdf" becomes
                    // "invoice_" plus a new GUID plus ".pdf", so reopening never collides with a
                    // file still held open by another program.
                    var tempFileName = $"{fileNameWithoutExtension}_{Guid.NewGuid()}{pathWrapper.GetExtension(fileName)}";
                    var tempFilePath = pathWrapper.Combine(pathWrapper.GetTempPath(), tempFileName);

                    fileWrapper.WriteAllBytes(tempFilePath, fileContent);
                    processWrapper.Start(tempFilePath);
                }

            }

            return new OperationResult(operationArgs, true);
        }

        /// <summary>
        /// Rebuilds the Attachments node from the repository for the owner type (root element name)
        /// and owner Id; an Id of zero or less returns a result with null data.
        /// </summary>
        public OperationResult ExecuteRead(ExecuteOperationArgs operationArgs)
        {
            var id = (int)operationArgs.OperationParams["Id"];
            if(id <= 0)
                return new OperationResult(operationArgs, (Dictionary<string, object>)null);            
            var ownerType = (operationArgs.Data as XDocument).Root.Name.LocalName;
            var attachments = attachmentRepositiory.GetAttachmentsByOwner(ownerType, id);
            var attachmentNode = new XElement("Attachments");
            // Caches the permission check per ModuleCode, so each module is verified once per read
            // even when many attachments share it.
            Dictionary<string, bool> visibleAttachmentsDictionary = new Dictionary<string, bool>();
            foreach (var a in attachments)
            {
                // Only Contractor-owned attachments are filtered by module access; rows from
                // modules the user cannot access are left out of the list entirely.
                if (a.OwnerType == "Contractor")
                {
                    if (!visibleAttachmentsDictionary.ContainsKey(a.ModuleCode))
                    {
                        visibleAttachmentsDictionary.Add(a.ModuleCode, modulePermissionService.VerifyAccessSkipLicencing(a.ModuleCode));
                    }
                    if (!visibleAttachmentsDictionary[a.ModuleCode])
                    {
                        continue;
                    }
                }
                // Child element names here are the ones the other handlers read back, such as Id,
                // FileName, IsPhoto, IsPrivate and ShouldSend, so renaming one breaks updates and
                // row lookups. SentDateTime and SentTime both carry the same value.
                attachmentNode.Add(new XElement("Attachment",
                    new XElement("Id", a.Id),
                    new XElement("FileName", a.Name),
                    new XElement("UserInfo", usersService.GetUserLogin(a.CreatedByUserId)),
                    new XElement("Description", a.Description),
                    new XElement("AddTime", a.CreatedDateTime),
                    new XElement("IsPhoto", a.Tags.Contains("IsPhoto") ? "true" : "false"),
                    new XElement("ModuleCode", a.ModuleCode),
                    new XElement("ShouldSend", a.ShouldSend),
                    new XElement("IsPrivate", a.IsPrivate),
                    new XElement("SentByUser", usersService.GetUserLogin(a.SentByUserId.GetValueOrDefault())),
                    new XElement("SentDateTime", a.SentDateTime),
                    new XElement("SentTime", a.SentDateTime),
                    new XElement("EmailRecipients", a.EmailRecipients),
                    new XElement("ContentType", a.ContentType))
                    );
            }
            // The single entry is keyed by the root-joined owner and Attachments path, so the
            // caller replaces the whole list node.
            return new OperationResult(
                operationArgs, new Dictionary<string, object>
                    {
                        {XPathExtensions.JoinWithRoot(ownerType, "Attachments"), attachmentNode}
                    }
                );
        }

        /// <summary>
        /// Returns true as soon as any selected index maps to a content attachment; indices past
        /// the end are skipped, and a null or empty selection gives false.
        /// </summary>
        private bool IsSelectedAttachmentsHasAnyContentType(XElement attachmentsNode, List<int> selected)
        {
            if (attachmentsNode == null || selected == null || !selected.Any())
                return false;

            foreach (int index in selected)
            {
                var attachmentItem = attachmentsNode.Elements().ElementAtOrDefault(index);
                if (attachmentItem != null)
                {
                    var id = Convert.ToInt32(attachmentItem.Element("Id").Value);

                    if (attachmentRepositiory.IsContentAttachment(id))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Saves the selected file attachments into a folder the user picks, one file per content
        /// attachment, then reports how many of the selected rows were saved.
        /// </summary>
        private OperationResult ExecuteSaveAttachment(ExecuteOperationArgs operationArgs)
        {
            var selected = operationArgs.GetParam<List<int>>("SelectedItems");
            if (selected == null || selected.Count < 1)
                return new OperationResult(operationArgs, false);

            // order items in selected list to write files in selected order
            selected = selected.OrderBy(x => x).ToList();

            var xdoc = operationArgs.Data as XDocument;
            var attachmentNode = xdoc.Root.Element("Attachments");
            if (attachmentNode != null)
            {
                // Checked before the folder dialog is shown, so a selection made only of links
                // stops with an error instead of asking for a folder.
                if (!IsSelectedAttachmentsHasAnyContentType(attachmentNode, selected))
                {
                    showMessage.ShowError(NoContentTypeAttachmentMessage);
                    return new OperationResult(operationArgs, false);
                }

                using var folderChooser = new FolderBrowserDialog
                {
                    SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    Description = "Wybierz folder zapisu plików"
                };

                // Cancelling the folder dialog returns false and writes nothing.
                if (folderChooser.ShowDialog() != DialogResult.OK)
                    return new OperationResult(operationArgs, false);

                // The total counts every selected row, including links and out-of-range indices,
                // so the final message can report fewer saved than selected.
                int selectedAttachmentsCount = selected.Count;
                int filesSavedCount = 0;
                var baseDirPath = folderChooser.SelectedPath;
                foreach (var index in selected)
                {
                    var attachmentItem = attachmentNode.Elements().ElementAtOrDefault(index);
                    if (attachmentItem != null)
                    {
                        // Rows without a file name are skipped silently and do not count as saved.
                        var fileName = attachmentItem.Element("FileName")?.Value ?? "";
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            var id = Convert.ToInt32(attachmentItem.Element("Id").Value);

                            // Link attachments produce a warning per row and are skipped.
                            if (!attachmentRepositiory.IsContentAttachment(id))
                            {
                                showMessage.ShowWarning(string.Format(FileCannotBeSavedMessage, fileName));
                                continue;
                            }

                            var ext = Path.GetExtension(fileName);
                            fileName = Path.GetFileNameWithoutExtension(fileName);
                            // find uniq name
                            int tempFileNameCounter = 0;
                            // Finds the first free name by adding a counter in parentheses: if
                            // "report.pdf" and "report(1).pdf" already exist, the loop stops at 2
                            // and the file is written as "report(2).pdf".
                            while (File.Exists(Path.Combine(baseDirPath, fileName + (tempFileNameCounter > 0 ? $"({tempFileNameCounter})" : "") + ext)))
                            {
                                tempFileNameCounter++;
                            }

                            fileName = Path.Combine(baseDirPath, fileName + (tempFileNameCounter > 0 ? $"({tempFileNameCounter})" : "") + ext);
                            byte[] fileContent = attachmentRepositiory.GetAttachmentContent(id);
                            fileWrapper.WriteAllBytes(fileName, fileContent);
                            filesSavedCount++;
                        }
                    }
                }

                // Shown once after the loop, with the saved count as {0} and the selected count as
                // {1}.
                showMessage.ShowMessage(string.Format(FilesSavedMessage, filesSavedCount, selectedAttachmentsCount));
            }

            return new OperationResult(operationArgs, true);
        }

        /// <summary>
        /// Lets the user pick files and stores each accepted one as a new attachment of the current
        /// owner, then rereads the list so new rows appear.
        /// </summary>
        public OperationResult ExecuteAddItemToList(ExecuteOperationArgs operationArgs)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Multiselect = true,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                Filter = "Wszystkie pliki (*.*)|*.*|Pliki graficzne (*.jpg;*.apng;*.avif;*.gif;*.png;*.webp;*.svg;*.jpeg;*.jpeg;*.jfif;*.pjpeg;*.pjp)|*.jpg;*.apng;*.avif;*.gif;*.png;*.webp;*.svg;*.jpeg;*.jpeg;*.jfif;*.pjpeg;*.pjp|Dokumenty (*.doc;*.pdf;*.odt;*.docx;*.docm;*.dotx;*.dotm;*.dot;*.htm;*.html;*.rtf;*.mht;*.mhtml;*.xml)|*.doc;*.pdf;*.odt;*.docx;*.docm;*.dotx;*.dotm;*.dot;*.htm;*.html;*.rtf;*.mht;*.mhtml;*.xml",
                FilterIndex = 0                    
            };

            // ShowDialog returns a nullable bool; null or false means cancelled and returns false
            // without changes.
            if (!(openFileDialog.ShowDialog() ?? false))
                return new OperationResult(operationArgs, false);

            var id = (int)operationArgs.OperationParams["Id"];
            // IsPrivate is optional; when absent the metadata keeps its default privacy.
            var isPrivate = operationArgs.GetParam<bool?>("IsPrivate");
            var isExcludedFromSending = operationArgs.GetParam<bool>("IsExcludedFromSending");
            var ownerType = (operationArgs.Data as XDocument).Root.Name.LocalName;
            if (string.IsNullOrEmpty(ownerType))
                return new OperationResult(operationArgs, $"Błędne dane dla '{operationArgs.DataXPath}'", MessageSeverity.Error);

            var notMatchingFilesName = new List<string>();
            bool wasWrongFileExtensions = false;
            // A rejected extension with a message shows that message at once, while a rejected
            // extension with an empty message is collected so all such names are reported together
            // in one error after the loop.
            var formatChecker = new FileFormatChecker();
            string formatCheckingMessage = null;

            foreach (var fileName in openFileDialog.FileNames)
            {
                if (!formatChecker.CheckIfFormatIsOk(Path.GetExtension(fileName), ref formatCheckingMessage))
                {
                    if (formatCheckingMessage != string.Empty)
                    {
                        showMessage.ShowError(formatCheckingMessage);
                    }
                    else
                    {
                        wasWrongFileExtensions = true;
                        notMatchingFilesName.Add(Path.GetFileName(fileName));
                    }
                    continue;
                }

                var fileInfo = new FileInfo(fileName);

                // Files over the hard limit are refused with an error; files between 5 MB and 25
                // MB are stored after a warning, e.g. a 10 MB file warns but is saved.
                if (fileInfo.Length > MaxAttachmentSizeInMb * BytesInMegabyte)
                {
                    showMessage.ShowError(string.Format(FileTooBigError, Path.GetFileName(fileName), MaxAttachmentSizeInMb));
                    continue;
                }

                if (fileInfo.Length > WarningAttachmentSizeInMb * BytesInMegabyte)
                {
                    showMessage.ShowWarning(string.Format(BigFileWarning, Path.GetFileName(fileName), WarningAttachmentSizeInMb));
                }                

                using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    var metadata = new AttachmentMetadata
                    {
                        Name = Path.GetFileName(fileName),
                        Description = "",
                        OwnerType = ownerType,
                        OwnerId = id,
                        CreatedByUserId = loginService.CurrentUser.Id,
                        CreatedDateTime = DateTime.Now,
                        ModuleCode = applicationInfo.ModuleCode,
                        ShouldSend = isExcludedFromSending ? 0 : (int?)null
                    };
                    // Exclusion from sending overrides privacy: with IsPrivate true and
                    // IsExcludedFromSending true the attachment is stored with IsPrivate false.
                    if (isPrivate != null)
                        metadata.IsPrivate = !isExcludedFromSending && isPrivate.Value;
                    // The whole file is read into one buffer sized from the stream length and
                    // passed to the repository as the content.
                    var fileContent = new byte[fileStream.Length];
                    fileStream.Read(fileContent, 0, (int)fileStream.Length);
                    attachmentRepositiory.CreateAttachment(metadata, fileContent);
                }
            }
            if(wasWrongFileExtensions)
                showMessage.ShowError(formatChecker.PrepareAndGetFormatedErrorMessage(notMatchingFilesName));

            return ExecuteRead(operationArgs);
        }

        /// <summary>
        /// Asks for a link through a popup and stores it as a content-less attachment; any answer
        /// other than Yes returns success without touching the repository or rereading.
        /// </summary>
        private OperationResult ExecuteAddNewLink(ExecuteOperationArgs operationArgs)
        {
            var id = (int)operationArgs.OperationParams["Id"];            
            var ownerType = (operationArgs.Data as XDocument).Root.Name.LocalName;
            if (string.IsNullOrEmpty(ownerType))
                return new OperationResult(operationArgs, $"Błędne dane dla '{operationArgs.DataXPath}'", MessageSeverity.Error);

            var addAttachmentLink = _addNewAttachmentLinkUIService.ShowAddNewAttachmentLinkPopup();
            var result = addAttachmentLink.Item1;
            var element = addAttachmentLink.Item2;

            if (result.OperationResult == Common.Interfaces.MessageResult.Yes)
            {
                // Without a name the link's name is its URL, cut to the first 256 characters; the
                // full URL is kept in UrlLink, and content is null.
                var metadata = new AttachmentMetadata
                {
                    Name = string.IsNullOrEmpty(element.Name.Value) ? (element.UrlLink.Value.Length > 256 ? element.UrlLink.Value.Substring(0, 256) : element.UrlLink.Value) : element.Name.Value,
                    Description = "",
                    OwnerType = ownerType,
                    OwnerId = id,
                    CreatedByUserId = loginService.CurrentUser.Id,
                    CreatedDateTime = DateTime.Now,
                    UrlLink = element.UrlLink.Value,
                    ModuleCode = applicationInfo.ModuleCode,
                    ShouldSend = 0
                };

                attachmentRepositiory.CreateAttachment(metadata, null);
                return ExecuteRead(operationArgs);
            }
            return new OperationResult(operationArgs, true);
        }

        /// <summary>
        /// Deletes the selected rows after a confirmation question, looking them up in the node at
        /// DataXPath; every path, including a refusal or an empty selection, ends with a reread of
        /// the list.
        /// </summary>
        public OperationResult ExecuteRemoveItemsFromList(ExecuteOperationArgs operationArgs)
        {
            var attachmentNode = (operationArgs.Data as XDocument).XPathSelectElement(operationArgs.DataXPath);
            if (attachmentNode != null && operationArgs.OperationParams.ContainsKey("SelectedItems"))
            {
                var selected = operationArgs.OperationParams["SelectedItems"] as List<int>;

                if (selected == null || selected.Count < 1)
                    return ExecuteRead(operationArgs);

                // order items in revert order to remove elements from attachmentsData
                selected = selected.OrderByDescending(x => x).ToList();
                // The question wording uses the plural form when more than one row is selected;
                // any answer but Yes leaves the data unchanged.
                if (showMessage.ShowQuestion($"Operacja nieodwracalna!\nCzy na pewno chcesz usunąć {(selected.Count > 1 ? "zaznaczone załączniki" : "zaznaczony załącznik")}?") != MessageResult.Yes)
                    return ExecuteRead(operationArgs);

                foreach (var index in selected)
                {
                    // Each row is resolved to its Id and deleted in the repository; the XML node
                    // is not edited here because ExecuteRead replaces it.
                    var attachmentItem = attachmentNode.Elements().ElementAtOrDefault(index);
                    attachmentRepositiory.DeleteAttachment(Convert.ToInt32(attachmentItem.Element("Id").Value));
                }
            }
            return ExecuteRead(operationArgs);
        }

        /// <summary>
        /// Looks up one operation by name among those that GetOperations reports for the path.
        /// </summary>
        public DataOperation GetOperation(string dataXPath, string operationName)
        {
            return GetOperations(dataXPath).GetOperationByName(operationName);
        }

        /// <summary>
        /// The kind of path decides the operation set: a path ending in Attachments gets list
        /// operations, a path whose only separator is the leading one (the root) gets read and
        /// update operations, and a FileName path gets the two open operations marked WithUI. Any
        /// other path gets an empty list.
        /// </summary>
        public IList<DataOperation> GetOperations(string dataXPath)
        {
            var result = new List<DataOperation>();
            if (dataXPath.EndsWith("Attachments"))
            {
                result.AddRange(new List<DataOperation>
                {
                    new DataOperation(dataXPath, "AddItemToList", "BuildIn"),
                    new DataOperation(dataXPath, "RemoveItemsFromList", "BuildIn"),
                    new DataOperation(dataXPath, "ValueChanged", "BuildIn"),
                    new DataOperation(dataXPath, SaveAttachmentToFile, "BuildIn"),
                    new DataOperation(dataXPath, AddNewLink, "BuildIn")
                });
            }
            else if (dataXPath.LastIndexOf(XPathExtensions.Separator) == 0)
            {
                var security = new[] {"BuildIn", "CRUD"};
                result.AddRange(new List<DataOperation>
                {
                    new DataOperation(dataXPath, "ReadExt", security),
                    new DataOperation(dataXPath, "Update", security),
                    new DataOperation(dataXPath, "UpdateWithoutValidation", security),
                    new DataOperation(dataXPath, "LeaveInBuffer", security),
                });
            }
            else if (dataXPath.EndsWith(XPathExtensions.JoinWithRoot("Attachments", "Attachment", "FileName")))
            {
                result.AddRange(new List<DataOperation>
                {
                    new DataOperation(dataXPath, OpenAttachment, new[] {"BuildIn", "WithUI"}),
                    new DataOperation(dataXPath, OpenLink, new[] {"BuildIn", "WithUI"})
                });
            }
            return result;
        }

        /// <summary>
        /// Builds the three paths, for the given root name, that GetOperations recognises: the
        /// root, its Attachments list and the FileName field of an attachment row.
        /// </summary>
        public static IList<string> DataXPaths(string dataName)
        {
            return new[]
            {
                XPathExtensions.JoinWithRoot(dataName),
                XPathExtensions.JoinWithRoot(dataName, "Attachments"),
                XPathExtensions.JoinWithRoot(dataName, "Attachments", "Attachment", "FileName")
            };
        }
    }
}
