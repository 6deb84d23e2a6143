namespace Sage.PL.Common.Interfaces.Entities
{
    /// <summary>The setting (e.g. a column layout) that a form is showing.</summary>
    public class UserSettingsElement
    {
        public string App { get; set; }
        public int? UserId { get; set; }
        public string SettingKey { get; set; }
        public string SettingName { get; set; }
        public bool LastUsed { get; set; }
        public bool Irremovable { get; set; }
        public string Value { get; set; }
    }
}
