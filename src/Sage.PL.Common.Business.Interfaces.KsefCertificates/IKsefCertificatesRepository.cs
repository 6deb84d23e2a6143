/*
 * Declares the storage of KSeF certificates, which are added, updated by id, deleted by ids and
 * listed. It also covers each user's certificate: read one user's as a nullable id, list all user
 * and certificate pairs, or update them in a batch, where a null certificate means none.
 */
using System.Collections.Generic;
using Sage.PL.Common.Business.Interfaces.KsefCertificates.DTO;

namespace Sage.PL.Common.Business.Interfaces.KsefCertificates
{
    public interface IKsefCertificatesRepository
    {
        void AddRange(List<KsefCertificateDTO> certificates);
        void UpdateRangeById(List<KsefCertificateDTO> certificates);
        void DeleteByIds(List<int> ids);
        IEnumerable<KsefCertificateDTO> GetAllCertificates();
        int? GetCertificateIdForUser(int userId);
        IEnumerable<KsefCertificateUser> GetAllUserIdsForCertificates();
        void UpdateKsefCertificatesUsers(IEnumerable<KsefCertificatesUsersUpdate> updates);
    }
}
