/*
 * Application-layer wrapper over the certificate repository. Add, update and delete batches first
 * become a list, skip null or empty input, and go on to the repository. Read results are reshaped:
 * user ids become a map of user to certificate, and certificates come back sorted by Id, highest
 * first. All state lives in the injected repository.
 */
using System.Collections.Generic;
using System.Linq;
using Sage.PL.Common.Business.Interfaces;
using Sage.PL.Common.Business.Interfaces.KsefCertificates;
using Sage.PL.Common.Business.Interfaces.KsefCertificates.DTO;

namespace Sage.PL.Common.Business.ApplicationLayer.Services
{
    public class KsefCertificatesService : IKsefCertificatesService
    {
        private readonly IKsefCertificatesRepository _repository;

        public KsefCertificatesService(IKsefCertificatesRepository repository)
        {
            _repository = repository;
        }

        public void AddCertificates(IEnumerable<KsefCertificateDTO> certificates)
        {
            // A null or empty input returns at once, so the repository is never called with an
            // empty batch.
            var list = certificates?.ToList();
            if (list == null || list.Count == 0)
                return;

            _repository.AddRange(list);
        }
        public Dictionary<int, int> GetAllUserIdsForCertificates()
        {
            // The key is UserId and the value is CertificateId; if the repository returns the same
            // UserId twice, ToDictionary throws ArgumentException.
            return _repository.GetAllUserIdsForCertificates()
                .ToDictionary(u => u.UserId, u => u.CertificateId);
        }

        public int GetCertificateIdForUser(int userId)
        {
            // A null from the repository, meaning no certificate for the user, becomes -1.
            return _repository.GetCertificateIdForUser(userId) ?? -1;

        }

        public void UpdateCertificates(IEnumerable<KsefCertificateDTO> certificates)
        {
            var list = certificates?.ToList();
            if (list == null || list.Count == 0)
                return;

            _repository.UpdateRangeById(list);
        }

        public void DeleteCertificates(IEnumerable<int> ids)
        {
            var list = ids?.ToList();
            if (list == null || list.Count == 0)
                return;

            _repository.DeleteByIds(list);
        }


        public List<KsefCertificateDTO> GetAllCertificates()
        {
            // Sorted by Id in descending order, so the highest Id comes first.
            return _repository.GetAllCertificates()
                .OrderByDescending(x => x.Id)
                .ToList();
        }

        public void UpdateKsefCertificatesUsers(IEnumerable<KsefCertificatesUsersUpdate> updates)
        {
            var list = updates?.ToList();
            if (list == null || list.Count == 0)
                return;

            _repository.UpdateKsefCertificatesUsers(updates);
        }

        public KsefCertificateDTO GetCertificate(int CertificateId)
        {
            // Loads and sorts every certificate, then searches in memory; returns null when no Id
            // matches.
            return GetAllCertificates().FirstOrDefault(c => c.Id == CertificateId);
        }
    }
}
