/*
 * Reacts to edits of a contractor's bank account rows. When an account number changes, it asks for
 * confirmation if the account had been verified in the taxpayer register, then fills bank name and
 * SWIFT/BIC from the new number and resets the verification data. Only ValueChanged on a data path
 * ending in BankAccounts is served; CanExecuteOperation and ExecuteOperation apply the same two
 * checks and answer everything else with an error result. ExecuteValueChanged narrows the event to
 * the account number before AccountNoChanged rebuilds the Contractor DTO, edits the row and
 * returns it through the factory.
 */
using System;
using System.Collections.Generic;
using Sage.PL.Common.Business.Interfaces.Metadata.DTO;
using Sage.PL.Common.Metadata.API;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Enums;
using Sage.PL.Common.Metadata.API.Extensions;
using Sage.PL.Common.Metadata.API.Services;
using Symfonia.Common.Subjects.BankingInfos;

namespace Sage.PL.Common.Business.ApplicationLayer.BankAccounts.Services
{
	public class BankAccountsDataOperationsServiceWithGui: IDataOperationsService
	{
		private readonly IMetadataDTOFactory _metadataDTOFactory;
		private readonly IPopupUIService _popupUIService;

		public BankAccountsDataOperationsServiceWithGui(IMetadataDTOFactory metadataDTOFactory, IPopupUIService popupUIService)
		{
			_metadataDTOFactory = metadataDTOFactory;
			_popupUIService = popupUIService;
		}

		public OperationResult CanExecuteOperation(ExecuteOperationArgs operationArgs)
		{
			if (!operationArgs.DataXPath.EndsWith("BankAccounts"))
			{
				return ExecuteOperationNotImplemented(operationArgs);
			}

			if (operationArgs.OperationName == "ValueChanged")
			{
				return new OperationResult(operationArgs, true);
			}

			return ExecuteOperationNotImplemented(operationArgs);
		}

		public OperationResult ExecuteOperation(ExecuteOperationArgs operationArgs)
		{
			if (!operationArgs.DataXPath.EndsWith("BankAccounts"))
			{
				return ExecuteOperationNotImplemented(operationArgs);
			}

			if (operationArgs.OperationName == "ValueChanged")
			{
				return ExecuteValueChanged(operationArgs);
			}

			return ExecuteOperationNotImplemented(operationArgs);
		}

		private OperationResult ExecuteValueChanged(ExecuteOperationArgs operationArgs)
		{
			// An absent EventParams entry, or one of another type (the as cast gives null), ends
			// the operation with a plain result carrying no changes.
			ExecuteEventOperationParams eventParams = null;
			if (operationArgs.OperationParams.ContainsKey("EventParams"))
			{
				eventParams = operationArgs.OperationParams["EventParams"] as ExecuteEventOperationParams;
			}
			if (eventParams == null)
			{
				return new OperationResult(operationArgs);
			}

			// The comparison is ordinal and case-sensitive, so only the exact field name
			// BankAccounts goes on. Edits to other fields of the row are ignored unless the path
			// ends with AccountNo.
			if(!String.Equals(eventParams.FieldName, "BankAccounts"))
			{
				return new OperationResult(operationArgs);
			}

			if (eventParams.FieldPath.EndsWith("AccountNo"))
			{
				return AccountNoChanged(operationArgs, eventParams);
			}
			return new OperationResult(operationArgs);
		}

		public IList<DataOperation> GetOperations(string dataXPath)
		{
			var operations = new List<DataOperation>();
			operations.AddRange(new List<DataOperation>
			{
				new DataOperation(dataXPath, "ValueChanged", "BuildIn"),
			});
			return operations;
		}

		private OperationResult AccountNoChanged(ExecuteOperationArgs operationArgs, ExecuteEventOperationParams eventParams)
		{
			var contractorDto = _metadataDTOFactory.Create<Contractor>(operationArgs, true);

			var fieldPath = eventParams.FieldPath;
			var bankAccount = contractorDto.BankAccounts.GetRowByPath<BankAccount>(fieldPath);

			// The question appears only for rows already marked as present in the register,
			// because the && stops before ShowQuestion otherwise. Answering No puts the previous
			// number back and returns at once, so bank name, SWIFT and verification fields stay as
			// they were.
			if (bankAccount.IsInTaxPayerRegistry.Value &&
			    _popupUIService.ShowQuestion(
				    "Zmiana numeru rachunku spowoduje usunięcie informacji o statusie weryfikacji w Rejestrze podatników. Czy chcesz kontynuować?") == Common.Interfaces.MessageResult.No)
			{
				bankAccount.AccountNo.Value = eventParams.OldValue as String;
				return _metadataDTOFactory.GetResult(contractorDto, operationArgs);
			}

			// Any accepted change, including one on an unverified row, clears the register flag,
			// sets the status to Unknown, empties the verification date and marks the row
			// modified.
			ExecuteGetBankNameFromAccountNo(bankAccount, eventParams.NewValue as String, fieldPath);
			bankAccount.IsInTaxPayerRegistry.Value = false;
			bankAccount.IsInTaxPayerRegistryStatus.Value = TaxPayerRegistryStatus.Unknown.ToString();
			bankAccount.VerificationDate.Xml = "";
			bankAccount.SetModified();

			return _metadataDTOFactory.GetResult(contractorDto, operationArgs);
		}

		private void ExecuteGetBankNameFromAccountNo(BankAccount bankAccount, string newAccountNo, string fieldPath)
		{
			// Each lookup is applied only when it succeeds and returns a non-empty value.
			// Otherwise the row keeps its previous bank name or SWIFT/BIC, so an unrecognised
			// number leaves the earlier details in place.
			var bankNameResult = FBankingInfos.GetBankNameFromAccountNo(newAccountNo, out var bankName);
			var swiftBicResult = FBankingInfos.GetSwiftBicFromAccountNo(newAccountNo, out var swiftBic);

			if (bankNameResult.Success && !String.IsNullOrEmpty(bankName))
			{
				bankAccount.BankName.Value = bankName;
			}
			if (swiftBicResult.Success && !String.IsNullOrEmpty(swiftBic))
			{
				bankAccount.SwiftBicNumber.Value = swiftBic;
			}
		}

		public OperationResult ExecuteOperationNotImplemented(ExecuteOperationArgs operationArgs)
		{
			return new OperationResult(operationArgs,
			                           "Operacja '" + operationArgs.OperationName + "' dla danych '" +
			                           operationArgs.DataXPath + "' nie jest zaimplementowana", MessageSeverity.Error);
		}
				
		public static IList<string> GetDataXPathsFor(string dataXPath)
		{
			return new[]
			{
				XPathExtensions.JoinWithRoot(dataXPath, "BankAccounts"),
			};
		}

		public DataOperation GetOperation(string dataXPath, string operationName)
		{
			// CRUD operation names return null before the list lookup, even though GetOperations
			// never lists them.
			if (CRUDOperations.IsCRUD(operationName))
			{
				return null;
			}
			var result = GetOperations(dataXPath).GetOperationByName(operationName);

			return result;
		}
	}
}
