/*
 * Records an event for a document. The Guid and raw JSON text go into a DTO, stamped with the
 * current local time, and the repository stores it.
 */
using Sage.PL.Common.Business.Interfaces.Services;
using Sage.PL.Common.Business.Interfaces.SodCloud.DTO;
using Sage.PL.Common.Business.Interfaces.SodCloud.Repositories;
using System;

namespace Sage.PL.Common.Business.ApplicationLayer.Services
{
    public class SodCloudEventService : ISodCloudEventService
    {
        private readonly ISodCloudEventRepository _sodCloudEventRepository;
        public SodCloudEventService(ISodCloudEventRepository sodCloudEventRepository)
        {
            _sodCloudEventRepository = sodCloudEventRepository;
        }

        public void AddSodCloudEvent(Guid documentGuid, string json)
        {
            _sodCloudEventRepository.AddSodCloudEvent(new SodCloudEventDTO()
            {
                DocumentGuid = documentGuid,
                JsonEvent = json,
                TimeStamp = DateTime.Now
            });
        }
    }
}
