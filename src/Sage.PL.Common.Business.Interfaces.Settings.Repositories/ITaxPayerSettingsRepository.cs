/*
 * Declares reading which supplier of tax payer data the settings select.
 */
using Sage.PL.Common.Business.Interfaces.Settings.Enums;

namespace Sage.PL.Common.Business.Interfaces.Settings.Repositories
{
    public interface ITaxPayerSettingsRepository
    {
        TaxPayerDataProviderServiceType TaxPayerDataProviderServices { get; }
    }
}
