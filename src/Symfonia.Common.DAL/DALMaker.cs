/*
 * Describes a SQL read as a target table, SQL text and arguments. DALMaker builds one from a
 * DataTable's columns and its equality conditions.
 */
using System.Data;
using System.Linq;

namespace Symfonia.Common.DAL
{
    public class CDALRequest
    {
        public DataTable Table { get; set; }
        public string Sql { get; set; }
        public object[] Args { get; set; }
    }

    public static class DALMaker
    {
        /// <summary>A request that reads the table's columns from the table of its name, where every condition holds.</summary>
        public static CDALRequest MakeReadRequest(DataTable table, ICondition[] conditions)
        {
            var columns = string.Join(", ", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // Parameters are numbered by position, so two conditions give "A = @p0 AND B = @p1",
            // with Args in the same order.
            var where = conditions.Select((c, i) => $"{c.Column.ColumnName} = @p{i}").ToList();
            return new CDALRequest
            {
                Table = table,
                Sql = $"SELECT {columns} FROM {table.TableName}" + (where.Any() ? " WHERE " + string.Join(" AND ", where) : ""),
                Args = conditions.Select(c => c.Value).ToArray()
            };
        }
    }
}
