/*
 * Declares the storage of cloud-to-desktop user mappings. A mapping is looked up by cloud e-mail
 * or by desktop user id, or all are listed. Mappings are added, updated and deleted in batches,
 * with updates and deletes keyed by desktop user id.
 */
using System.Collections.Generic;
using Sage.PL.Common.Business.Interfaces.CloudToDesktopUsers.DTO;

namespace Sage.PL.Common.Business.Interfaces.CloudToDesktopUsers
{
    public interface ICloudToDesktopUsersRepository
    {
        CloudToDesktopUser GetByCloudEmail(string cloudEmail);
        void AddRange(List<CloudToDesktopUser> mappings);
        void UpdateRangeByUserId(List<CloudToDesktopUser> mappings);
        void DeleteByUserIds(List<int> desktopUserIds);
        bool ExistsByCloudEmail(string cloudEmail);
        CloudToDesktopUser GetByDesktopUserId(int desktopUserId);
        IEnumerable<CloudToDesktopUser> GetAllMappings();
    }
}
