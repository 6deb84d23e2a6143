/*
 * Names the supplier of tax payer data that the settings select: AIR_KAS or RegonAPI.
 */
namespace Sage.PL.Common.Business.Interfaces.Settings.Enums
{
    public enum TaxPayerDataProviderServiceType
    {
        AIR_KAS,
        RegonAPI
    }
}
