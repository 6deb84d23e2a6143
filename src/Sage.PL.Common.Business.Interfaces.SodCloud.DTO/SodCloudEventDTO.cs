/*
 * Carries one event as JSON text, tied to a document Guid and a timestamp.
 */
using System;

namespace Sage.PL.Common.Business.Interfaces.SodCloud.DTO
{
    public class SodCloudEventDTO
    {
        public Guid DocumentGuid { get; set; }
        public string JsonEvent { get; set; }
        public DateTime TimeStamp { get; set; }
    }
}
