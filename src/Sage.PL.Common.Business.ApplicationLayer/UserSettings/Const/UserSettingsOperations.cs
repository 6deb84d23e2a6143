namespace Sage.PL.Common.Business.ApplicationLayer.UserSettings.Const
{
    /// <summary>Stringi do operacji otwierania okna ustawień</summary>
    public class UserSettingsOperations
    {
        /// <summary>
        /// Being const, this text is copied into calling assemblies at compile time, so changing it
        /// means rebuilding them.
        /// </summary>
        public const string UpdateAs = "UpdateAs";
    }

}
