/*
 * Runs a request built by DALMaker, turning each result row into a new row of the request's table.
 */
using System.Data;
using System.Data.Common;
using Sage.PL.Common.Business.Infrastructure.DAL;
using Symfonia.Common.Defs;

namespace Symfonia.Common.DAL
{
    public static class DALFExec
    {
        /// <summary>Runs the request, filling its table; fails when the database refuses it.</summary>
        public static CResult ExecuteCmd(CDALRequest request)
        {
            try
            {
                var table = request.Table;
                var rows = DbAccess.Query(request.Sql, r =>
                {
                    var row = table.NewRow();
                    foreach (DataColumn column in table.Columns)
                    {
                        // Values are copied by column name, so the query must return a column for
                        // every column of the table.
                        row[column] = r[column.ColumnName];
                    }
                    return row;
                }, request.Args);
                // Rows are added only after the whole query has returned, so a DbException leaves
                // the table unchanged and gives an unsuccessful result.
                rows.ForEach(table.Rows.Add);
                return new CResult(true);
            }
            catch (DbException)
            {
                return new CResult(false);
            }
        }
    }
}
