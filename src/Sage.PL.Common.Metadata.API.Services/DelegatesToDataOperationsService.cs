/*
 * Runs data operations from a map of DataOperation keys to delegates. Keys match by data XPath and
 * name only, so every lookup builds a probe DataOperation and compares it with the registered
 * keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.API.Services
{
    /// <summary>Data operations given as delegates, keyed by their data XPath and name.</summary>
    public class DelegatesToDataOperationsService : IDataOperationsService
    {
        /// <summary>
        /// Holds the dictionary passed in, not a copy, so later changes made by the caller are
        /// visible here.
        /// </summary>
        private readonly Dictionary<DataOperation, Func<ExecuteOperationArgs, OperationResult>> operations;

        public DelegatesToDataOperationsService(Dictionary<DataOperation, Func<ExecuteOperationArgs, OperationResult>> operations)
        {
            this.operations = operations;
        }

        public OperationResult CanExecuteOperation(ExecuteOperationArgs operationArgs)
        {
            // Success only reports whether a delegate is registered; no message is added.
            return new OperationResult(operationArgs, GetOperation(operationArgs.DataXPath, operationArgs.OperationName) != null);
        }

        public OperationResult ExecuteOperation(ExecuteOperationArgs operationArgs)
        {
            var operation = GetOperation(operationArgs.DataXPath, operationArgs.OperationName);
            // An unregistered operation gives an Error result with a not-implemented message at
            // the args' XPath. Otherwise the delegate's own result is returned as is, and any
            // exception it throws propagates.
            return operation == null
                ? new OperationResult(operationArgs, $"Operacja '{operationArgs.OperationName}' dla danych '{operationArgs.DataXPath}' nie jest zaimplementowana")
                : operations[operation](operationArgs);
        }

        public DataOperation GetOperation(string dataXPath, string operationName)
        {
            // Scans the keys one by one and returns the registered key, so callers see its
            // arguments, priority and link type rather than the probe's.
            return operations.Keys.FirstOrDefault(o => o.Equals(new DataOperation(dataXPath, operationName)));
        }

        public IList<DataOperation> GetOperations(string dataXPath)
        {
            // Matches the XPath as an exact string, including any [n] indexes.
            return operations.Keys.Where(o => o.DataXPath == dataXPath).ToList();
        }
    }
}
