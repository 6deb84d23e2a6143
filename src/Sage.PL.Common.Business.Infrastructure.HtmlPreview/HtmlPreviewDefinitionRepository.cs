/*
 * Finds preview definitions and their files in a folder relative to the application's base
 * directory, and deserializes a definition from its XML file.
 */
using System;
using System.Configuration;
using System.IO;
using System.Xml.Serialization;
using Sage.PL.Common.Business.Interfaces.HtmlPreview;
using Sage.PL.Common.Business.Interfaces.HtmlPreview.Repositories;

namespace Sage.PL.Common.Business.Infrastructure.HtmlPreview
{
    /// <summary>Definitions ({DataName}.xml) and their files (XSLT, CSS, images) in the folder named by the appSettings key.</summary>
    public class HtmlPreviewDefinitionRepository : IHtmlPreviewDefinitionRepository
    {
        public const string FolderKey = "HtmlPreview:DefinitionsFolder";

        public string GetFilePath(string fileName)
        {
            // Path.Combine throws when the appSettings key is missing, and a rooted fileName
            // replaces both base parts.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings[FolderKey], fileName);
        }

        public byte[] GetFile(string fileName) => File.ReadAllBytes(GetFilePath(fileName));

        public HtmlPreviewDefinition GetDefinition(string dataName)
        {
            var path = GetFilePath(dataName + ".xml");
            // A missing definition yields null, whereas GetFile throws for a missing file.
            if (!File.Exists(path))
                return null;
            using (var stream = File.OpenRead(path))
            {
                // A new XmlSerializer is built on each call; using closes the stream even if
                // deserialization throws.
                return (HtmlPreviewDefinition)new XmlSerializer(typeof(HtmlPreviewDefinition)).Deserialize(stream);
            }
        }
    }
}
