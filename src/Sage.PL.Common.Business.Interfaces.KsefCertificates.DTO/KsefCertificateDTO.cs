/*
 * Holds one stored KSeF certificate: its name, a start of validity, an optional end of validity,
 * and the certificate and key bytes.
 */
using System;

namespace Sage.PL.Common.Business.Interfaces.KsefCertificates.DTO
{
    public class KsefCertificateDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }
        public byte[] CrtData { get; set; }
        public byte[] KeyData { get; set; }
    }
}
