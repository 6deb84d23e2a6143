/*
 * Fetches contractor data for a tax payer identifier, either from GUS or from the tax payer
 * registry as of a given date. Each call gives a result carrying the fetched tax payer data.
 */
using System;
using Sage.PL.Subjects.Interfaces.TaxPayer.DTO;

namespace Sage.PL.Subjects.Interfaces.Contractors.Services
{
    /// <summary>The GUS (REGON) and KAS (tax payer register) services.</summary>
    public interface IContractorsSynchronizationService
    {
        ContractorSynchronizationResult GetContractorDataFromGUS(TaxPayerId taxPayerId);
        ContractorSynchronizationResult GetContractorDataFromTaxPayerRegistry(TaxPayerId taxPayerId, DateTime date);
    }

    public class ContractorSynchronizationResult
    {
        public TaxPayerDataDTO ResultData { get; set; }
    }
}
