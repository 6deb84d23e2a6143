/*
 * Declares finding a preview definition by data name, and a file by name as a path or as bytes.
 */
namespace Sage.PL.Common.Business.Interfaces.HtmlPreview.Repositories
{
    public interface IHtmlPreviewDefinitionRepository
    {
        string GetFilePath(string fileName);
        byte[] GetFile(string fileName);
        HtmlPreviewDefinition GetDefinition(string dataName);
    }
}
