/*
 * Reads and writes the CloudToDesktopUsers table through DbAccess, binding arguments by position
 * to @p0, @p1 and so on. Every read shares the Select column list, and Map turns each row into a
 * CloudToDesktopUser. Single-row reads return null when nothing matches.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Sage.PL.Common.Business.Infrastructure.DAL;
using Sage.PL.Common.Business.Interfaces.CloudToDesktopUsers;
using Sage.PL.Common.Business.Interfaces.CloudToDesktopUsers.DTO;

namespace Sage.PL.Common.Business.Infrastructure.CloudToDesktopUsers.Repositories
{
    public class CloudToDesktopUsersRepository : ICloudToDesktopUsersRepository
    {
        private const string Select = "SELECT DesktopUserId, DesktopUserLogin, CloudEmail, IsIntegrated FROM CloudToDesktopUsers";

        public CloudToDesktopUser GetByCloudEmail(string cloudEmail)
        {
            return DbAccess.Query(Select + " WHERE lower(CloudEmail) = lower(@p0)", Map, cloudEmail).FirstOrDefault();
        }

        public void AddRange(List<CloudToDesktopUser> mappings)
        {
            foreach (var m in mappings)
            {
                DbAccess.Execute("INSERT INTO CloudToDesktopUsers (DesktopUserId, DesktopUserLogin, CloudEmail, IsIntegrated) VALUES (@p0, @p1, @p2, @p3)",
                    m.DesktopUserId, m.DesktopUserLogin, m.CloudEmail, m.IsIntegrated);
            }
        }

        public void UpdateRangeByUserId(List<CloudToDesktopUser> mappings)
        {
            foreach (var m in mappings)
            {
                // The arguments keep the insert's order, so @p0 is the id used in WHERE; an id
                // with no row updates nothing and adds nothing.
                DbAccess.Execute("UPDATE CloudToDesktopUsers SET DesktopUserLogin = @p1, CloudEmail = @p2, IsIntegrated = @p3 WHERE DesktopUserId = @p0",
                    m.DesktopUserId, m.DesktopUserLogin, m.CloudEmail, m.IsIntegrated);
            }
        }

        public void DeleteByUserIds(List<int> desktopUserIds)
        {
            // InList builds the placeholder list for the given count, and the ids are boxed into
            // an object array that fills it one to one.
            DbAccess.Execute("DELETE FROM CloudToDesktopUsers WHERE DesktopUserId IN " + DbAccess.InList(desktopUserIds.Count),
                desktopUserIds.Cast<object>().ToArray());
        }

        public bool ExistsByCloudEmail(string cloudEmail)
        {
            // Goes through the case-insensitive lookup, so the existence check also ignores case.
            return GetByCloudEmail(cloudEmail) != null;
        }

        public CloudToDesktopUser GetByDesktopUserId(int desktopUserId)
        {
            return DbAccess.Query(Select + " WHERE DesktopUserId = @p0", Map, desktopUserId).FirstOrDefault();
        }

        public IEnumerable<CloudToDesktopUser> GetAllMappings()
        {
            return DbAccess.Query(Select, Map);
        }

        private static CloudToDesktopUser Map(IDataRecord r)
        {
            return new CloudToDesktopUser
            {
                DesktopUserId = r.Get<int>("DesktopUserId"),
                DesktopUserLogin = r.Get<string>("DesktopUserLogin"),
                CloudEmail = r.Get<string>("CloudEmail"),
                IsIntegrated = r.Get<bool>("IsIntegrated")
            };
        }
    }
}
