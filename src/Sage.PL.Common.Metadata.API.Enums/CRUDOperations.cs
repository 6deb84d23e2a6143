/*
 * Tells whether an operation name is exactly Create, Read, Update or Delete, using a
 * case-sensitive match.
 */
using System.Linq;

namespace Sage.PL.Common.Metadata.API.Enums
{
    public static class CRUDOperations
    {
        private static readonly string[] Operations = { "Create", "Read", "Update", "Delete" };

        public static bool IsCRUD(string operationName)
        {
            return Operations.Contains(operationName);
        }
    }
}
