/*
 * Maps cloud account emails to desktop user logins, handing each request to the repository. Email
 * lookups return a null login and false when no mapping exists. Add, update and delete return
 * without touching the repository when given an empty collection, and updates and deletes are
 * keyed by desktop user id.
 */
using System.Collections.Generic;
using System.Linq;
using Sage.PL.Common.Business.Interfaces.CloudToDesktopUsers;
using Sage.PL.Common.Business.Interfaces.CloudToDesktopUsers.DTO;

namespace Sage.PL.Common.Business.ApplicationLayer.Services
{
    public class CloudToDesktopUsersService : ICloudToDesktopUsersService
    {
        private readonly ICloudToDesktopUsersRepository _repository;

        public CloudToDesktopUsersService(ICloudToDesktopUsersRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// The tuple lets callers tell no mapping (null, false) apart from a mapping that exists
        /// but is not integrated (login, false).
        /// </summary>
        public (string DesktopUserLogin, bool IsIntegrated) GetDesktopUser(string cloudEmail)
        {
            var mapping = _repository.GetByCloudEmail(cloudEmail);
            if (mapping == null)
            {
                return (null, false);
            }

            return (mapping.DesktopUserLogin, mapping.IsIntegrated);
        }

        public void AddMappings(IEnumerable<CloudToDesktopUser> mappings)
        {
            // The sequence is materialised once so that the emptiness check and the repository
            // call see the same items.
            var mappingsList = mappings.ToList();
            if (mappingsList == null || mappingsList.Count == 0)
            {
                return;
            }

            _repository.AddRange(mappingsList);
        }

        public void UpdateMappings(IEnumerable<CloudToDesktopUser> mappings)
        {
            var mappingsList = mappings.ToList();
            if (mappingsList == null || mappingsList.Count == 0)
            {
                return;
            }

            _repository.UpdateRangeByUserId(mappingsList);
        }

        public void DeleteMappings(IEnumerable<int> ids)
        {
            var idsList = ids.ToList();
            if (idsList == null || idsList.Count == 0)
            {
                return;
            }

            _repository.DeleteByUserIds(idsList);
        }

        public bool MappingExists(string cloudEmail)
        {
            return _repository.ExistsByCloudEmail(cloudEmail);
        }

        public CloudToDesktopUser GetByDesktopUserId(int desktopUserId)
        {
            return _repository.GetByDesktopUserId(desktopUserId);
        }

        public Dictionary<int, CloudToDesktopUser> GetAllMappingsByUserId()
        {
            // Keyed by DesktopUserId; two mappings with the same desktop user id make ToDictionary
            // throw ArgumentException.
            return _repository.GetAllMappings().ToDictionary(m => m.DesktopUserId);
        }
    }
}
