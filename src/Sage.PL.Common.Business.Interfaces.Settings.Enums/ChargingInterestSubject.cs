/*
 * Tells whether interest is charged on receivables or on liabilities.
 */
namespace Sage.PL.Common.Business.Interfaces.Settings.Enums
{
    public enum ChargingInterestSubject
    {
        Receivables,
        Liabilities
    }
}
