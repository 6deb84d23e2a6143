/*
 * Appends one row to SodCloudEvents per call, holding the document GUID, the event's JSON text and
 * its time stamp; nothing is read back.
 */
using Sage.PL.Common.Business.Infrastructure.DAL;
using Sage.PL.Common.Business.Interfaces.SodCloud.DTO;
using Sage.PL.Common.Business.Interfaces.SodCloud.Repositories;

namespace Sage.PL.Common.Business.Infrastructure.SodCloud.Repositories
{
    public class SodCloudEventRepository : ISodCloudEventRepository
    {
        public void AddSodCloudEvent(SodCloudEventDTO sodCloudEvent)
        {
            DbAccess.Execute("INSERT INTO SodCloudEvents (DocumentGuid, JsonEvent, TimeStamp) VALUES (@p0, @p1, @p2)",
                sodCloudEvent.DocumentGuid, sodCloudEvent.JsonEvent, sodCloudEvent.TimeStamp);
        }
    }
}
