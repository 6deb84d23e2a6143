/*
 * Declares the operations that can be run on metadata-described data: listing them for a data
 * XPath, finding one by name, checking whether one can run, and running it.
 */
using System.Collections.Generic;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.API.Services
{
    public interface IDataOperationsService
    {
        OperationResult CanExecuteOperation(ExecuteOperationArgs operationArgs);
        OperationResult ExecuteOperation(ExecuteOperationArgs operationArgs);
        DataOperation GetOperation(string dataXPath, string operationName);
        IList<DataOperation> GetOperations(string dataXPath);
    }
}
