using System;
using System.Collections.Generic;
using System.IO;
using Mono.Data.Sqlite;
using TorvoTor.Licensing.Core.Tests;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorvoTor.PerfectIt.Styles.Tests
{
    /// <summary>
    /// A folder of the test's own holding a style database made from the shipped script, and a
    /// Definitions pointed at it.
    /// </summary>
    public class StyleDatabase : IDisposable
    {
        public static readonly string Script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "..", "..", "..", "..", "..", "002_TorvoTorPerfectItStyles", "data", "Style-Data.sql");

        public StyleDatabase()
        {
            Folder = Path.Combine(Path.GetTempPath(), "styles-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            File = Create(Path.Combine(Folder, "Style-Data.sdf"));
            Definitions = new Definitions(Logger) { serverLocation = File, CheckDatabases = true, CurrentStyle = "My Style" };
        }

        public string Folder { get; }

        public string File { get; }

        public TestLogger Logger { get; } = new TestLogger();

        public Definitions Definitions { get; }

        public static string Create(string file)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            Execute(file, System.IO.File.ReadAllText(Script));
            return file;
        }

        public List<Dictionary<string, object>> Rows(string table, string where = "1 = 1", string file = null)
        {
            var rows = new List<Dictionary<string, object>>();
            using (var connection = new SqliteConnection("Data Source=" + (file ?? File)))
            {
                connection.Open();
                using (var command = new SqliteCommand($"SELECT * FROM \"{table}\" WHERE {where} ORDER BY uniqueID", connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new Dictionary<string, object>();
                        for (var i = 0; i < reader.FieldCount; i++)
                        {
                            row[reader.GetName(i)] = reader.GetValue(i);
                        }

                        rows.Add(row);
                    }
                }
            }

            return rows;
        }

        public static void Execute(string file, string sql)
        {
            using (var connection = new SqliteConnection("Data Source=" + file))
            {
                connection.Open();
                using (var command = new SqliteCommand(sql, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
