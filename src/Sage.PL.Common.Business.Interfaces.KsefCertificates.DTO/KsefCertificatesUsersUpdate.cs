namespace Sage.PL.Common.Business.Interfaces.KsefCertificates.DTO
{
    /// <summary>The user's KSeF certificate; none when CertificateId is null.</summary>
    public class KsefCertificatesUsersUpdate
    {
        public int UserId { get; set; }
        public int? CertificateId { get; set; }
    }

    public class KsefCertificateUser
    {
        public int UserId { get; set; }
        public int CertificateId { get; set; }
    }
}
