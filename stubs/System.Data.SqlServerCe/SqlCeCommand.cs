// Stand-in for SQL Server Compact's SqlCeCommand: the SQL runs as written on SQLite, but for the
// catalog view INFORMATION_SCHEMA.TABLES, which is answered from sqlite_master, and a bracketed
// name holding the escape ']]', which SQLite cannot read and so is double-quoted.
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeCommand
    {
        private const string Tables =
            "(SELECT NULL AS TABLE_CATALOG, NULL AS TABLE_SCHEMA, name AS TABLE_NAME, 'TABLE' AS TABLE_TYPE " +
            "FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite\\_%' ESCAPE '\\')";

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; }

        public SqlCeConnection Connection { get; }

        public SqlCeParameterCollection Parameters { get; } = new SqlCeParameterCollection();

        public int ExecuteNonQuery()
        {
            using (var command = ToSqlite())
            {
                return command.ExecuteNonQuery();
            }
        }

        internal SqliteCommand ToSqlite()
        {
            var sql = Regex.Replace(CommandText, @"\bINFORMATION_SCHEMA\.TABLES\b", Tables, RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\[((?:[^\]]|\]\])*\]\](?:[^\]]|\]\])*)\]",
                match => "\"" + match.Groups[1].Value.Replace("]]", "]").Replace("\"", "\"\"") + "\"");
            var command = new SqliteCommand(sql, Connection.Inner);
            foreach (var parameter in Parameters)
            {
                command.Parameters.Add(new SqliteParameter(parameter.ParameterName, parameter.Value ?? DBNull.Value)
                {
                    SourceColumn = parameter.SourceColumn
                });
            }

            return command;
        }
    }
}
