/*
 * Pairs an identifier value with its kind; both are set in the constructor and are read-only
 * afterwards.
 */
using Sage.PL.Subjects.Interfaces.TaxPayer.Enums;

namespace Sage.PL.Subjects.Interfaces.TaxPayer.DTO
{
    public class TaxPayerId
    {
        public TaxPayerId(TaxPayerIdType type, string value)
        {
            Type = type;
            Value = value;
        }

        public TaxPayerIdType Type { get; }
        public string Value { get; }
    }
}
