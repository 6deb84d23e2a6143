// Stand-in for the GUS (REGON) and KAS (tax payer register) services behind IContractorsSynchronizationService:
// in-memory registers of tax payers that the caller fills, looked up by NIP, REGON or KRS; unknown ids give no data.
using System;
using System.Collections.Generic;
using System.Linq;
using Sage.PL.Subjects.Interfaces.Contractors.Services;
using Sage.PL.Subjects.Interfaces.TaxPayer.DTO;
using Sage.PL.Subjects.Interfaces.TaxPayer.Enums;

namespace Stubs
{
    public class TaxPayerRegisterStub : IContractorsSynchronizationService
    {
        public List<TaxPayerDataDTO> Gus { get; } = new List<TaxPayerDataDTO>();
        public List<TaxPayerDataDTO> Kas { get; } = new List<TaxPayerDataDTO>();

        public ContractorSynchronizationResult GetContractorDataFromGUS(TaxPayerId taxPayerId) => Find(Gus, taxPayerId);

        public ContractorSynchronizationResult GetContractorDataFromTaxPayerRegistry(TaxPayerId taxPayerId, DateTime date) => Find(Kas, taxPayerId);

        private static ContractorSynchronizationResult Find(List<TaxPayerDataDTO> register, TaxPayerId id)
        {
            var key = id.Value.Replace("-", "").Trim();
            return new ContractorSynchronizationResult
            {
                ResultData = register.FirstOrDefault(t => key == (id.Type == TaxPayerIdType.NIP ? t.Nip : id.Type == TaxPayerIdType.REGON ? t.Regon : t.Krs))
            };
        }
    }
}
