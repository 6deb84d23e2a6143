/*
 * Passes layout setting calls through to the repository and supplies the user. Reads of predefined
 * layouts pass a null user id. Saves and removals pass the id of the user signed in at the moment
 * of the call.
 */
using System.Collections.Generic;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Interfaces.Entities;

namespace Sage.PL.Common.Business.ApplicationLayer.UserSettings.Services
{
    /// <summary>Layouts of the signed-in user; the predefined ones are those without a user.</summary>
    public class CommonLayoutSettingsService : ICommonLayoutSettingsService
    {
        private readonly ICommonLayoutSettingsRepository repository;
        private readonly ILoginService loginService;

        public CommonLayoutSettingsService(ICommonLayoutSettingsRepository repository, ILoginService loginService)
        {
            this.repository = repository;
            this.loginService = loginService;
        }

        public IEnumerable<CommonUserSetting> ReadPredefineLayoutSettings(string app, string settingKey)
        {
            // A null user id selects the predefined layouts, which are the ones stored without a
            // user.
            return repository.ReadLayoutSettings(null, app, settingKey);
        }

        public void SaveLayoutSetting(CommonUserSetting setting)
        {
            // CurrentUser is read on every call, so the setting is stored for whoever is signed in
            // at that moment.
            repository.SaveLayoutSetting(loginService.CurrentUser.Id, setting);
        }

        public void RemoveLayoutSetting(CommonUserSetting setting)
        {
            repository.RemoveLayoutSetting(loginService.CurrentUser.Id, setting);
        }
    }
}
