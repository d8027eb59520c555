// Stand-in for SQL Server Compact's SqlCeConnection: the database file is kept as SQLite and
// opened through Mono.Data.Sqlite.
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : IDisposable
    {
        internal SqliteConnection Inner { get; } = new SqliteConnection();

        /// <summary>
        /// "Data Source=file;Persist Security Info=False;"; only the data source is used.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Opens the file; like SQL Server Compact, a missing file fails instead of being
        /// created.
        /// </summary>
        public void Open()
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            var file = builder.ContainsKey("Data Source") ? Convert.ToString(builder["Data Source"]) : string.Empty;
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("The database file cannot be found.", file);
            }

            Inner.ConnectionString = new SqliteConnectionStringBuilder { DataSource = file }.ConnectionString;
            Inner.Open();
        }

        public void Close()
        {
            Inner.Close();
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }
}
