/*
 * Wraps the marker selection form data: the chosen marker text and an int SelectedRows field.
 */
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Business.Interfaces.Metadata.DTO
{
    public class MarkerSelection : MetadataDTOWrapper
    {
        public DataField<string> Marker => Field<string>(nameof(Marker));
        public DataField<int> SelectedRows => Field<int>(nameof(SelectedRows));
    }
}
