/*
 * Keeps certificates with their raw certificate and key bytes in KsefCertificates, and each user's
 * assigned certificate in KsefCertificatesUsers. Every statement runs on its own connection, so
 * the multi-statement methods, such as DeleteByIds and the per-user updates, are not atomic.
 * DeleteByIds removes the assignments that point at a certificate before the certificate itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Sage.PL.Common.Business.Infrastructure.DAL;
using Sage.PL.Common.Business.Interfaces.KsefCertificates;
using Sage.PL.Common.Business.Interfaces.KsefCertificates.DTO;

namespace Sage.PL.Common.Business.Infrastructure.KsefCertificates.Repositories
{
    public class KsefCertificatesRepository : IKsefCertificatesRepository
    {
        public void AddRange(List<KsefCertificateDTO> certificates)
        {
            foreach (var c in certificates)
            {
                // Writes the generated Id back into each DTO, so callers can see the new ids after
                // AddRange.
                c.Id = DbAccess.Insert("INSERT INTO KsefCertificates (Name, ValidFrom, ValidTo, CrtData, KeyData) VALUES (@p0, @p1, @p2, @p3, @p4)",
                    c.Name, c.ValidFrom, c.ValidTo, c.CrtData, c.KeyData);
            }
        }

        public void UpdateRangeById(List<KsefCertificateDTO> certificates)
        {
            foreach (var c in certificates)
            {
                // Matched by Id only. An Id with no row updates nothing, and nothing reports it.
                DbAccess.Execute("UPDATE KsefCertificates SET Name = @p1, ValidFrom = @p2, ValidTo = @p3, CrtData = @p4, KeyData = @p5 WHERE Id = @p0",
                    c.Id, c.Name, c.ValidFrom, c.ValidTo, c.CrtData, c.KeyData);
            }
        }

        public void DeleteByIds(List<int> ids)
        {
            var args = ids.Cast<object>().ToArray();
            // Both deletes use the same args, numbered @p0 onward. An empty list gives IN (NULL)
            // and deletes nothing.
            DbAccess.Execute("DELETE FROM KsefCertificatesUsers WHERE CertificateId IN " + DbAccess.InList(ids.Count), args);
            DbAccess.Execute("DELETE FROM KsefCertificates WHERE Id IN " + DbAccess.InList(ids.Count), args);
        }

        public IEnumerable<KsefCertificateDTO> GetAllCertificates()
        {
            return DbAccess.Query("SELECT Id, Name, ValidFrom, ValidTo, CrtData, KeyData FROM KsefCertificates", Map);
        }

        public int? GetCertificateIdForUser(int userId)
        {
            // The cast to int? makes FirstOrDefault return null when the user has no row. If
            // several rows exist, the first one returned wins.
            return DbAccess.Query("SELECT CertificateId FROM KsefCertificatesUsers WHERE UserId = @p0", r => (int?)r.Get<int>("CertificateId"), userId)
                .FirstOrDefault();
        }

        public IEnumerable<KsefCertificateUser> GetAllUserIdsForCertificates()
        {
            return DbAccess.Query("SELECT UserId, CertificateId FROM KsefCertificatesUsers",
                r => new KsefCertificateUser { UserId = r.Get<int>("UserId"), CertificateId = r.Get<int>("CertificateId") });
        }

        public void UpdateKsefCertificatesUsers(IEnumerable<KsefCertificatesUsersUpdate> updates)
        {
            foreach (var u in updates)
            {
                // Clears the user's assignments before writing the new one, so this method leaves
                // the user with at most the given certificate. A null CertificateId only
                // unassigns.
                DbAccess.Execute("DELETE FROM KsefCertificatesUsers WHERE UserId = @p0", u.UserId);
                if (u.CertificateId != null)
                {
                    DbAccess.Execute("INSERT INTO KsefCertificatesUsers (UserId, CertificateId) VALUES (@p0, @p1)", u.UserId, u.CertificateId);
                }
            }
        }

        private static KsefCertificateDTO Map(IDataRecord r)
        {
            return new KsefCertificateDTO
            {
                Id = r.Get<int>("Id"),
                Name = r.Get<string>("Name"),
                ValidFrom = r.Get<DateTime>("ValidFrom"),
                ValidTo = r.Get<DateTime?>("ValidTo"),
                CrtData = r.Get<byte[]>("CrtData"),
                KeyData = r.Get<byte[]>("KeyData")
            };
        }
    }
}
