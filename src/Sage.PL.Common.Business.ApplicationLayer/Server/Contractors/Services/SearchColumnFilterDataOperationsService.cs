/*
 * Exposes one built-in operation, "Validation", and only for the SearchFilterForm data path.
 * CanExecuteOperation is true when GetOperation finds that operation for the requested path and
 * name. GetOperation searches the list that GetOperations builds. ExecuteOperation has the
 * injected factory build the form DTO from the arguments, validates it, and has the factory turn
 * the validated DTO into the result.
 */
using System.Collections.Generic;
using Sage.PL.Common.Business.Interfaces.Metadata.DTO;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Extensions;
using Sage.PL.Common.Metadata.API.Services;

namespace Sage.PL.Common.Business.ApplicationLayer.Server.Contractors.Services
{
    /// <summary>The operations of the search column filter form (SearchFilterForm): its validation.</summary>
    public class SearchColumnFilterDataOperationsService : IDataOperationsService
    {
        private readonly IMetadataDTOFactory metadataDTOFactory;

        public SearchColumnFilterDataOperationsService(IMetadataDTOFactory metadataDTOFactory)
        {
            this.metadataDTOFactory = metadataDTOFactory;
        }

        /// <summary>
        /// Builds a new one-element array on each read, holding the SearchFilterForm path joined
        /// with the root. GetOperations compares the requested path against it with plain string
        /// equality, so any other path gets no operations.
        /// </summary>
        public static IList<string> DataXPaths => new[] { XPathExtensions.JoinWithRoot(nameof(SearchFilterForm)) };

        public OperationResult CanExecuteOperation(ExecuteOperationArgs operationArgs)
        {
            return new OperationResult(operationArgs, GetOperation(operationArgs.DataXPath, operationArgs.OperationName) != null);
        }

        public OperationResult ExecuteOperation(ExecuteOperationArgs operationArgs)
        {
            // The operation name is not checked here, so any call runs the form's validation.
            var dto = metadataDTOFactory.Create<SearchFilterForm>(operationArgs);
            dto.Validate();
            return metadataDTOFactory.GetResult(dto, operationArgs);
        }

        public IList<DataOperation> GetOperations(string dataXPath)
        {
            // The operation list is built fresh on each call, so callers may change it without
            // affecting later calls.
            return DataXPaths.Contains(dataXPath)
                ? new List<DataOperation> { new DataOperation(dataXPath, "Validation", "BuildIn") }
                : new List<DataOperation>();
        }

        public DataOperation GetOperation(string dataXPath, string operationName)
        {
            return GetOperations(dataXPath).GetOperationByName(operationName);
        }
    }
}

// Imported by SearchColumnFilterService, nothing used from them.
namespace Sage.PL.Administration.ApplicationLayer.Server.BaseData.GenericDictionary.Services { }
namespace Sage.PL.Common.Business.InfrastructureLayer.Server.Repositories.LocalSettingsStore { }
