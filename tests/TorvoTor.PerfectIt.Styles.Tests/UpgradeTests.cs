using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace TorvoTor.PerfectIt.Styles.Tests
{
    /// <summary>
    /// AutoUpgradeStyles finds its older data under LocalApplicationData, which Mono takes from
    /// XDG_DATA_HOME, so each test points that at a folder of its own.
    /// </summary>
    public class UpgradeTests : IDisposable
    {
        private readonly StyleDatabase db = new StyleDatabase();
        private readonly string home;
        private readonly string previousHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private readonly string current;
        private readonly Definitions definitions;

        public UpgradeTests()
        {
            home = Path.Combine(db.Folder, "data");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            current = StyleDatabase.Create(Path.Combine(home, "PerfectIt3", "Style-Data.sdf"));
            definitions = new Definitions(db.Logger);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", previousHome);
            Assert.False(definitions.HitError, string.Join("\n", db.Logger.Messages));
            db.Dispose();
        }

        [Fact]
        public void AutoUpgradeStyles_BringsTheOlderDatabasesSheetsOver()
        {
            var older = new Definitions(db.Logger) { serverLocation = StyleDatabase.Create(Path.Combine(home, "PerfectIt2", "StyleData.sdf")), CurrentStyle = "House" };
            older.DatabaseDo(Definitions.DataBaseAction.AddNewStyleSheet, "House");
            older.AddItem(8, "House", "colour", "color");
            older.AddItem(19, "House", strStyleDescription: "Numbers", strStylePrefName: "No hyphen");
            older.DatabaseDo(Definitions.DataBaseAction.AddNewStyleSheet, "Legal");
            definitions.DatabaseDo(Definitions.DataBaseAction.AddNewStyleSheet, "House");

            definitions.AutoUpgradeStyles();

            Assert.Equal(new[] { "House", "House (Old)", "Legal" }, definitions.GetTables().OrderBy(name => name));
            Assert.Equal("color", db.Rows("House (Old)", "searchFor = 'colour'", current).Single()["replaceWith"]);
            Assert.Equal("No hyphen", db.Rows("House (Old)", "styleRule_Description = 'Numbers'", current).Single()["styleRule_PreferenceName"]);
            Assert.Equal(45, db.Rows("Legal", file: current).Count);
            Assert.Empty(db.Rows("House", "searchFor = 'colour'", current));
            Assert.True(File.Exists(Path.Combine(home, "PerfectIt3", "Backup Styles", "House (Old).pft")));
        }

        [Fact]
        public void AutoUpgradeStyles_TurnsLegacyListFoldersIntoSheets()
        {
            var encoding = Encoding.GetEncoding(1252);
            void WriteLists(string folder, string find)
            {
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "CustomExclusionLists.cfg"), "[Contractions excluded]\ndon't;\n", encoding);
                File.WriteAllText(Path.Combine(folder, "CustomFindLists.cfg"), find, encoding);
            }

            WriteLists(Path.Combine(home, "PerfectIt"), "[Spelling variations excluded]\ncolour;color¬UK;\n");
            WriteLists(Path.Combine(home, "PerfectIt", "Clients", "Legal"), "[Spelling variations excluded]\nlicence;license;\n");
            Directory.CreateDirectory(Path.Combine(home, "PerfectIt", "Empty"));

            definitions.AutoUpgradeStyles();

            Assert.Equal(new[] { "Legal", "Version 1 Settings" }, definitions.GetTables().OrderBy(name => name));
            var rule = db.Rows("Version 1 Settings", "searchFor = 'colour'", current).Single();
            Assert.Equal(("color", "UK"), (rule["replaceWith"], rule["wordComment"]));
            Assert.Single(db.Rows("Legal", "searchFor = 'licence'", current));
            Assert.Single(db.Rows("Legal", "searchFor = 'don''t' AND ignoreWord = 1", current));
        }
    }
}
