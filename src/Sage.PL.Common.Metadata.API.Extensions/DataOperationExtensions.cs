/*
 * Finds the first operation with a given name in a list, ignoring its XPath; a null list or no
 * match gives null.
 */
using System.Collections.Generic;
using System.Linq;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.API.Extensions
{
    public static class DataOperationExtensions
    {
        public static DataOperation GetOperationByName(this IList<DataOperation> operations, string operationName)
        {
            return operations?.FirstOrDefault(o => o.Name == operationName);
        }
    }
}
