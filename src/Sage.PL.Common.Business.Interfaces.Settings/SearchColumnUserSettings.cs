/*
 * Holds one search column's name and whether it is checked.
 */
namespace Sage.PL.Common.Business.Interfaces.Settings
{
    public class SearchColumnUserSettings
    {
        public string ColumnName { get; set; }
        public bool IsChecked { get; set; }
    }
}
