/*
 * Wraps the search filter form: its parse mode and the SearchFilters list. SearchFilter wraps one
 * row of that list and declares no fields of its own.
 */
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Business.Interfaces.Metadata.DTO
{
    public class SearchFilterForm : MetadataDTOWrapper
    {
        public DataField<string> SearchPanelParseMode => Field<string>(nameof(SearchPanelParseMode));
        public DataList SearchFilters => List(nameof(SearchFilters));
    }

    /// <summary>A row of SearchFilters.</summary>
    public class SearchFilter : MetadataDTOWrapper
    {
    }
}
