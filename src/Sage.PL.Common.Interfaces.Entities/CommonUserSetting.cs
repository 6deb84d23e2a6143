namespace Sage.PL.Common.Interfaces.Entities
{
    /// <summary>A saved setting of a user (or a predefined one, without a user), e.g. a column layout.</summary>
    public class CommonUserSetting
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
