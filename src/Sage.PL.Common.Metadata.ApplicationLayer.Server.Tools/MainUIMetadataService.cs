/*
 * Answers UI metadata requests in two steps. It takes the data name from the request's data XPath,
 * then loads that name's UI metadata through the injected repository.
 */
using System.Linq;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Services;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.Repositories;

namespace Sage.PL.Common.Metadata.ApplicationLayer.Server.Tools
{
    public class MainUIMetadataService : IMainUIMetadataService
    {
        private readonly IUIMetadataRepository uiMetadataRepository;

        public MainUIMetadataService(IUIMetadataRepository uiMetadataRepository)
        {
            this.uiMetadataRepository = uiMetadataRepository;
        }

        public UIMetadataResult GetUIMetadata(ExecuteUIOperationArgs args)
        {
            // The first non-empty segment is the data name, so "/Invoice/Lines" gives "Invoice". A
            // path with no segments throws from First.
            var dataName = args.DataXPath.Split('/').First(p => p.Length > 0);
            return new UIMetadataResult { UIMetadata = uiMetadataRepository.GetUIMetadata(dataName) };
        }
    }
}
