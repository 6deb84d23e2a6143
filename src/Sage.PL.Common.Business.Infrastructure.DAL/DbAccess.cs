/*
 * Static ADO.NET helpers used by the repositories. Every call that is not given a transaction
 * opens, uses and disposes its own connection, built from the provider and connection string
 * configured under ConnectionStringName. CreateCommand binds arguments to @p0, @p1, … by position
 * for every helper, and InList builds placeholder lists in the same numbering. Get converts a
 * column value to the requested type, and Insert appends the dialect's identity query so the new
 * Id comes back.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace Sage.PL.Common.Business.Infrastructure.DAL
{
    /// <summary>
    /// ADO.NET access to the database named by the connection string "Symfonia", through
    /// DbProviderFactories. Parameters are positional: @p0, @p1, ...
    /// </summary>
    public static class DbAccess
    {
        /// <summary>
        /// TradeDbContext uses the same name, so both reach the same configured database.
        /// </summary>
        public const string ConnectionStringName = "Symfonia";

        public static DbConnection Open()
        {
            var settings = ConfigurationManager.ConnectionStrings[ConnectionStringName];
            // The configured ProviderName picks the ADO.NET factory, which in turn decides which
            // identity query Insert uses.
            var connection = DbProviderFactories.GetFactory(settings.ProviderName).CreateConnection();
            connection.ConnectionString = settings.ConnectionString;
            connection.Open();
            return connection;
        }

        public static int Execute(string sql, params object[] args)
        {
            using (var connection = Open())
            using (var command = CreateCommand(connection, sql, args))
            {
                return command.ExecuteNonQuery();
            }
        }

        public static int Execute(DbTransaction transaction, string sql, params object[] args)
        {
            // The caller owns the connection and transaction. The command is enlisted in the
            // transaction, and nothing is committed or closed here.
            using (var command = CreateCommand(transaction.Connection, sql, args))
            {
                command.Transaction = transaction;
                return command.ExecuteNonQuery();
            }
        }

        public static object Scalar(string sql, params object[] args)
        {
            using (var connection = Open())
            using (var command = CreateCommand(connection, sql, args))
            {
                var value = command.ExecuteScalar();
                // DBNull becomes null, and ExecuteScalar already returns null when there is no
                // row, so callers cannot tell a missing row from a NULL value.
                return value == DBNull.Value ? null : value;
            }
        }

        /// <summary>
        /// All rows are read into the list before the connection closes, so map must not keep the
        /// record it is given.
        /// </summary>
        public static List<T> Query<T>(string sql, Func<IDataRecord, T> map, params object[] args)
        {
            var result = new List<T>();
            using (var connection = Open())
            using (var command = CreateCommand(connection, sql, args))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    result.Add(map(reader));
                }
            }
            return result;
        }

        /// <summary>Runs an INSERT and returns the Id it gave the new row.</summary>
        public static int Insert(string sql, params object[] args)
        {
            using (var connection = Open())
            using (var command = CreateCommand(connection, sql + (connection is SqlConnection ? "; SELECT SCOPE_IDENTITY()" : "; SELECT last_insert_rowid()"), args))
            {
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        public static string InList(int count, int first = 0)
        {
            var names = new string[count];
            for (var i = 0; i < count; i++)
            {
                names[i] = "@p" + (first + i);
            }
            return count == 0 ? "(NULL)" : "(" + string.Join(", ", names) + ")";
        }

        public static T Get<T>(this IDataRecord record, string column)
        {
            var value = record[column];
            // NULL gives default(T): 0 for int, false for bool, and null for string, byte[] or any
            // nullable type.
            if (value == null || value == DBNull.Value)
            {
                return default(T);
            }
            // For int? the conversion target is int, because ChangeType cannot target
            // Nullable<int> itself.
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type == typeof(Guid))
            {
                // CreateCommand writes Guids as strings, so they are parsed back from text.
                return (T)(object)Guid.Parse(value.ToString());
            }
            // Dates stored as text are parsed with the invariant culture.
            if (type == typeof(DateTime) && value is string text)
            {
                return (T)(object)DateTime.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
            }
            // A value already of the target type, such as byte[], passes through unchanged. Other
            // values must be IConvertible, for example long 5 becomes int 5.
            return (T)Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static DbCommand CreateCommand(DbConnection connection, string sql, params object[] args)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            for (var i = 0; i < args.Length; i++)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                // A Guid is sent as its string form and null as DBNull. The provider infers the
                // parameter type from the value.
                parameter.Value = args[i] is Guid guid ? guid.ToString() : args[i] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }
    }
}
