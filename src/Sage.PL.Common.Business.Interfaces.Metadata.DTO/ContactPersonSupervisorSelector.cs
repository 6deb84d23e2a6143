/*
 * Wraps the supervisor selector's form data: the chosen SupervisorId and an int SelectedRows
 * field.
 */
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Business.Interfaces.Metadata.DTO
{
    public class ContactPersonSupervisorSelector : MetadataDTOWrapper
    {
        public DataField<int> SupervisorId => Field<int>(nameof(SupervisorId));
        public DataField<int> SelectedRows => Field<int>(nameof(SelectedRows));
    }
}
