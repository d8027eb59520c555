using System;
using System.Data;
using System.IO;
using System.Linq;
using TorvoTor.PerfectIt.Core;
using Xunit;

namespace TorvoTor.PerfectIt.Styles.Tests
{
    /// <summary>
    /// The jobs of Definitions on one style sheet, each on a database made from the shipped script.
    /// </summary>
    public class StyleSheetTests : IDisposable
    {
        private readonly StyleDatabase db = new StyleDatabase();
        private readonly Definitions definitions;

        public StyleSheetTests()
        {
            definitions = db.Definitions;
        }

        public void Dispose()
        {
            Assert.False(definitions.HitError, string.Join("\n", db.Logger.Messages));
            db.Dispose();
        }

        private object Value(string description, string column, string table = "My Style")
        {
            return db.Rows(table, $"styleRule_Description = '{description.Replace("'", "''")}'").Single()[column];
        }

        [Fact]
        public void MyStyle_IsListedAndCreatedOnce()
        {
            Assert.Empty(definitions.GetTables());
            Assert.Equal(new[] { "My Style" }, definitions.GetStyleNames());
            Assert.Empty(definitions.GetTables());

            definitions.MakeSureMyStyleExists();
            definitions.MakeSureMyStyleExists();
            Assert.Equal(new[] { "My Style" }, definitions.GetTables());
            Assert.Equal(45, db.Rows("My Style").Count);

            definitions.DatabaseDo(Definitions.DataBaseAction.AddNewStyleSheet, "UK Spelling 2.1");
            definitions.DatabaseDo(Definitions.DataBaseAction.AddNewStyleSheet, "House \"Style\"");
            Assert.Equal(new[] { "My Style", "UK Spelling 2.1", "House \"Style\"" }, definitions.GetStyleNames());
            definitions.innoData = true;
            Assert.Equal(new[] { "My Style", "House \"Style\"", null }, definitions.GetTables());

            definitions.DatabaseDo(Definitions.DataBaseAction.DeleteStyleSheet, "My Style");
            definitions.DatabaseDo(Definitions.DataBaseAction.AddNewStyleSheet, "WHO Style 1.0");
            Assert.Equal(new[] { "House \"Style\"", "My Style", null }, definitions.GetStyleNames());
        }

        [Fact]
        public void DatabaseDo_CopiesTheTemplateAndDropsASheet()
        {
            definitions.DatabaseDo(Definitions.DataBaseAction.AddNewStyleSheet, "House");
            Assert.Equal(db.Rows("BlankStyleSheet").Select(r => r["styleRule_Description"]), db.Rows("House").Select(r => r["styleRule_Description"]));

            definitions.DatabaseDo(Definitions.DataBaseAction.DeleteStyleSheet, "House");
            Assert.Empty(definitions.GetTables());

            definitions.DatabaseDo(Definitions.DataBaseAction.DeleteStyleSheet, "House");
            Assert.True(definitions.HitError);
            definitions.HitError = false;

            definitions.DatabaseDo(Definitions.DataBaseAction.AddNewStyleSheet, "House [UK]");
            Assert.False(definitions.HitError);
            Assert.Equal(new[] { "House [UK]" }, definitions.GetTables());
        }

        [Fact]
        public void AddItem_AddsRulesAndExclusionsAndChangesPreferences()
        {
            definitions.MakeSureMyStyleExists();
            definitions.AddItem(8, "My Style", "colour", "color");
            definitions.AddItem(8, "My Style", strIgnore: "grey");
            definitions.AddItem(13, "My Style", strStyleDescription: "11 to 20", strStylePrefName: "numerals");
            definitions.AddItem(33, "My Style", strStyleDescription: "Punctuate short items", strStylePrefName: "Semicolon");

            var rule = db.Rows("My Style", "searchFor = 'colour'").Single();
            Assert.Equal(("color", "Spelling", 8, 46), (rule["replaceWith"], rule["testName"], Convert.ToInt32(rule["testNumber"]), Convert.ToInt32(rule["uniqueID"])));
            Assert.Equal(DBNull.Value, rule["ignoreWord"]);
            var exclusion = db.Rows("My Style", "searchFor = 'grey'").Single();
            Assert.Equal((true, 47), (Convert.ToBoolean(exclusion["ignoreWord"]), Convert.ToInt32(exclusion["uniqueID"])));

            Assert.Equal(("numerals", 2), (Value("11 to 20", "styleRule_PreferenceName"), Convert.ToInt32(Value("11 to 20", "styleRule_PreferenceID"))));
            Assert.Equal("Consistency", Value("1 to 10", "styleRule_PreferenceName"));
            Assert.All(db.Rows("My Style", "testNumber = 33"), row => Assert.Equal(("Semicolon", 3), (row["styleRule_PreferenceName"], Convert.ToInt32(row["styleRule_PreferenceID"]))));
            Assert.Equal("Consistency", db.Rows("My Style", "testNumber = 34").First()["styleRule_PreferenceName"]);
        }

        [Fact]
        public void BespokeExists_LoadsOneTestsRulesSettingsAndExclusions()
        {
            definitions.MakeSureMyStyleExists();
            Assert.False(definitions.BespokeExists(8));
            Assert.Equal(45, db.Rows("My Style").Count);

            definitions.AddItem(8, "My Style", " colour ", " color ");
            definitions.AddItem(8, "My Style", strIgnore: "grey");
            definitions.AddItem(8, "My Style", strIgnore: "centre");
            definitions.AddItem(24, "My Style", strIgnore: "et al");
            definitions.AddItem(18, "My Style", " 0.5", " .5");
            Assert.Equal(51, definitions.GetUID());

            Assert.True(definitions.BespokeExists(8));
            Assert.Equal("¬grey¬centre¬", definitions.strExclude);
            Assert.Equal(new[] { "colour", "color", "", "", "" }, Enumerable.Range(0, 5).Select(i => definitions.arrFindReplace[0, i]));
            Assert.Equal(1, definitions.arrFindReplace.GetLength(0));

            Assert.True(definitions.BespokeExists(18));
            Assert.Equal((" 0.5", " .5"), (definitions.arrFindReplace[0, 0], definitions.arrFindReplace[0, 1]));

            Assert.True(definitions.BespokeExists((int)Configuration.TestTypes.ExceptionsInArticles));
            Assert.Equal("¬et al¬", definitions.strExclude);

            Assert.False(definitions.BespokeExists(19));
            Assert.Equal(new[] { "Compass directions", "0", "", "Consistency" }, Enumerable.Range(0, 4).Select(i => definitions.arrSettings[0, i]));
            Assert.Null(definitions.arrSettings[16, 0]);
            definitions.AddItem(19, "My Style", strStyleDescription: "Numbers", strStylePrefName: "No hyphen");
            Assert.True(definitions.BespokeExists(19));
            Assert.Equal("2", definitions.arrSettings[1, 1]);

            definitions.CheckDatabases = false;
            Assert.False(definitions.BespokeExists(8));
            Assert.Equal("¬", definitions.strExclude);
            Assert.Equal(50, db.Rows("My Style").Count);
        }

        [Fact]
        public void GetUID_StartsAboveThirtyOneAndFlagsAMissingSheet()
        {
            definitions.DatabaseDo(Definitions.DataBaseAction.AddNewStyleSheet, "Empty");
            definitions.CurrentStyle = "Empty";
            StyleDatabase.Execute(db.File, "DELETE FROM Empty");
            Assert.Equal(32, definitions.GetUID());
            definitions.AddExtraRows();
            Assert.Empty(db.Rows("Empty"));

            definitions.CurrentStyle = "Missing";
            Assert.Equal(32, definitions.GetUID());
            Assert.True(definitions.HitError);
            definitions.HitError = false;
        }

        [Fact]
        public void TextSections_AreWrittenAndReadBack()
        {
            definitions.MakeSureMyStyleExists();
            definitions.GetTextSections();
            Assert.True(definitions.blnIgnoreReferences && definitions.blnCheckSectionsWithDoNotCheckSpelling);
            Assert.False(definitions.ignoreItalics || definitions.checkFootnotes || definitions.ignoreGuillemet || definitions.ignoreStraightDouble);
            Assert.Equal("", definitions.styleToIgnore);

            definitions.blnIgnoreReferences = false;
            definitions.ignoreItalics = true;
            definitions.ignoreStraightDouble = true;
            definitions.ignoreSmartSingle = true;
            definitions.styleToIgnore = "Block Quote";
            definitions.WriteTextSections();

            var reader = new Definitions(db.Logger) { serverLocation = db.File, CurrentStyle = "My Style" };
            reader.GetTextSections();
            Assert.Equal((false, true, true, true, false, "Block Quote"),
                (reader.blnIgnoreReferences, reader.ignoreItalics, reader.ignoreStraightDouble, reader.ignoreSmartSingle, reader.ignoreSmartDouble, reader.styleToIgnore));
            Assert.Equal(("Block Quote", 1), (Value("Section to exclude", "styleRule_PreferenceName"), Convert.ToInt32(Value("Section to exclude", "styleRule_PreferenceID"))));
            Assert.Equal("Off", Value("Ignore references", "styleRule_PreferenceName"));
        }

        [Fact]
        public void AddRowsForSettingsToAllStyles_AddsFiveHeadingRowsToEachSheet()
        {
            definitions.MakeSureMyStyleExists();
            definitions.DatabaseDo(Definitions.DataBaseAction.AddNewStyleSheet, "House");
            definitions.AddRowsForSettingsToAllStyles();

            var mine = db.Rows("My Style", "testNumber = 27");
            var house = db.Rows("House", "testNumber = 27");
            Assert.Equal(new[] { "Heading 5", "Heading 6", "Heading 7", "Heading 8", "Heading 9" }, mine.Select(r => r["styleRule_Description"]));
            Assert.Equal(Enumerable.Range(46, 10), mine.Concat(house).Select(r => Convert.ToInt32(r["uniqueID"])));
            Assert.All(house, row => Assert.Equal(("Consistency", "Settings", "Capitalization of headings"), (row["styleRule_PreferenceName"], row["sectionToDisplay"], row["testName"])));
        }

        [Fact]
        public void IsUnmodifiedStyle_HoldsForAFreshMyStyleOnly()
        {
            definitions.MakeSureMyStyleExists();
            Assert.True(definitions.IsUnmodifiedStyle("My Style"));

            definitions.DatabaseDo(Definitions.DataBaseAction.AddNewStyleSheet, "House");
            Assert.False(definitions.IsUnmodifiedStyle("House"));

            definitions.AddItem(8, "My Style", "colour", "color");
            Assert.False(definitions.IsUnmodifiedStyle("My Style"));
        }

        [Fact]
        public void CreateTableStatements_NameTheSqlServerCompactTypes()
        {
            var table = new DataTable("House");
            table.Columns.Add("uniqueID", typeof(int));
            table.Columns.Add("searchFor", typeof(string)).MaxLength = 250;
            table.Columns.Add("ignoreWord", typeof(bool));
            Assert.Equal("CREATE TABLE [House] ([uniqueID] Int, [searchFor] NVarChar (250), [ignoreWord] Bit)", Definitions.GetCreateTableStatement(table));
            Assert.Equal("CREATE TABLE [] ()", Definitions.GetCreateTableStatement(new DataTable()));

            Assert.Equal(SqlDbType.BigInt, Definitions.GetSqlDBTypeFromType(typeof(long)));
            Assert.Equal(SqlDbType.DateTime, Definitions.GetSqlDBTypeFromType(typeof(DateTime)));
            Assert.ThrowsAny<Exception>(() => Definitions.GetSqlDBTypeFromType(typeof(byte[])));
            Assert.Equal("NVarChar", Definitions.GetSqlServerCETypeName(SqlDbType.NVarChar, -1));
        }
    }
}
