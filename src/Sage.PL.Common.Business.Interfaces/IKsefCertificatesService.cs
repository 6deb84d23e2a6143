/*
 * Declares the handling of certificate records identified by int ids. It covers batch add, update
 * and delete, reading all records or one, and the links between users and certificates. Those
 * links are read per user or as a whole dictionary, and changed in batches.
 */
using System.Collections.Generic;
using Sage.PL.Common.Business.Interfaces.KsefCertificates.DTO;

namespace Sage.PL.Common.Business.Interfaces
{
    public interface IKsefCertificatesService
    {
        void AddCertificates(IEnumerable<KsefCertificateDTO> certificates);
        void UpdateCertificates(IEnumerable<KsefCertificateDTO> certificates);
        void DeleteCertificates(IEnumerable<int> ids);
        List<KsefCertificateDTO> GetAllCertificates();
        KsefCertificateDTO GetCertificate(int CertificateId);
        int GetCertificateIdForUser(int userId);
        Dictionary<int, int> GetAllUserIdsForCertificates();
        void UpdateKsefCertificatesUsers(IEnumerable<KsefCertificatesUsersUpdate> updates);
    }
}
