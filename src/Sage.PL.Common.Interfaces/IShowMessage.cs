/*
 * Declares showing errors, warnings and plain messages, and asking a question that returns a
 * MessageResult.
 */
namespace Sage.PL.Common.Interfaces
{
    public interface IShowMessage
    {
        void ShowError(string message);
        void ShowWarning(string message);
        void ShowMessage(string message);
        MessageResult ShowQuestion(string question);
    }
}
