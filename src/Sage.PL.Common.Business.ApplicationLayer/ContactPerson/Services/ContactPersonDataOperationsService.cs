/*
 * Handles the built-in operations of a contact-person form. It lists which operations exist for
 * three data paths: the person root, its contact-details list and its contractor id. It also
 * answers whether each operation may run, and runs it. Every call rebuilds the contact-person DTO
 * from the operation arguments through the DTO factory and dispatches on the operation name. Most
 * branches then hand the modified DTO back to the factory to build the result. Field changes are
 * routed by matching the event's field path against DTO fields: a contractor id repopulates the
 * person, contact-detail column edits rewrite the affected row, and a tax-number edit triggers a
 * registry lookup.
 */
using Sage.PL.Common.Business.Interfaces.Metadata.DTO;
using Sage.PL.Common.Business.Interfaces.Services;
using Sage.PL.Common.Business.Interfaces.Settings.Enums;
using Sage.PL.Common.Business.Interfaces.Settings.Repositories;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Enums;
using Sage.PL.Common.Metadata.API.Extensions;
using Sage.PL.Common.Metadata.API.Repositories;
using Sage.PL.Common.Metadata.API.Services;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.Tools;
using Symfonia.Common.Subjects.Contacts;
using System.Collections.Generic;
using System.Linq;

namespace Sage.PL.Common.Business.ApplicationLayer.ContactPerson.Services
{
    public class ContactPersonDataOperationsService : IDataOperationsService
    {
        /// <summary>
        /// These paths are compared to the incoming path by plain string equality in GetOperations,
        /// so operations are offered only for an exact match.
        /// </summary>
        private static readonly string ContactPersonDataXPath = XPathExtensions.JoinWithRoot("ContactPerson");
        private static readonly string ContactDetailsDataXPath = XPathExtensions.JoinWithRoot("ContactPerson", "ContactDetails");
        private static readonly string ContactContractorDataXPath = XPathExtensions.JoinWithRoot("ContactPerson", "ContractorId");

        /// <summary>
        /// This is the parameter name that ExecuteSearchData reads; the tax-number lookup runs only
        /// when this parameter is present and true.
        /// </summary>
        private const string IsDataInputMode = "IsDataInputMode";

        private readonly IMetadataDTOFactory _metadataDTOFactory;
        private readonly IMetadataFormOpener _metadataFormOpener;
        private readonly IParametersRepository _parametersRepository;
        private readonly ITaxPayerDataSyncService<Interfaces.Metadata.DTO.ContactPerson> _taxPayerDataSyncService;
        private readonly ITaxPayerSettingsRepository _taxPayerSettingsRepository;
        private readonly ISchedulerActivityOpenerService _schedulerActivityOpenerService;

        public ContactPersonDataOperationsService(
            IMetadataDTOFactory metadataDTOFactory,
            IMetadataFormOpener metadataFormOpener,
            IParametersRepository parametersRepository,
            ITaxPayerDataSyncService<Interfaces.Metadata.DTO.ContactPerson> taxPayerDataSyncService,
            ITaxPayerSettingsRepository taxPayerSettingsRepository,
            ISchedulerActivityOpenerService schedulerActivityOpenerService
        )
        {
            _metadataDTOFactory = metadataDTOFactory;
            _metadataFormOpener = metadataFormOpener;
            _parametersRepository = parametersRepository;
            _taxPayerDataSyncService = taxPayerDataSyncService;
            _taxPayerSettingsRepository = taxPayerSettingsRepository;
            _schedulerActivityOpenerService = schedulerActivityOpenerService;
        }

        /// <summary>
        /// This gate is checked before ExecuteOperation. Validation and AddContractor depend on
        /// IsEdited, which defaults to false when absent, and AddContractor also needs no linked
        /// contractor. Initialize, AddItemToList, AddSchedulerActivity and ShowContractorDetails
        /// are always allowed.
        /// </summary>
        public OperationResult CanExecuteOperation(ExecuteOperationArgs operationArgs)
        {
            var isEdited = operationArgs.GetParam("IsEdited", false);

            var dto = _metadataDTOFactory.Create<Interfaces.Metadata.DTO.ContactPerson>(operationArgs);

            switch (operationArgs.OperationName)
            {
                case "ValueChanged":
                    return CanExecuteValueChanged(operationArgs);
                case "Validation":
                    return new OperationResult(operationArgs, isEdited);
                case "AddContractor":
                    return new OperationResult(operationArgs, isEdited && !dto.HasContractor);
                case "Initialize":
                case "AddItemToList":
                case "AddSchedulerActivity":
                case "ShowContractorDetails":
                    return new OperationResult(operationArgs, true);
                default:
                    return ExecuteOperationNotImplemented(operationArgs);
            }
        }

        /// <summary>
        /// The names handled here must stay in step with GetOperations and CanExecuteOperation, or
        /// an advertised operation falls into the not-implemented branch.
        /// </summary>
        public OperationResult ExecuteOperation(ExecuteOperationArgs operationArgs)
        {
            var dto = _metadataDTOFactory.Create<Interfaces.Metadata.DTO.ContactPerson>(operationArgs);

            switch (operationArgs.OperationName)
            {
                case "ValueChanged":
                    return ExecuteValueChanged(dto, operationArgs);
                case "Validation":
                    return ExecuteValidation(dto, operationArgs);
                case "AddContractor":
                    return ExecuteAddContractor(dto, operationArgs);
                case "AddSchedulerActivity":
                    return ExecuteAddSchedulerActivity(dto, operationArgs);
                case "ShowContractorDetails":
                    return ExecuteShowContractorDetails(dto, operationArgs);
                case "AddItemToList":
                    return ExecuteAddItemToList(dto, operationArgs);
                case "Initialize":
                    return ExecuteInitialize(dto, operationArgs);
                default:
                    return ExecuteOperationNotImplemented(operationArgs);
            }
        }

        /// <summary>
        /// CRUD names yield null without a lookup; other names are searched among the operations
        /// declared for the path.
        /// </summary>
        public DataOperation GetOperation(string dataXPath, string operationName)
        {
            if (CRUDOperations.IsCRUD(operationName))
            {
                return null;
            }

            var operations = GetOperations(dataXPath);
            return operations.GetOperationByName(operationName);
        }

        public IList<DataOperation> GetOperations(string dataXPath)
        {
            // Initialize gets ExecutionPriority -100 while the other root operations keep the
            // default.
            if (dataXPath == ContactPersonDataXPath)
            {
                return new List<DataOperation>()
                {
                    new DataOperation(dataXPath, "ValueChanged", "BuildIn"),
                    new DataOperation(dataXPath, "Validation", "BuildIn"),
                    new DataOperation(dataXPath, "AddContractor", "BuildIn"),
                    new DataOperation(dataXPath, "AddSchedulerActivity", "BuildIn"),
                    new DataOperation(dataXPath, "Initialize", "BuildIn")
                    {
                        ExecutionPriority = -100
                    }
                };
            }

            if (dataXPath == ContactDetailsDataXPath)
            {
                return new List<DataOperation>()
                {
                    new DataOperation(dataXPath, "ValueChanged", "BuildIn"),
                    new DataOperation(dataXPath, "AddItemToList", "BuildIn")
                    {
                        ExecutionPriority = -100
                    }
                };
            }

            // The contractor id field offers only ShowContractorDetails, marked with the browser
            // link type.
            if (dataXPath == ContactContractorDataXPath)
            {
                return new List<DataOperation>()
                {
                    new DataOperation(dataXPath, "ShowContractorDetails", "BuildIn")
                    {
                        LinkType = App.Interfaces.Enums.LinkType.Browser
                    }
                };
            }

            // Any other path has no operations and gets an empty list rather than null.
            return new List<DataOperation>();
        }

        /// <summary>
        /// A new array holding the three handled paths is built on each read.
        /// </summary>
        public static IList<string> DataXPaths => new string[]
        {
            ContactPersonDataXPath,
            ContactDetailsDataXPath,
            ContactContractorDataXPath
        };

        private OperationResult ExecuteOperationNotImplemented(ExecuteOperationArgs operationArgs)
        {
            return new OperationResult(
               operationArgs,
               $"Operacja '{operationArgs.OperationName}' dla danych '{operationArgs.DataXPath}' nie jest zaimplementowana",
               MessageSeverity.Critical);
        }

        /// <summary>
        /// Refuses the change when the form is not being edited. Otherwise it flags IsLongOperation
        /// when the changed field is the contractor id or the tax number. These are the two changes
        /// that ExecuteValueChanged answers by loading outside data, through PopulateFromContractor
        /// or the tax-payer sync.
        /// </summary>
        private OperationResult CanExecuteValueChanged(ExecuteOperationArgs operationArgs)
        {
            var isEdited = operationArgs.GetParam("IsEdited", false);
            if (!isEdited)
            {
                return new OperationResult(operationArgs, false);
            }

            var eventParams = operationArgs.GetParam<ExecuteEventOperationParams>("EventParams");
            var dto = _metadataDTOFactory.Create<Interfaces.Metadata.DTO.ContactPerson>(operationArgs);

            var isLongOperation = dto.ContractorId.IsField(eventParams.FieldPath)
                || dto.Nip.IsField(eventParams.FieldPath);

            var properties = new Dictionary<string, object>
            {
                { "IsLongOperation", isLongOperation }
            };

            return new OperationResult(operationArgs, true, properties);
        }

        /// <summary>
        /// Tests the changed field in a fixed order: contractor id, then the contact-detail Type,
        /// DocumentTypes and IsDefault columns, then the tax number. The first branch that finds
        /// its row returns. When nothing matches, an empty result is returned without the DTO.
        /// </summary>
        private OperationResult ExecuteValueChanged(
            Interfaces.Metadata.DTO.ContactPerson dto,
            ExecuteOperationArgs operationArgs)
        {
            var eventParams = operationArgs.GetParam<ExecuteEventOperationParams>("EventParams");

            if (dto.ContractorId.IsField(eventParams.FieldPath))
            {
                // NewValue is read as a nullable int, so a value of any other kind reaches
                // PopulateFromContractor as null.
                var id = eventParams.NewValue as int?;
                dto.PopulateFromContractor(id);

                return _metadataDTOFactory.GetResult(dto, operationArgs);
            }

            // The first row is used only to test which column the path names; the edited row
            // itself is then found from the path. With an empty list, all three column branches
            // are skipped.
            var item = dto.ContactDetails.Get<Interfaces.Metadata.DTO.ContactDetail>(0);
            if (item != null)
            {
                if (item.Type.IsField(eventParams.FieldPath, true))
                {
                    var contactDetail = dto.ContactDetails.GetRowByPath<Interfaces.Metadata.DTO.ContactDetail>(eventParams.FieldPath);
                    if (contactDetail != null)
                    {
                        // NewValue is cast straight to CMType here, so it must hold the new type
                        // as a number.
                        var useImportedDefaultType =
                            dto.GetDefaultFromType((Interfaces.Metadata.DTO.ContactDetail.CMType)eventParams.NewValue, contactDetail);

                        // Any int type other than Email clears the row's document types; a non-int
                        // NewValue leaves them as they are.
                        switch (eventParams.NewValue)
                        {
                            case int type when type != (int)Interfaces.Metadata.DTO.ContactDetail.CMType.Email:
                                contactDetail.DocumentTypes.Value = string.Empty;
                                break;
                        }

                        contactDetail.TypeIcon.Value = eventParams.NewValue.ToString();
                        // The row becomes the default unless GetDefaultFromType returned true.
                        contactDetail.IsDefault.Value = !useImportedDefaultType;

                        dto.ContactDetails.SetModified();

                        return _metadataDTOFactory.GetResult(dto, operationArgs);
                    }
                }

                if (item.DocumentTypes.IsField(eventParams.FieldPath, true))
                {
                    // Only a non-empty string is handled. An empty or non-string value falls
                    // through to the later checks and, failing those, to the empty result.
                    if (eventParams.NewValue is string types && !string.IsNullOrEmpty(types))
                    {
                        var contactDetail = dto.ContactDetails.GetRowByPath<Interfaces.Metadata.DTO.ContactDetail>(eventParams.FieldPath);
                        if (contactDetail != null)
                        {
                            var typesIds = ((List<object>)ListSerializationHelper.ToList(types, true)).ToList();

                            // When the list holds more than one id and one of them equals 1, the
                            // selection collapses to 1 alone. For example, a parsed list of 1 and
                            // 3 is rewritten to just 1, while 3 and 4, or 1 alone, stay unchanged
                            // and only the result is rebuilt.
                            if (typesIds.Count > 1 && typesIds.Contains(1))
                            {
                                typesIds = new List<object> { 1 };
                                types = ListSerializationHelper.ToString(typesIds);
                                contactDetail.DocumentTypes.Value = types;

                                dto.ContactDetails.SetModified();
                            }

                            return _metadataDTOFactory.GetResult(dto, operationArgs);
                        }
                    }
                }

                if(item.IsDefault.IsField(eventParams.FieldPath, true))
                {
                    var contactDetail = dto.ContactDetails.GetRowByPath<Interfaces.Metadata.DTO.ContactDetail>(eventParams.FieldPath);
                    if (contactDetail != null)
                    {
                        // Only a change to true calls ClearDefault with this row and marks the
                        // list modified; a change to false just rebuilds the result. The cast
                        // requires NewValue to carry a bool.
                        if ((bool)eventParams.NewValue)
                        {
                            dto.ClearDefault(contactDetail);

                            dto.ContactDetails.SetModified();
                        }

                        return _metadataDTOFactory.GetResult(dto, operationArgs);
                    }
                }
            }

            if (dto.Nip.IsField(eventParams.FieldPath))
            {
                return ExecuteSearchData(dto, operationArgs);
            }

            return new OperationResult(operationArgs);
        }

        /// <summary>
        /// Runs the DTO's own Validate, then adds three checks. At least one of first name,
        /// surname, company name or a linked contractor must be present, every Email-type row must
        /// hold a well-formed address, and no single comma-separated tag may exceed 100 characters.
        /// Errors are attached to the DTO or its fields and travel back in the factory result.
        /// </summary>
        private OperationResult ExecuteValidation(Interfaces.Metadata.DTO.ContactPerson dto, ExecuteOperationArgs operationArgs)
        {
            dto.Validate();

            if (string.IsNullOrEmpty(dto.FirstName.Value)
                && string.IsNullOrEmpty(dto.SurName.Value)
                && string.IsNullOrEmpty(dto.Name.Value)
                && !dto.HasContractor)
            {
                dto.AddError("Wypełnij co najmniej jedno pole: Imię, Nazwisko, Nazwa firmy, Kontrahent.");
            }

            AreEmailsValid(dto);
            CheckTagsLength(dto);

            return _metadataDTOFactory.GetResult(dto, operationArgs);
        }

        private void CheckTagsLength(Interfaces.Metadata.DTO.ContactPerson dto)
        {
            // The total length is checked first because a string of at most 100 characters cannot
            // contain a longer tag. Only the first offending tag is reported; for example, a short
            // tag followed by a 120-character tag reports the long one.
            if (!string.IsNullOrEmpty(dto.Tags.Value) && dto.Tags.Value.Length > 100)
            {
                var firstOrDefault = dto.Tags.Value.Split(
                    new char[] { ',' }).FirstOrDefault(a => a.Length > 100);
                if (!string.IsNullOrEmpty(firstOrDefault))
                {
                    dto.Tags.AddError($"Długość jednego z tagów przekracza 100 znaków: {firstOrDefault}");
                }
            }
        }

        private bool AreEmailsValid(Interfaces.Metadata.DTO.ContactPerson dto)
        {
            var allOk = true;

            // Only rows whose Type equals Email are checked, and each bad Content gets its own
            // error. The returned flag is false when any row failed.
            foreach (var item in dto.ContactDetails.GetItems<Interfaces.Metadata.DTO.ContactDetail>()
                .Where(x => x.Type.Value == (int)Interfaces.Metadata.DTO.ContactDetail.CMType.Email))
            {
                if (!FEmails.IsEmailValid(item.Content.Value))
                {
                    allOk = false;
                    item.Content.AddError($"Nieprawidłowy format adresu e-mail: '{item.Content.Value}'.");
                }
            }

            return allOk;
        }

        /// <summary>
        /// Cuts the company name to the configured maximum contractor shortcut length; for example,
        /// a 30-character name with a limit of 20 keeps its first 20 characters. Name must be
        /// non-null, which ExecuteAddContractor ensures by its empty check.
        /// </summary>
        private string GetShortcut(Interfaces.Metadata.DTO.ContactPerson dto)
        {
            var maxShortcutLength = _parametersRepository.MaxContractorShortcutLength();
            var result = dto.Name.Value;
            if (result.Length > maxShortcutLength)
            {
                result = result.Substring(0, maxShortcutLength);
            }
            return result;
        }

        /// <summary>
        /// Does nothing when a positive contractor id is already set, and returns an error when the
        /// company name is empty. Otherwise it creates the contractor with a shortcut from
        /// GetShortcut, stores the new id on the person and opens the contractor's edit form before
        /// returning the updated DTO.
        /// </summary>
        private OperationResult ExecuteAddContractor(Interfaces.Metadata.DTO.ContactPerson dto, ExecuteOperationArgs operationArgs)
        {
            if (dto.ContractorId.Value > 0)
                return new OperationResult(operationArgs);

            if (string.IsNullOrEmpty(dto.Name.Value))
                return Result.Error(
                    operationArgs,
                    "Nazwa kontrahenta nie może być pusta, należy wypełnić pole 'Nazwa firmy'."
                );

            var resultCreate = dto.CreateContractor(GetShortcut(dto), out int? newContractorId);
            if (resultCreate.IsError)
            {
                // On failure, a critical heading message is put ahead of the creation errors and
                // the contractor id stays unset.
                resultCreate.Messages.Insert(
                    0,
                    new DataFieldMessage("Błąd tworzenia nowego kontrahenta:", "", MessageSeverity.Critical));
                return resultCreate;
            }

            dto.ContractorId.Value = newContractorId;
            // Reading newContractorId.Value relies on a successful CreateContractor supplying an
            // id.
            _metadataFormOpener.CardIndexEditForm(newContractorId.Value, "Contractor", "KH", operationArgs);

            return _metadataDTOFactory.GetResult(dto, operationArgs);
        }

        private OperationResult ExecuteAddSchedulerActivity(Interfaces.Metadata.DTO.ContactPerson dto, ExecuteOperationArgs operationArgs)
        {
            // Opens the scheduler with a one-element list holding this person's id.
            _schedulerActivityOpenerService.OpenSchedulerActivity(new List<int> { dto.Id.Value });

            return new OperationResult(operationArgs);
        }

        private OperationResult ExecuteShowContractorDetails(Interfaces.Metadata.DTO.ContactPerson dto, ExecuteOperationArgs operationArgs)
        {
            // Without a linked contractor, nothing opens and an empty result is returned.
            if (dto.HasContractor)
            {
                _metadataFormOpener.CardIndexViewForm(dto.ContractorId.Value.Value, "Contractor", "KH", operationArgs);
            }

            return new OperationResult(operationArgs);
        }

        /// <summary>
        /// Adds one contact-detail row after the last existing row, and does nothing when the list
        /// is empty. The new row takes the lowest type value from 1 to 6 not yet used, or 1 when
        /// all six are taken. For example, with types 1, 2 and 4 present, the new row gets type 3.
        /// </summary>
        private OperationResult ExecuteAddItemToList(Interfaces.Metadata.DTO.ContactPerson dto, ExecuteOperationArgs operationArgs)
        {
            int contactDetailsCount = dto.ContactDetails.Count;
            if (contactDetailsCount <= 0)
            {
                return new OperationResult(operationArgs);
            }
            var typeValues = dto.ContactDetails.GetItems<int>(nameof(Interfaces.Metadata.DTO.ContactDetail.Type));
            var types = Enumerable.Range(1, 6).ToList(); // 1 do 6
            var diffValues = types.Except(typeValues);
            // Except yields unused values in ascending order. FirstOrDefault over the int? cast
            // gives null when none are left, and the ?? turns that into 1.
            var nextType = (Interfaces.Metadata.DTO.ContactDetail.CMType)(diffValues?.Cast<int?>().FirstOrDefault() ?? 1);
            var lastContactDetailItem = dto.ContactDetails.Get<Interfaces.Metadata.DTO.ContactDetail>(contactDetailsCount - 1);

            dto.AddContactDetail(nextType, "", null, lastContactDetailItem);
            dto.ContactDetails.SetModified();

            return _metadataDTOFactory.GetResult(dto, operationArgs);
        }

        /// <summary>
        /// Looks up the trimmed tax number only in data input mode. A successful DataSync returns
        /// the refreshed DTO. A miss returns a warning naming the registry that matches the
        /// configured provider setting. Outside input mode, or with a blank number, an empty result
        /// is returned.
        /// </summary>
        private OperationResult ExecuteSearchData(Interfaces.Metadata.DTO.ContactPerson dto, ExecuteOperationArgs operationArgs)
        {
            if (operationArgs.TryGetParam<bool?>(IsDataInputMode, out var isDataInputMode) && isDataInputMode == true)
            {
                var nip = dto.Nip.Value?.Trim();
                if (!string.IsNullOrEmpty(nip))
                {
                    if (_taxPayerDataSyncService.DataSync(dto, nip))
                    {
                        return _metadataDTOFactory.GetResult(dto, operationArgs);
                    }

                    var messageRegistryProvider = _taxPayerSettingsRepository.TaxPayerDataProviderServices == TaxPayerDataProviderServiceType.AIR_KAS
                        ? "w rejestrze podatników KAS" : "w bazie GUS";
                    return Result.Warning(operationArgs, $"Nie znaleziono danych kontaktu {messageRegistryProvider}.");
                }
            }

            return new OperationResult(operationArgs);
        }

        /// <summary>
        /// When the arguments carry ContractorId, the id is set and the person is filled from that
        /// contractor; otherwise the DTO is returned as built. The cast expects the parameter to be
        /// an int or null.
        /// </summary>
        private OperationResult ExecuteInitialize(Interfaces.Metadata.DTO.ContactPerson dto, ExecuteOperationArgs operationArgs)
        {
            var contractorId = (int?)operationArgs.GetParam("ContractorId");
            if (contractorId.HasValue)
            {
                dto.ContractorId.Value = contractorId;
                dto.PopulateFromContractor(contractorId);
            }

            return _metadataDTOFactory.GetResult(dto, operationArgs);
        }
    }
}
