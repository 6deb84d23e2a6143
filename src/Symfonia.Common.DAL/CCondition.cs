/*
 * Pairs a data column with an integer that the column must equal. The value is boxed and exposed
 * as object through ICondition.
 */
using System.Data;

namespace Symfonia.Common.DAL
{
    /// <summary>Column equals value.</summary>
    public class CCondition : ICondition
    {
        public CCondition(DataColumn column, int value)
        {
            Column = column;
            Value = value;
        }

        public DataColumn Column { get; }
        public object Value { get; }
    }
}
