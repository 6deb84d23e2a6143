/*
 * Exposes only the BankAccounts list of the contractor form data.
 */
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Business.Interfaces.Metadata.DTO
{
    public class Contractor : MetadataDTOWrapper
    {
        public DataList BankAccounts => List(nameof(BankAccounts));
    }
}
