/*
 * Reads UI metadata from the embedded "{name}.ui.xml" resource, or gives null when that resource
 * is absent.
 */
using Sage.PL.Common.Metadata.API;

namespace Sage.PL.Common.Metadata.ApplicationLayer.Server.Repositories
{
    public class UIMetadataRepository : IUIMetadataRepository
    {
        public string GetUIMetadata(string name)
        {
            return MetadataResources.Read(name + ".ui.xml");
        }
    }
}
