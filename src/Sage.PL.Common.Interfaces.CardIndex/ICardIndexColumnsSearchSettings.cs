/*
 * Pairs a columns definition with a settable search-panel parse mode string.
 */
namespace Sage.PL.Common.Interfaces.CardIndex
{
    public interface ICardIndexColumnsSearchSettings
    {
        ICardIndexColumnsDefinition ColumnsDefinition { get; }
        string SearchPanelParseMode { get; set; }
    }
}
