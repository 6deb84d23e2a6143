/*
 * Opens a card index item's form by its id, data name and code, either for editing or only for
 * viewing.
 */
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.API.Services
{
    public interface IMetadataFormOpener
    {
        void CardIndexEditForm(int id, string dataName, string code, ExecuteOperationArgs operationArgs);
        void CardIndexViewForm(int id, string dataName, string code, ExecuteOperationArgs operationArgs);
    }
}
