/*
 * Declares the service over cloud-to-desktop mappings. GetDesktopUser returns only the login and
 * the integration flag for a cloud e-mail. Batch changes accept any enumerable, and
 * GetAllMappingsByUserId returns every mapping in a dictionary keyed by an int user id.
 */
using System.Collections.Generic;
using Sage.PL.Common.Business.Interfaces.CloudToDesktopUsers.DTO;

namespace Sage.PL.Common.Business.Interfaces.CloudToDesktopUsers
{
    public interface ICloudToDesktopUsersService
    {
        (string DesktopUserLogin, bool IsIntegrated) GetDesktopUser(string cloudEmail);
        void AddMappings(IEnumerable<CloudToDesktopUser> mappings);
        void UpdateMappings(IEnumerable<CloudToDesktopUser> mappings);
        void DeleteMappings(IEnumerable<int> ids);
        bool MappingExists(string cloudEmail);
        CloudToDesktopUser GetByDesktopUserId(int desktopUserId);
        Dictionary<int, CloudToDesktopUser> GetAllMappingsByUserId();
    }
}
