/*
 * Reports an operation's outcome: the arguments it answered, a success flag, optional properties,
 * changed data and messages.
 */
using System.Collections.Generic;
using System.Linq;

namespace Sage.PL.Common.Metadata.API.DTO
{
    public class OperationResult
    {
        public OperationResult(ExecuteOperationArgs operationArgs, bool success = true)
        {
            OperationArgs = operationArgs;
            Success = success;
        }

        public OperationResult(ExecuteOperationArgs operationArgs, bool success, Dictionary<string, object> properties)
            : this(operationArgs, success)
        {
            Properties = properties;
        }

        /// <summary>
        /// The result counts as a success only when the severity is Warning; Error and Critical
        /// give a failed result. The message is placed at the args' DataXPath, or at null when the
        /// args are null.
        /// </summary>
        public OperationResult(ExecuteOperationArgs operationArgs, string message, MessageSeverity severity = MessageSeverity.Error)
            : this(operationArgs, severity == MessageSeverity.Warning)
        {
            Messages.Add(new DataFieldMessage(message, operationArgs?.DataXPath, severity));
        }

        public OperationResult(ExecuteOperationArgs operationArgs, Dictionary<string, object> data)
            : this(operationArgs)
        {
            Data = data;
        }

        public ExecuteOperationArgs OperationArgs { get; }
        public bool Success { get; }
        public Dictionary<string, object> Properties { get; }
        /// <summary>Changed data: XPath of an element and its new content.</summary>
        public Dictionary<string, object> Data { get; set; }
        public IList<DataFieldMessage> Messages { get; } = new List<DataFieldMessage>();
        /// <summary>
        /// True when any message is Error or Critical. A warning-only result is therefore a success
        /// with IsError false, and a result built with success false but no messages also has
        /// IsError false.
        /// </summary>
        public bool IsError => Messages.Any(m => m.Severity != MessageSeverity.Warning);
    }
}
