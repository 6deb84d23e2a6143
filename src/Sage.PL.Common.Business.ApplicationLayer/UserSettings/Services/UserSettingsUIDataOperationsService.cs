/*
 * Data operations handler for user column-layout settings, offering "UpdateAs" (save under a name)
 * and "Delete" on data at the UserSettingsElement path. CanExecuteOperation and ExecuteOperation
 * dispatch on the operation name; any other name gets a result with a not-implemented message.
 * UpdateAs builds inline data and UI metadata for a single Name field and can extend it with a
 * grid's parameters panel. It then shows a popup whose validation rejects blank or predefined
 * names and saves the setting as last used. Delete refuses irremovable settings and those with no
 * user id, asks for confirmation, then removes the setting. Both turn any exception into a result
 * carrying its message.
 */
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Interfaces.Entities;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Extensions;
using Sage.PL.Common.Metadata.API.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Sage.PL.Common.Business.ApplicationLayer.UserSettings.Services
{
    public class UserSettingsUIDataOperationsService : IDataOperationsService
    {
        #region Private members

        private readonly ICommonLayoutSettingsService _commonLayoutSettingsService;
        private readonly IPopupUIService _popupUIService;
        private readonly IDataToValuesService _dataToValuesService;
        private readonly IXmlCreationService _xmlCreationService;
        private readonly IDataMetadataService _dataMetadataService;
        private readonly IMainUIMetadataService _mainUIMetadataService;

        #endregion

        public UserSettingsUIDataOperationsService(ICommonLayoutSettingsService commonLayoutSettingsService,
                                                   IPopupUIService popupUIService,
                                                   IDataToValuesService dataToValuesService,
                                                   IXmlCreationService xmlCreationService,
                                                   IDataMetadataService dataMetadataService,
                                                   IMainUIMetadataService mainUIMetadataService)
        {
            _commonLayoutSettingsService = commonLayoutSettingsService;
            _popupUIService = popupUIService;
            _dataToValuesService = dataToValuesService;
            _xmlCreationService = xmlCreationService;
            _dataMetadataService = dataMetadataService;
            _mainUIMetadataService = mainUIMetadataService;
        }

        #region Implementation of IDataOperationsService

        /// <summary>
        /// Only the name is checked; both supported operations are allowed for any data.
        /// </summary>
        public OperationResult CanExecuteOperation(ExecuteOperationArgs operationArgs)
        {
            switch (operationArgs.OperationName)
            {
                case "UpdateAs":
                case "Delete":
                    return new OperationResult(operationArgs, true);
                default:
                    return ExecuteOperationNotImplemented(operationArgs);
            }
        }

        public OperationResult ExecuteOperation(ExecuteOperationArgs operationArgs)
        {
            switch (operationArgs.OperationName)
            {
                case "UpdateAs":
                    return ExecuteUpdateAs(operationArgs);
                case "Delete":
                    return ExecuteDelete(operationArgs);
                default:
                    return ExecuteOperationNotImplemented(operationArgs);
            }
        }

        /// <summary>
        /// Both operations carry the same two argument strings; a new operation has to be added
        /// here and in both switches.
        /// </summary>
        public IList<DataOperation> GetOperations(string dataXPath)
        {
            string[] operationArguments = new[]
            {
                "BuildIn",
                "WithUI",
            };

            var operations = new List<DataOperation>()
                             {
                                 new DataOperation(dataXPath, "UpdateAs", operationArguments),
                                 new DataOperation(dataXPath, "Delete", operationArguments),
                             };

            return operations;
        }

        public DataOperation GetOperation(string dataXPath, string operationName)
        {
            // Builds the full list and picks one entry through the GetOperationByName extension.
            return GetOperations(dataXPath).GetOperationByName(operationName);
        }

        #endregion

        /// <summary>
        /// The single data path this service serves: UserSettingsElement joined to the root.
        /// </summary>
        public static IList<string> DataXPaths
        {
            get
            {
                return new[] { XPathExtensions.JoinWithRoot("UserSettingsElement") };
            }
        }

        private OperationResult ExecuteOperationNotImplemented(ExecuteOperationArgs operationArgs)
        {
            // Returns a result carrying a message that names the operation and the data path.
            return new OperationResult(operationArgs, "Operacja '" + operationArgs.OperationName + "' dla danych '" + operationArgs.DataXPath + "' nie jest zaimplementowana");
        }

        private OperationResult ExecuteUpdateAs(ExecuteOperationArgs operationArgs)
        {
            try
            {
                // Data that is null or not a UserSettingsElement gives a false result before any
                // dialog is shown.
                var settingElement = operationArgs.Data as UserSettingsElement;

                if (settingElement is null)
                {
                    return new OperationResult(operationArgs, false);
                }

                // Data metadata for the dialog: a root named Parameters with one string Name of 1
                // to 200 characters.
                string dataMetadataXml = @"<?xml version=""1.0"" encoding=""utf-8"" ?>
 <ComplexDataMetadata DataType=""Parameters"">
    <Name>Parameters</Name>
    <InnerElements>
        <SimpleDataMetadata DataType=""System.String"">
            <Name>Name</Name>
			<Validation>
				<MinLength>1</MinLength>
				<MaxLength>200</MaxLength>
			</Validation>
        </SimpleDataMetadata>
    </InnerElements>
</ComplexDataMetadata>";


                // UI metadata: a single focused text field bound to Name and labelled "Nazwa".
                string uiMetadataXml = @"<?xml version=""1.0"" encoding=""utf-8"" ?>
 <MainGroup DataXPath=""Parameters"" IsHeaderVisible=""false"" IsLabelVisible=""false"" ScrollContent=""true"" ShowQuestionOnClose=""false"">
    <TopToolbar></TopToolbar>
    <BottomToolbar></BottomToolbar>
    <LabelWithText DataXPath=""Name"" VisibleName=""Nazwa"" IsFocused=""true"" />
</MainGroup>";

                const string validateOperationName = "Validation";

                // Predefined layouts are read once, before the dialog; the validation closure
                // below captures this result.
                var predefineLayoutSettings = _commonLayoutSettingsService.ReadPredefineLayoutSettings(settingElement.App, settingElement.SettingKey);

                var dataName = XPathExtensions.JoinWithRoot("Parameters");

                // The validation operation is keyed by the Parameters root path and the name
                // "Validation", and it is passed to the popup through
                // DelegatesToDataOperationsService.
                var operationValidationName = new DataOperation(dataName, validateOperationName, "");
                // Adds a field message on Name when it is blank or whitespace, or when it matches
                // a predefined layout name. For example, "PODSTAWOWY UKŁAD KOLUMN" matches a
                // predefined "Podstawowy układ kolumn", because the comparison ignores case.
                // Otherwise the result has no messages added.
                Func<ExecuteOperationArgs, OperationResult> validation = args =>
                {
                    var operationResult = new OperationResult(args);

                    var dataXPath = XPathExtensions.Join(dataName, "Name");

                    var nameValue = (string)_dataToValuesService.GetValueByXPath(args.Data, dataXPath, typeof(string));

                    if (string.IsNullOrWhiteSpace(nameValue))
                    {
                        operationResult.Messages.Add(new DataFieldMessage(@"Nazwa układu kolumn nie może być pusta.", dataXPath));
                    }
                    else
                    {
                        var setting = predefineLayoutSettings.FirstOrDefault(x => x.SettingName.Equals(nameValue, StringComparison.InvariantCultureIgnoreCase));
                        if (setting != null)
                        {
                            operationResult.Messages.Add(new DataFieldMessage(@"Nazwa '" + nameValue + @"' jest zarezerwowana dla predefiniowanego układu kolumn.", dataXPath));
                        }
                    }
                    return operationResult;
                };

                // Path of the Name field, used to prefill the dialog and to read the entered name
                // back.
                var layoutSettingNameElDataXPath = XPathExtensions.JoinWithRoot("Parameters", "Name");

                // Initial data is built from the single-field metadata, before any grid parameters
                // are appended.
                XDocument xInitialData = _xmlCreationService.GetInitialDataFromXml(dataMetadataXml);

                // Only settings with a user id get their current name prefilled; settings without
                // one, which Delete also refuses to remove, start with no name filled in.
                if (settingElement.UserId != null)
                {
                    _dataToValuesService.SetValueByXPath(xInitialData, layoutSettingNameElDataXPath, settingElement.SettingName);
                }

                // Only grid settings with a parameters panel template get the template's fields
                // added to the dialog.
                if (settingElement is UserGridSettingsElement userGridSettingsElement)
                    if (!string.IsNullOrEmpty(userGridSettingsElement.ParametersPanelTemplate))
                    {
                        // The changes go into parsed copies, and the strings are replaced only
                        // when every append succeeds. xInitialData is changed only by the last
                        // step, so it never gets parameter values without matching metadata.
                        XDocument xDataMetadata = XDocument.Parse(dataMetadataXml);
                        XDocument xUIMetadata = XDocument.Parse(uiMetadataXml);
                        if (AppendParameters(userGridSettingsElement, ref xDataMetadata, ref xUIMetadata, ref xInitialData))
                        {
                            dataMetadataXml = xDataMetadata.ToString();
                            uiMetadataXml = xUIMetadata.ToString();
                        }
                    }

                // The cache is turned off because the UI metadata built above can differ between
                // calls, depending on the grid's parameters panel.
                var popupServiceArgs = new PopupServiceArgs()
                                       {
                                           DataMetadata = dataMetadataXml,
                                           UiMetadata = uiMetadataXml,
                                           InitialData = xInitialData.ToString(),
                                           DataOperationsService = new DelegatesToDataOperationsService(new Dictionary<DataOperation, Func<ExecuteOperationArgs, OperationResult>>() { [operationValidationName] = validation }),
                                           DisableUIMetadataCache = true,
                                           PossibleButtons = PossibleResults.OkCancel
                                       };

                var presentationArgs = new PopupServicePresentationArgs()
                                       {
                                           Title = "Zapisywanie układu kolumn",
                                           Width = 350,
                                           Height = 100
                                       };


                PopupServiceResult popupServiceResult = _popupUIService.Show(popupServiceArgs, presentationArgs);

                // Cancel or any close other than Ok returns false and saves nothing.
                if (popupServiceResult.OperationResult != MessageResult.Ok)
                {
                    return new OperationResult(operationArgs, false);
                }

                XDocument xResultData = XDocument.Parse(popupServiceResult.ResultData);

                // The entered name is read from the returned XML by the same path used to prefill
                // it.
                settingElement.SettingName = _dataToValuesService.GetValueByXPath(xResultData, layoutSettingNameElDataXPath, null)?.ToString();

                if (settingElement is UserGridSettingsElement ugse)
                {
                    // A grid element also takes back the parameter values entered in the dialog.
                    ugse.UpdateCustomParameters(xResultData);
                }

                // The saved setting is marked LastUsed. It is Irremovable only when its name
                // equals "Podstawowy układ kolumn", ignoring case.
                _commonLayoutSettingsService.SaveLayoutSetting(new CommonUserSetting()
                                                               {
                                                                   App = settingElement.App,
                                                                   UserId = settingElement.UserId,
                                                                   SettingKey = settingElement.SettingKey,
                                                                   SettingName = settingElement.SettingName,
                                                                   LastUsed = true,
                                                                   Irremovable = settingElement.SettingName.Equals("Podstawowy układ kolumn", StringComparison.InvariantCultureIgnoreCase),
                                                                   Value = settingElement.Value
                                                               });

                return new OperationResult(operationArgs, true);
            }
            catch (Exception ex)
            {
                // Any exception, including malformed result XML, becomes a result with its message
                // instead of propagating.
                return new OperationResult(operationArgs, ex.Message);
            }
        }

        /// <summary>
        /// Data metadata, UI metadata and data are appended in that order; the first failure stops
        /// the chain and the later documents stay unchanged.
        /// </summary>
        private bool AppendParameters(UserGridSettingsElement userGridSettingsElement, ref XDocument xDataMetadata, ref XDocument xUIMetadata, ref XDocument xData)
        {
            if (!AppendParameterDefinitions(userGridSettingsElement, ref xDataMetadata))
                return false;
            if (!AppendParameterUIDefinitions(userGridSettingsElement, ref xUIMetadata))
                return false;
            if (!AppendParameterXmlData(userGridSettingsElement, ref xData))
                return false;

            return true;
        }

        private bool AppendParameterDefinitions(UserGridSettingsElement userGridSettingsElement, ref XDocument xDataMetadata)
        {
            // The template name selects data metadata whose InnerElements children are copied
            // under this document's InnerElements.
            var query = _dataMetadataService.GetDataMetadataXDoc(userGridSettingsElement.ParametersPanelTemplate);
            if (query != null)
            {
                string innerElementsXPath = XPathExtensions.JoinWithRoot("ComplexDataMetadata", "InnerElements");
                var queryElement = query.GetElement(innerElementsXPath);
                if (queryElement != null)
                {
                    var destinationElement = xDataMetadata.GetElement(innerElementsXPath);
                    if (destinationElement != null)
                    {
                        // The template's fields are appended after Name; LINQ to XML clones
                        // elements that already have a parent, so the source document stays
                        // intact.
                        destinationElement.Add(queryElement.Elements());
                        return true;
                    }
                }
            }
            return false;
        }

        private bool AppendParameterUIDefinitions(UserGridSettingsElement userGridSettingsElement, ref XDocument xUIMetadata)
        {
            // UI metadata is fetched for the template's root path, and all its root children are
            // appended after the Name field.
            var uiMetadataResult = _mainUIMetadataService.GetUIMetadata(new ExecuteUIOperationArgs(XPathExtensions.JoinWithRoot(userGridSettingsElement.ParametersPanelTemplate), ""));
            string sUIMetadata = uiMetadataResult?.UIMetadata;
            if (sUIMetadata != null)
            {
                // Parse throws on malformed XML; ExecuteUpdateAs catches it and returns the
                // message.
                XDocument xSource = XDocument.Parse(sUIMetadata);
                if (xSource != null)
                {
                    xUIMetadata.Root.Add(xSource.Root.Elements());
                    return true;
                }
            }
            return false;
        }

        private bool AppendParameterXmlData(UserGridSettingsElement userGridSettingsElement, ref XDocument xData)
        {
            // A null result means there are no stored parameter values, so AppendParameters
            // reports failure and the dialog keeps only the Name field.
            XDocument xCustomParameters = userGridSettingsElement.GetCustomParameters();
            if (xCustomParameters != null)
            {
                xData.Root.Add(xCustomParameters.Root.Elements());
                return true;
            }
            return false;
        }

        private OperationResult ExecuteDelete(ExecuteOperationArgs operationArgs)
        {
            try
            {
                // Same guard as in UpdateAs: data that is not a UserSettingsElement gives a false
                // result.
                var settingElement = operationArgs.Data as UserSettingsElement;

                if (settingElement is null)
                {
                    return new OperationResult(operationArgs, false);
                }

                // Irremovable settings and settings with no user id get an error result before any
                // question is asked.
                if (settingElement.Irremovable || settingElement.UserId == null)
                {
                    return new OperationResult(operationArgs, "Nie można usunąć predefiniowanego układu kolumn.");
                }

                const string title = "Pytanie";
                const string message = "Czy chcesz usunąć bieżący układ kolumn?";

                var popupArgs = new PopupServicePresentationArgs()
                                {
                                    Title = title,
                                    Width = 350,
                                    Height = 100
                                };

                // Any answer other than Yes returns false and nothing is removed.
                MessageResult mr = _popupUIService.ShowMessage(message, PossibleResults.YesNo, MessageType.Question, popupArgs);

                if (mr != MessageResult.Yes)
                {
                    return new OperationResult(operationArgs, false);
                }

                // The removal request carries every current field of the element, including
                // LastUsed and Irremovable as they stand.
                _commonLayoutSettingsService.RemoveLayoutSetting(new CommonUserSetting()
                                                                 {
                                                                     App = settingElement.App,
                                                                     UserId = settingElement.UserId,
                                                                     SettingKey = settingElement.SettingKey,
                                                                     SettingName = settingElement.SettingName,
                                                                     LastUsed = settingElement.LastUsed,
                                                                     Irremovable = settingElement.Irremovable,
                                                                     Value = settingElement.Value
                                                                 });

                return new OperationResult(operationArgs, true);
            }
            catch (Exception ex)
            {
                // Exceptions from the dialog or the removal become a result carrying their
                // message.
                return new OperationResult(operationArgs, ex.Message);
            }
        }
    }
}
