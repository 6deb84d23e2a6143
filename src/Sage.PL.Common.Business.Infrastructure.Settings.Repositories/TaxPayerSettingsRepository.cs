using System;
using Sage.PL.Common.Business.Interfaces.Settings.Enums;
using Sage.PL.Common.Business.Interfaces.Settings.Repositories;

namespace Sage.PL.Common.Business.Infrastructure.Settings.Repositories
{
    /// <summary>The register that fills data from a NIP, REGON or KRS: parameter TaxPayerDataProviderServices, KAS by default.</summary>
    public class TaxPayerSettingsRepository : ITaxPayerSettingsRepository
    {
        public TaxPayerDataProviderServiceType TaxPayerDataProviderServices
        {
            get
            {
                Enum.TryParse((string)ParametersRepository.Read(nameof(TaxPayerDataProviderServices)), out TaxPayerDataProviderServiceType type);
                return type;
            }
        }
    }
}
