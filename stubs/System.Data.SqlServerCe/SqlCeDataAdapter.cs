// Stand-in for SQL Server Compact's SqlCeDataAdapter: Mono.Data.Sqlite's adapter fills the
// tables and saves added and modified rows through the insert and update commands.
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeDataAdapter
    {
        private readonly SqlCeCommand selectCommand;

        public SqlCeDataAdapter(string selectCommandText, SqlCeConnection connection)
        {
            selectCommand = new SqlCeCommand(selectCommandText, connection);
        }

        public SqlCeCommand InsertCommand { get; set; }

        public SqlCeCommand UpdateCommand { get; set; }

        public int Fill(DataSet dataSet, string srcTable)
        {
            using (var adapter = new SqliteDataAdapter(selectCommand.ToSqlite()))
            {
                return adapter.Fill(dataSet, srcTable);
            }
        }

        public int Fill(DataTable dataTable)
        {
            using (var adapter = new SqliteDataAdapter(selectCommand.ToSqlite()))
            {
                return adapter.Fill(dataTable);
            }
        }

        public int Update(DataTable dataTable)
        {
            using (var adapter = new SqliteDataAdapter())
            {
                adapter.InsertCommand = InsertCommand?.ToSqlite();
                adapter.UpdateCommand = UpdateCommand?.ToSqlite();
                return adapter.Update(dataTable);
            }
        }
    }
}
