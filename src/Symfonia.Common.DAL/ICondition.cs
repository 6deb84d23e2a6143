/*
 * Describes one filter as a column and the value that column must equal.
 */
using System.Data;

namespace Symfonia.Common.DAL
{
    public interface ICondition
    {
        DataColumn Column { get; }
        object Value { get; }
    }
}
