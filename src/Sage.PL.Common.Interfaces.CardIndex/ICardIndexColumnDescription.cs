/*
 * Describes one column: header text, column-chooser visibility, a custom-field flag and a
 * nullable, settable search-panel flag.
 */
namespace Sage.PL.Common.Interfaces.CardIndex
{
    public interface ICardIndexColumnDescription
    {
        bool ShowInColumnChooser { get; }
        string HeaderText { get; }
        bool IsCustomField { get; }
        bool? IncludeInSerachPanel { get; set; }
    }
}
