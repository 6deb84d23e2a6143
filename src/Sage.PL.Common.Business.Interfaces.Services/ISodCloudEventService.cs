/*
 * Declares recording a JSON event text for a document GUID.
 */
using System;

namespace Sage.PL.Common.Business.Interfaces.Services
{
    public interface ISodCloudEventService
    {
        void AddSodCloudEvent(Guid documentGuid, string json);
    }
}
