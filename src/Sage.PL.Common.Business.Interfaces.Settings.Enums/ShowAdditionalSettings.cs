/*
 * Tells the charging interest popup whether to show its additional settings; Hidden is 0.
 */
namespace Sage.PL.Common.Business.Interfaces.Settings.Enums
{
    public enum ShowAdditionalSettings
    {
        Hidden,
        Visible
    }
}
