/*
 * Builds an HTML preview for one record: it loads the record's data through a preview definition,
 * optionally inserts image attachments into that XML, runs an XSLT stylesheet over it, inlines the
 * images and stylesheets the output references, and applies the definition's text replacements.
 * CreateHtml(definition, id, ...) drives the pipeline in a fixed order: ProcessAttachments, then
 * Transform, then ProcessRelatedFiles, then Postprocessing, checking the cancellation source
 * between steps. The attachment helpers hand one XDocument from step to step through lazy provider
 * delegates, so the data text is parsed only when an attachment actually needs it. Two other
 * public methods build an error page and an empty page without touching the repositories.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Sage.PL.Common.Business.Infrastructure.HtmlPreview;
using Sage.PL.Common.Business.Interfaces.Attachments;
using Sage.PL.Common.Business.Interfaces.Attachments.DTO;
using Sage.PL.Common.Business.Interfaces.HtmlPreview;
using Sage.PL.Common.Business.Interfaces.HtmlPreview.Repositories;
using Sage.PL.Common.Business.Interfaces.HtmlPreview.Services;
using Sage.PL.Common.Metadata.API.Extensions;

namespace Sage.PL.Common.Business.ApplicationLayer.HtmlPreview.Services
{
    public class HtmlCreationService: IHtmlCreationService
    {
        /// <summary>
        /// The definition repository supplies the definition, the XSLT path and the files
        /// referenced from the generated HTML; the data repository supplies the record XML; the
        /// attachments repository supplies stored attachments; the executor evaluates modifier
        /// conditions.
        /// </summary>
        readonly IHtmlPreviewDefinitionRepository htmlPreviewDefinitionRepository;
        readonly IHtmlPreviewDataRepository htmlPreviewDataRepository;
        readonly IAttachmentsRepository attachmentsRepository;
        readonly HtmlPreviewODataExecutor htmlPreviewODataExecutor;

        /// <summary>
        /// Used both to build data URIs and, in ProcessRelatedFiles, to recognise img sources that
        /// are already inlined, so the two uses must share this exact prefix.
        /// </summary>
        const string imageHeader = "data: image/";

        public HtmlCreationService(IHtmlPreviewDefinitionRepository htmlPreviewDefinitionRepository, IHtmlPreviewDataRepository htmlPreviewDataRepository, IAttachmentsRepository attachmentsRepository, HtmlPreviewODataExecutor htmlPreviewODataExecutor)
        {
            this.htmlPreviewDefinitionRepository = htmlPreviewDefinitionRepository;
            this.htmlPreviewDataRepository = htmlPreviewDataRepository;
            this.attachmentsRepository = attachmentsRepository;
            this.htmlPreviewODataExecutor = htmlPreviewODataExecutor;
        }

        /// <summary>
        /// The stylesheet's output is written straight into an XDocument, so it must be well-formed
        /// XML. XDocument.Parse throws if the data is not XML.
        /// </summary>
        XDocument Transform (TransformDefinition def, string data, Dictionary<string, object> additionalParameters = null)
        {
            string path = htmlPreviewDefinitionRepository.GetFilePath(def.XsltFileName);
            var xDocument = new XDocument();
            using (var writer = xDocument.CreateWriter())
            using (var reader = XDocument.Parse(data).CreateReader())
            using (var xslt = XmlReader.Create(path))
            {
                var arguments = new System.Xml.Xsl.XsltArgumentList();
                // Caller parameters are added first. Entries with a null value are skipped here,
                // and a definition parameter with the same name is still dropped below, so that
                // parameter is not passed at all.
                if (additionalParameters != null)
                {
                    foreach (var additionalParameter in additionalParameters.Where(x => x.Value != null))
                    {
                        arguments.AddParam(additionalParameter.Key, string.Empty, additionalParameter.Value ?? string.Empty);
                    }
                }
                // Definition parameters are added in Order sequence unless the caller supplied the
                // same name. When additionalParameters is null, the null-conditional yields null,
                // "?? false" applies, and every definition parameter is added.
                foreach (var par in def.Parameters.Where(x => !(additionalParameters?.ContainsKey(x.Name) ?? false)).OrderBy(x => x.Order))
                {
                    arguments.AddParam(par.Name, string.Empty, par.Value ?? string.Empty);
                }

                System.Xml.Xsl.XslCompiledTransform xslCompiledTransform = new System.Xml.Xsl.XslCompiledTransform();
                // XsltSettings(true, true) enables the document() function and script blocks in
                // the stylesheet. The XmlUrlResolver resolves imports, includes and document()
                // references relative to the stylesheet path.
                xslCompiledTransform.Load(xslt, new System.Xml.Xsl.XsltSettings(true, true), new XmlUrlResolver());
                xslCompiledTransform.Transform(reader, arguments, writer);
            }

            // The writer is disposed when the using block ends, which completes the output in
            // xDocument before it is returned.
            return xDocument;
        }

        /// <summary>
        /// With type "png" and content "AAA" the result is imageHeader + "png; base64,AAA".
        /// </summary>
        string GetImageValue (string type, string base64Content)
        {
            return imageHeader + type + "; base64," + base64Content;
        }
        string GetImageValue (string type, byte[] content)
        {
            return GetImageValue(type, Convert.ToBase64String(content));
        }
        /// <summary>
        /// Reads the whole file from disk, so fileName must be a full path. An unrecognised
        /// extension gives an empty type after the header.
        /// </summary>
        string GetImageValue(string fileName)
        {
            return GetImageValue(GetImageType(fileName), File.ReadAllBytes(fileName));
        }

        /// <summary>
        /// Makes the HTML self-contained and records every referenced src or href in RelatedFiles,
        /// which Postprocessing later edits and therefore needs to be non-null.
        /// </summary>
        HtmlCreationResult ProcessRelatedFiles (XDocument xHtml, HtmlCreationResult result)
        {
            Dictionary<string, string> stylesDictionary = new Dictionary<string, string>();
            result.RelatedFiles = new List<string>();

            // ToList takes a snapshot before the loop, because the loops change the tree.
            foreach (var img in xHtml.Root.Descendants("img").ToList())
            {
                var val = img.Attribute("src")?.Value;
                // Sources that already start with the data-URI header were inlined earlier, for
                // example from attachments, and are left alone. Every other source is recorded and
                // replaced by the file's bytes.
                if (!string.IsNullOrEmpty(val) && !val.StartsWith(imageHeader))
                {
                    result.RelatedFiles.Add(val);
                    img.Attribute("src").Value = GetImageValue(htmlPreviewDefinitionRepository.GetFilePath(val));
                }
            }

            var links = xHtml.Root.Descendants("link").ToList();
            for (int i = 0; i < links.Count(); i++)
            {
                var link = links[i];
                var val = link.Attribute("href")?.Value;
                if (!string.IsNullOrEmpty(val))
                {
                    result.RelatedFiles.Add(val);

                    // A stylesheet link becomes a style element holding a GUID placeholder. The
                    // CSS is swapped in only after serialisation, so XML escaping does not alter
                    // characters such as '>' in selectors. Only the file-name part of href is used
                    // to load it, and it is decoded with Encoding.Default.
                    if (link.Attribute("rel")?.Value.Equals("stylesheet") ?? false)
                    {
                        XElement styleElement = new XElement("style", new XAttribute("type", "text/css"));
                        styleElement.Value = Guid.NewGuid().ToString();
                        stylesDictionary[styleElement.Value] = Encoding.Default.GetString(htmlPreviewDefinitionRepository.GetFile(Path.GetFileName(val)));

                        link.AddBeforeSelf(styleElement);
                        link.Remove();
                    }
                    else
                    {
                        // Links that are not stylesheets keep their element, but their href is
                        // rewritten to the repository's file path.
                        link.Attribute("href").Value = htmlPreviewDefinitionRepository.GetFilePath(val);
                    }
                }
            }

            result.Html = xHtml.ToString();
            // Each GUID appears once in the serialised text, so each replacement puts one
            // stylesheet's CSS in place of its element's content.
            foreach (var style in stylesDictionary)
            {
                result.Html = result.Html.Replace(style.Key, style.Value);
            }

            return result;
        }
        /// <summary>
        /// A modifier applies when it has no condition or when the executor returns true for its
        /// condition against the data after attachments were added. Its actions run in order, so
        /// each replacement sees the output of the previous one. The same replacement is applied to
        /// the recorded related-file paths.
        /// </summary>
        HtmlCreationResult Postprocessing (HtmlPreviewDefinition def, string data, HtmlCreationResult result)
        {
            foreach (var item in def.Modifiers)
            {
                if (string.IsNullOrEmpty(item.Condition) || htmlPreviewODataExecutor.Evaluate(item.Condition, def, null, data))
                {
                    foreach (var action in item.Actions)
                    {
                        // string.Replace throws when OldValue is null or empty.
                        result.Html = result.Html.Replace(action.OldValue, action.NewValue);
                        for (int i = 0; i < result.RelatedFiles.Count; i++)
                        {
                            result.RelatedFiles[i] = result.RelatedFiles[i].Replace(action.OldValue, action.NewValue);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The last path segment names the new element and the second-to-last names its parent, so
        /// at least three segments are needed. With segments A, B, C the attachment becomes a C
        /// element under the first B found. If no B exists, one is created under the first element
        /// matched by the grandparent path. If that is missing too, the document is returned
        /// unchanged.
        /// </summary>
        XDocument AddAttachment (AttachmentMetadata attachment, string htmlContent, string xPath, XDocument xData)
        {
            var path = xPath.Split(new[] { XPathExtensions.Separator }, StringSplitOptions.RemoveEmptyEntries);
            if (path.Count() >= 3)
            {
                var attachmentElemenetName = path[path.Count() - 1];
                var attachmentParentElemenetName = path[path.Count() - 2];
                var attachmentParentXPath = xPath.Parent();
                XElement xAttachmentParentElement = xData.XPathSelectElements(attachmentParentXPath).FirstOrDefault();
                if (xAttachmentParentElement == null)
                {
                    var parent = xData.XPathSelectElements(attachmentParentXPath.Parent()).FirstOrDefault();
                    if (parent != null)
                    {
                        parent.Add(xAttachmentParentElement = new XElement(attachmentParentElemenetName));
                    }
                }
                if (xAttachmentParentElement != null)
                {
                    // The element text is the data URI, and the metadata becomes attributes named
                    // after the AttachmentMetadata properties.
                    var xAttachment = new XElement(attachmentElemenetName, htmlContent);
                    xAttachment.Add(new XAttribute(nameof(AttachmentMetadata.Id), attachment.Id));
                    xAttachment.Add(new XAttribute(nameof(AttachmentMetadata.Name), attachment.Name));
                    xAttachment.Add(new XAttribute(nameof(AttachmentMetadata.Description), attachment.Description));
                    xAttachment.Add(new XAttribute(nameof(AttachmentMetadata.OwnerType), attachment.OwnerType));
                    xAttachment.Add(new XAttribute(nameof(AttachmentMetadata.OwnerId), attachment.OwnerId));
                    xAttachment.Add(new XAttribute(nameof(AttachmentMetadata.CreatedByUserId), attachment.CreatedByUserId));
                    xAttachment.Add(new XAttribute(nameof(AttachmentMetadata.CreatedDateTime), attachment.CreatedDateTime));
                    xAttachmentParentElement.Add(xAttachment);
                }
            }
            return xData;
        }

        /// <summary>
        /// Maps a file extension, without case distinction, to the MIME subtype used after
        /// "image/". For example, "Photo.JPG" gives "jpg", which maps to "jpeg". Any other
        /// extension gives an empty string, which callers treat as "not an image".
        /// </summary>
        string GetImageType(string fileName)
        {
            var ext = Path.GetExtension(fileName).TrimStart('.').ToLower();
            switch (ext)
            {
                case "svg":
                    return "svg+xml";
                case "jpeg":
                case "jfif":
                case "pjpeg":
                case "jpg":
                case "pjp":
                    return "jpeg";
                case "apng":
                case "avif":
                case "gif":
                case "png":
                case "webp":
                    return ext;
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Non-image attachments are always rejected, and a definition without tags accepts every
        /// image. Otherwise any comma-separated tag can match, ignoring case, against the
        /// attachment's own tags, its image type or its base file name. For example, tags
        /// "logo,gif" match "Logo.png" through the name "Logo". Tag items are not trimmed, so "
        /// gif" would not match "gif".
        /// </summary>
        bool IsAttachmentCompatibleWithDefinition (AttachmentMetadata attachment, AttachmentDefinition def)
        {
            var imageType = GetImageType(attachment.Name);
            if (string.IsNullOrEmpty(imageType))
            {
                return false;
            }
            if (string.IsNullOrEmpty(def.Tags))
            {
                return true;
            }
            var attachmentTags = attachment.Tags.ToList();
            attachmentTags.Add(imageType);
            attachmentTags.Add(Path.GetFileNameWithoutExtension(attachment.Name));
            foreach (var item in def.Tags.Split(','))
            {
                if (attachmentTags.Contains(item, StringComparer.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// xData stays null until the first compatible attachment is added, so dataProvider is
        /// called only when needed. Later attachments are then added to that same document.
        /// </summary>
        XDocument ProcessBuildInAttachment (string dataName, int id, AttachmentDefinition def, Func<XDocument> dataProvider, System.Threading.CancellationTokenSource cts)
        {
            XDocument xData = null;
            Func<XDocument> provider = () => xData ?? dataProvider();

            foreach (var attachment in attachmentsRepository.GetAttachmentsByOwner(dataName, id))
            {
                // Cancellation stops the loop but still returns the document with the attachments
                // added so far.
                if (cts?.IsCancellationRequested ?? false)
                {
                    break;
                }

                if (!IsAttachmentCompatibleWithDefinition(attachment, def))
                {
                    continue;
                }
                var attachmentContent = attachmentsRepository.GetAttachmentContent(attachment.Id);
                xData = AddAttachment(attachment, GetImageValue(GetImageType(attachment.Name), attachmentContent), def.Path, provider());
            }

            // When nothing was added, this returns dataProvider's document, which is the previous
            // step's document or a fresh parse of the data.
            return provider();
        }

        /// <summary>
        /// Attachments are already embedded in the data as text. Each child element of the parent
        /// path's first match has its text wrapped as a data URI, using its Type attribute as the
        /// image subtype, or an empty subtype when that attribute is missing.
        /// </summary>
        XDocument ProcessExternalAttachment (AttachmentDefinition def, Func<XDocument> dataProvider)
        {
            XDocument xData = dataProvider();

            var path = def.Path;
            var xPath = path.Split(new[] { XPathExtensions.Separator }, StringSplitOptions.RemoveEmptyEntries);
            if (xPath.Count() >= 3)
            {
                var attachmentElemenetName = xPath[xPath.Count() - 1];
                var attachmentParentXPath = path.Parent();
                XElement xAttachmentParentElement = xData.XPathSelectElements(attachmentParentXPath).FirstOrDefault();
                if (xAttachmentParentElement != null)
                {
                    var xAttachments = xAttachmentParentElement.Elements().ToArray();
                    for (int i = 0; i < xAttachments.Count(); i++)
                    {
                        var xAttachment = xAttachments[i];
                        var xAttachmentType = xAttachment.Attribute(nameof(AttachmentMetadata.Type));
                        xAttachment.Value = GetImageValue(xAttachmentType?.Value ?? "", xAttachment.Value);

                    }
                }
            }

            return xData;
        }

        /// <summary>
        /// Runs the attachment definitions in order, each working on the document left by the
        /// previous one. When no definition produced a document, the original data string is
        /// returned unparsed.
        /// </summary>
        string ProcessAttachments (HtmlPreviewDefinition def, int id, string data, System.Threading.CancellationTokenSource cts)
        {
            XDocument xData = null;
            Func<XDocument> dataProvider = () => xData ?? XDocument.Parse(data);

            foreach (var item in def.Attachments)
            {
                switch (item.Kind)
                {
                    case Interfaces.HtmlPreview.Enums.AttachmentKind.BuildIn:
                        xData = ProcessBuildInAttachment(def.DataName, id, item, dataProvider, cts);
                        break;
                    case Interfaces.HtmlPreview.Enums.AttachmentKind.External:
                        xData = ProcessExternalAttachment(item, dataProvider);
                        break;
                    default:
                        break;
                }
            }

            return xData?.ToString() ?? data;
        }

        /// <summary>
        /// Returns null when no definition exists for dataName. This differs from the other
        /// overload, which returns a result without Html.
        /// </summary>
        public HtmlCreationResult CreateHtml (string dataName, int id, Dictionary<string, object> additionalParameters = null, System.Threading.CancellationTokenSource cts = null)
        {
            var def = htmlPreviewDefinitionRepository.GetDefinition(dataName);
            if (def == null)
            {
                return null;
            }
            return CreateHtml(def, id, additionalParameters, cts);
        }
        public HtmlCreationResult CreateHtml (HtmlPreviewDefinition htmlPreviewDefinition, int id,
            Dictionary<string, object> additionalParameters = null, System.Threading.CancellationTokenSource cts = null)
        {
            // DataName and Id are set first, so every early return still identifies the record,
            // with Html left unset.
            var result = new HtmlCreationResult() { DataName = htmlPreviewDefinition.DataName, Id = id };

            if (cts?.IsCancellationRequested ?? false)
            {
                return result;
            }
            var data = htmlPreviewDataRepository.GetData(htmlPreviewDefinition, id, additionalParameters);
            // Empty data returns the result without Html.
            if (string.IsNullOrEmpty(data))
            {
                return result;
            }

            if (cts?.IsCancellationRequested ?? false)
            {
                return result;
            }

            if (htmlPreviewDefinition.Transformation)
            {
                // The data with attachments added replaces the original data, so both the
                // stylesheet and the modifier conditions in Postprocessing see the attachment
                // elements.
                data = ProcessAttachments(htmlPreviewDefinition, id, data, cts);
                if (cts?.IsCancellationRequested ?? false)
                {
                    return result;
                }

                var xHtml = Transform(htmlPreviewDefinition.Transform, data, additionalParameters);
                if (cts?.IsCancellationRequested ?? false)
                {
                    return result;
                }

                result = ProcessRelatedFiles(xHtml, result);
                if (cts?.IsCancellationRequested ?? false)
                {
                    return result;
                }

                return Postprocessing(htmlPreviewDefinition, data, result);
            }
            else
            {
                // Without transformation, the data is used as HTML as it is, and RelatedFiles and
                // the modifiers are not applied.
                result.Html = data;
            }

            return result;
        }

        /// <summary>
        /// Builds a standalone error page with the title and exception message HTML-encoded. The
        /// non-breaking spaces only indent the markup. Only Html is set.
        /// </summary>
        public HtmlCreationResult CreateHtml (string title, Exception ex)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<!DOCTYPE html>");
            sb.AppendLine("<html lang=\"pl\">");
            sb.AppendLine("<head>");
            sb.AppendLine("\u00A0\u00A0\u00A0 <title>" + WebUtility.HtmlEncode(title) + "</title>");
            sb.AppendLine("</head>");
            sb.AppendLine("<body>");
            sb.AppendLine("\u00A0\u00A0\u00A0 <h1>" + WebUtility.HtmlEncode(title) + "</h1>");
            sb.AppendLine("\u00A0\u00A0\u00A0 <p>" + WebUtility.HtmlEncode(ex.Message) + "</p>");
            sb.AppendLine("</body>");
            sb.AppendLine("</html>");
            return new HtmlCreationResult() { Html = sb.ToString() };
        }

        /// <summary>
        /// A minimal document for callers that need a valid result with no content.
        /// </summary>
        public Interfaces.HtmlPreview.Services.HtmlCreationResult CreateEmptyHtml ()
        {
            return new Interfaces.HtmlPreview.Services.HtmlCreationResult { Html = "<!DOCTYPE html><html/>" };
        }
    }
}
