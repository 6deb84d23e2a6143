// Stand-in for the host's card-index form opener (IMetadataFormOpener): records the forms it was asked to open.
using System.Collections.Generic;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Services;

namespace Stubs
{
    public class MetadataFormOpenerStub : IMetadataFormOpener
    {
        public List<(string Mode, int Id, string DataName, string Code)> Opened { get; } = new List<(string, int, string, string)>();

        public void CardIndexEditForm(int id, string dataName, string code, ExecuteOperationArgs operationArgs)
        {
            Opened.Add(("Edit", id, dataName, code));
        }

        public void CardIndexViewForm(int id, string dataName, string code, ExecuteOperationArgs operationArgs)
        {
            Opened.Add(("View", id, dataName, code));
        }
    }
}
