/*
 * Declares layout-setting access without a user argument: reading the predefined settings for an
 * app and key, and saving or removing one setting.
 */
using System.Collections.Generic;
using Sage.PL.Common.Interfaces.Entities;

namespace Sage.PL.Common.Interfaces
{
    public interface ICommonLayoutSettingsService
    {
        IEnumerable<CommonUserSetting> ReadPredefineLayoutSettings(string app, string settingKey);
        void SaveLayoutSetting(CommonUserSetting setting);
        void RemoveLayoutSetting(CommonUserSetting setting);
    }
}
