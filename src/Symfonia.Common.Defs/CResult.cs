/*
 * Reports whether an operation succeeded; the flag is fixed when the result is created.
 */
namespace Symfonia.Common.Defs
{
    public class CResult
    {
        public CResult(bool success)
        {
            Success = success;
        }

        public bool Success { get; }
    }
}
