namespace Sage.PL.Common.Metadata.API.DTO
{
    /// <summary>
    /// Shortcuts for single-message results. Error gives a failed result, while Warning gives a
    /// successful one that still carries its message; both place the message at the args'
    /// DataXPath.
    /// </summary>
    public static class Result
    {
        public static OperationResult Error(ExecuteOperationArgs operationArgs, string message)
        {
            return new OperationResult(operationArgs, message, MessageSeverity.Error);
        }

        public static OperationResult Warning(ExecuteOperationArgs operationArgs, string message)
        {
            return new OperationResult(operationArgs, message, MessageSeverity.Warning);
        }
    }
}
