/*
 * Wraps one bank account row of form data, each property being a typed field looked up by its own
 * name. The row holds the account number, bank, SWIFT/BIC, whether the account is in the tax payer
 * registry and with what status, and a verification date, which may be null.
 */
using System;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Business.Interfaces.Metadata.DTO
{
    public class BankAccount : MetadataDTOWrapper
    {
        public DataField<string> AccountNo => Field<string>(nameof(AccountNo));
        public DataField<string> BankName => Field<string>(nameof(BankName));
        public DataField<string> SwiftBicNumber => Field<string>(nameof(SwiftBicNumber));
        public DataField<bool> IsInTaxPayerRegistry => Field<bool>(nameof(IsInTaxPayerRegistry));
        public DataField<string> IsInTaxPayerRegistryStatus => Field<string>(nameof(IsInTaxPayerRegistryStatus));
        public DataField<DateTime?> VerificationDate => Field<DateTime?>(nameof(VerificationDate));
    }
}
