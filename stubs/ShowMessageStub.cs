// Stand-in for the host's message boxes (IShowMessage): records what it showed; a question takes the
// next answer from a queue that the caller fills, Cancel when it is empty.
using System.Collections.Generic;
using Sage.PL.Common.Interfaces;

namespace Stubs
{
    public class ShowMessageStub : IShowMessage
    {
        public Queue<MessageResult> Answers { get; } = new Queue<MessageResult>();
        public List<string> Errors { get; } = new List<string>();
        public List<string> Warnings { get; } = new List<string>();
        public List<string> Messages { get; } = new List<string>();
        public List<string> Questions { get; } = new List<string>();

        public void ShowError(string message) => Errors.Add(message);

        public void ShowWarning(string message) => Warnings.Add(message);

        public void ShowMessage(string message) => Messages.Add(message);

        public MessageResult ShowQuestion(string question)
        {
            Questions.Add(question);
            return Answers.Count > 0 ? Answers.Dequeue() : MessageResult.Cancel;
        }
    }
}
