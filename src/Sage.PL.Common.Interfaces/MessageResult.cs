/*
 * Enums for message answers, offered button sets and message kinds; OK is an alias with the same
 * value as Ok.
 */
namespace Sage.PL.Common.Interfaces
{
    public enum MessageResult
    {
        Ok,
        OK = Ok,
        Yes,
        No,
        Cancel
    }

    public enum PossibleResults
    {
        None,
        OkCancel,
        YesNo,
        YesNoCancel
    }

    public enum MessageType
    {
        Question
    }
}
