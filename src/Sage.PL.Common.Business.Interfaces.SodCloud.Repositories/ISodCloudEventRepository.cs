/*
 * Declares a single operation that stores one event record.
 */
using Sage.PL.Common.Business.Interfaces.SodCloud.DTO;

namespace Sage.PL.Common.Business.Interfaces.SodCloud.Repositories
{
    public interface ISodCloudEventRepository
    {
        void AddSodCloudEvent(SodCloudEventDTO sodCloudEvent);
    }
}
