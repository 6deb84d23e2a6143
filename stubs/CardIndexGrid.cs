// Stand-in for the host's card-index grid (ICardIndexColumnsSearchSettings, ICardIndexColumnsDefinition and
// its columns): a plain in-memory grid whose name, columns and search panel parse mode the caller sets.
using System.Collections.Generic;
using Sage.PL.Common.Interfaces.CardIndex;

namespace Stubs
{
    public class CardIndexGrid : ICardIndexColumnsSearchSettings, ICardIndexColumnsDefinition
    {
        public string DescriptionName { get; set; }
        public List<CardIndexColumn> Columns { get; } = new List<CardIndexColumn>();
        public IEnumerable<ICardIndexColumnDescription> ColumnDescriptions => Columns;
        public ICardIndexColumnsDefinition ColumnsDefinition => this;
        public string SearchPanelParseMode { get; set; }
    }

    public class CardIndexColumn : ICardIndexColumnDescription
    {
        public bool ShowInColumnChooser { get; set; } = true;
        public string HeaderText { get; set; }
        public bool IsCustomField { get; set; }
        public bool? IncludeInSerachPanel { get; set; }
    }
}
