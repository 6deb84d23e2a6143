/*
 * Ties a message text to the XPath of the data it concerns, with a severity that defaults to
 * Error. OperationResult treats only Warning as a non-error.
 */
namespace Sage.PL.Common.Metadata.API.DTO
{
    public enum MessageSeverity
    {
        Warning,
        Error,
        Critical
    }

    public class DataFieldMessage
    {
        public DataFieldMessage(string message, string dataXPath, MessageSeverity severity = MessageSeverity.Error)
        {
            Message = message;
            DataXPath = dataXPath;
            Severity = severity;
        }

        public string Message { get; }
        public string DataXPath { get; }
        public MessageSeverity Severity { get; }
    }
}
