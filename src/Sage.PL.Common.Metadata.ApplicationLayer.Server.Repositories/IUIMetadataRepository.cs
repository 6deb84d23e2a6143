/*
 * Gives the UI metadata text for a data name.
 */
namespace Sage.PL.Common.Metadata.ApplicationLayer.Server.Repositories
{
    public interface IUIMetadataRepository
    {
        string GetUIMetadata(string name);
    }
}
