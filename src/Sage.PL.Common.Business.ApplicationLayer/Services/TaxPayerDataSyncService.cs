/*
 * Fills a DTO with taxpayer data fetched for a NIP, KRS or REGON key. DataSync infers the
 * identifier type from the key's shape, while the ByNip, ByKrs and ByRegon methods fix it. Every
 * path returns false for an empty key or when nothing is found. The settings choose between
 * GetContractorDataFromGUS and the taxpayer registry.
 */
using System;
using Sage.PL.Common.Business.Interfaces.Services;
using Sage.PL.Common.Business.Interfaces.Settings.Enums;
using Sage.PL.Common.Business.Interfaces.Settings.Repositories;
using Sage.PL.Subjects.Interfaces.Contractors.Services;
using Sage.PL.Subjects.Interfaces.TaxPayer.DTO;
using Sage.PL.Subjects.Interfaces.TaxPayer.Enums;
using Sage.PL.Common.Metadata.API.Services;

namespace Sage.PL.Common.Business.ApplicationLayer.Services
{
	public class TaxPayerDataSyncService<TDto> : ITaxPayerDataSyncService<TDto>
		where TDto : IComplexTypeWrapper
	{
		private readonly ITaxPayerSettingsRepository _taxPayerSettingsRepository;
		private readonly IContractorsSynchronizationService _contractorsSynchronizationService;

		private const string KrsPrefix = "0000";
		private const int KrsLength = 10;
		private const int RegonLength = 9;
		private const int NipLength = 10;

		public TaxPayerDataSyncService(
			ITaxPayerSettingsRepository taxPayerSettingsRepository,
			IContractorsSynchronizationService contractorsSynchronizationService)
		{
			_taxPayerSettingsRepository = taxPayerSettingsRepository;
			_contractorsSynchronizationService = contractorsSynchronizationService;
		}

		/// <summary>
		/// Rules in order: ten characters starting with 0000 is KRS, nine is REGON, otherwise ten
		/// after removing hyphens is NIP, else null. For example, 123-456-78-90 becomes 1234567890
		/// and is NIP, and 0000123456 is KRS. The stripped form serves only this length test.
		/// </summary>
		private TaxPayerIdType? GetTaxPayerIdType(string value)
		{
			var type = (TaxPayerIdType?)null;

			if (value.Length == KrsLength && value.StartsWith(KrsPrefix))
			{
				type = TaxPayerIdType.KRS;
			}
			else if (value.Length == RegonLength)
			{
				type = TaxPayerIdType.REGON;
			}
			else
			{
				value = value.Replace("-", "");

				if (value.Length == NipLength)
				{
					type = TaxPayerIdType.NIP;
				}
			}

			return type;
		}

		private TaxPayerDataDTO GetSearchData(TaxPayerIdType type, string key)
		{
			var taxPayerId = new TaxPayerId(type, key);

			// RegonAPI selects the GUS lookup; any other provider uses the registry, dated with
			// local time. A null result becomes null, so the caller reports false.
			var synchronizationResult = _taxPayerSettingsRepository.TaxPayerDataProviderServices == TaxPayerDataProviderServiceType.RegonAPI
				? _contractorsSynchronizationService.GetContractorDataFromGUS(taxPayerId)
				: _contractorsSynchronizationService.GetContractorDataFromTaxPayerRegistry(taxPayerId, DateTime.Now);

			if (synchronizationResult == null)
			{
				return null;
			}

			return synchronizationResult.ResultData;
		}

		/// <summary>
		/// dto is dynamic, so CopyFrom is bound at run time, and a TDto without a matching CopyFrom
		/// fails only once a result is found.
		/// </summary>
		private bool SearchAndApply(dynamic dto, string key, TaxPayerIdType type)
		{
			var searchResult = GetSearchData(type, key);

			if (searchResult != null)
			{
				dto.CopyFrom(searchResult);
				return true;
			}

			return false;
		}

		public bool DataSync(TDto dto, string key)
		{
			if (!string.IsNullOrEmpty(key))
			{
				var result = GetTaxPayerIdType(key);

				if (result.HasValue)
				{
					return SearchAndApply(dto, key, result.Value);
				}
			}

			return false;
		}

		public bool DataSyncByNip(TDto dto, string key)
		{
			if (!string.IsNullOrEmpty(key))
			{
				return SearchAndApply(dto, key, TaxPayerIdType.NIP);
			}

			return false;
		}

		public bool DataSyncByKrs(TDto dto, string key)
		{
			if (!string.IsNullOrEmpty(key))
			{
				return SearchAndApply(dto, key, TaxPayerIdType.KRS);
			}

			return false;
		}

		public bool DataSyncByRegon(TDto dto, string key)
		{
			if (!string.IsNullOrEmpty(key))
			{
				return SearchAndApply(dto, key, TaxPayerIdType.REGON);
			}

			return false;
		}
	}
}
