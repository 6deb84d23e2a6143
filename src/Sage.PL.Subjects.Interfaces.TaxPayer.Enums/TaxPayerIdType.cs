/*
 * Names the kind of identifier that a TaxPayerId value holds.
 */
namespace Sage.PL.Subjects.Interfaces.TaxPayer.Enums
{
    public enum TaxPayerIdType
    {
        NIP,
        REGON,
        KRS
    }
}
