// Stand-in for SQL Server Compact's SqlCeEngine: the stand-in keeps one file format, so the engine
// has nothing to convert.
namespace System.Data.SqlServerCe
{
    public sealed class SqlCeEngine
    {
        public SqlCeEngine(string connectionString)
        {
        }
    }
}
