/*
 * Carries an operation call: its name, data XPath, named parameters and data. The GetParam helpers
 * read parameters with a type check and fall back to a default.
 */
using System.Collections.Generic;

namespace Sage.PL.Common.Metadata.API.DTO
{
    public class ExecuteOperationArgs
    {
        public string OperationName { get; set; }
        public string DataXPath { get; set; }
        public IDictionary<string, object> OperationParams { get; set; } = new Dictionary<string, object>();
        public object Data { get; set; }

        public object GetParam(string name)
        {
            // A null parameter map behaves like a missing name and gives null, not an exception.
            return OperationParams != null && OperationParams.TryGetValue(name, out var value) ? value : null;
        }

        public T GetParam<T>(string name)
        {
            return GetParam(name, default(T));
        }

        public T GetParam<T>(string name, T defaultValue)
        {
            return TryGetParam<T>(name, out var value) ? value : defaultValue;
        }

        /// <summary>
        /// A missing name, a null map, a null value or a value not of type T all give false and
        /// default(T). For example, a stored int 5 read as long fails, because 'is' does no
        /// conversion.
        /// </summary>
        public bool TryGetParam<T>(string name, out T value)
        {
            if (GetParam(name) is T typed)
            {
                value = typed;
                return true;
            }

            value = default(T);
            return false;
        }
    }
}
