/*
 * Keeps named layout settings per user, app and setting key in LayoutSettings, where a null user
 * id marks the predefined ones. The read, the update and the delete share one WHERE clause. Its
 * second branch is needed because UserId = NULL never matches in SQL, so without it @p0 could not
 * select the predefined rows. Saving first deletes any row of the same name and then inserts, so a
 * save replaces a setting instead of duplicating it.
 */
using System.Collections.Generic;
using System.Data;
using Sage.PL.Common.Business.Infrastructure.DAL;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Interfaces.Entities;

namespace Sage.PL.Common.Business.Infrastructure.UserSettings.Repositories
{
    public class CommonLayoutSettingsRepository : ICommonLayoutSettingsRepository
    {
        // @p0 user (null: predefined), @p1 App, @p2 SettingKey
        private const string Where = " WHERE (UserId = @p0 OR (UserId IS NULL AND @p0 IS NULL)) AND App = @p1 AND SettingKey = @p2";

        public IEnumerable<CommonUserSetting> ReadLayoutSettings(int? userId, string app, string settingKey)
        {
            // LastUsed DESC puts the last-used setting first; the others follow by name.
            return DbAccess.Query("SELECT UserId, App, SettingKey, SettingName, LastUsed, Irremovable, Value FROM LayoutSettings" + Where
                + " ORDER BY LastUsed DESC, SettingName", Map, userId, app, settingKey);
        }

        /// <summary>Adds the setting or replaces the one of that name; one saved as last used is the only such.</summary>
        public void SaveLayoutSetting(int? userId, CommonUserSetting setting)
        {
            if (setting.LastUsed)
            {
                // Clears LastUsed on every setting of this user, app and key, so the inserted row
                // is the only one flagged.
                DbAccess.Execute("UPDATE LayoutSettings SET LastUsed = 0" + Where, userId, setting.App, setting.SettingKey);
            }
            // Without this delete, saving an existing name would add a second row of that name.
            RemoveLayoutSetting(userId, setting);
            DbAccess.Execute("INSERT INTO LayoutSettings (UserId, App, SettingKey, SettingName, LastUsed, Irremovable, Value) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                userId, setting.App, setting.SettingKey, setting.SettingName, setting.LastUsed, setting.Irremovable, setting.Value);
        }

        public void RemoveLayoutSetting(int? userId, CommonUserSetting setting)
        {
            // @p3 narrows the shared clause to the one named setting.
            DbAccess.Execute("DELETE FROM LayoutSettings" + Where + " AND SettingName = @p3", userId, setting.App, setting.SettingKey, setting.SettingName);
        }

        private static CommonUserSetting Map(IDataRecord r)
        {
            return new CommonUserSetting
            {
                UserId = r.Get<int?>("UserId"),
                App = r.Get<string>("App"),
                SettingKey = r.Get<string>("SettingKey"),
                SettingName = r.Get<string>("SettingName"),
                LastUsed = r.Get<bool>("LastUsed"),
                Irremovable = r.Get<bool>("Irremovable"),
                Value = r.Get<string>("Value")
            };
        }
    }
}
