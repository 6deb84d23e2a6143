using System.Collections.Generic;
using Sage.PL.Common.Interfaces.Entities;

namespace Sage.PL.Common.Interfaces
{
    /// <summary>Settings by user; those without a user (null) are the predefined ones.</summary>
    public interface ICommonLayoutSettingsRepository
    {
        IEnumerable<CommonUserSetting> ReadLayoutSettings(int? userId, string app, string settingKey);
        void SaveLayoutSetting(int? userId, CommonUserSetting setting);
        void RemoveLayoutSetting(int? userId, CommonUserSetting setting);
    }
}
