using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TorvoTor.PerfectIt.Core;
using Xunit;

namespace TorvoTor.PerfectIt.Styles.Tests
{
    /// <summary>
    /// Moving rules between sheets, XML files and legacy lists, and gathering them for a test.
    /// </summary>
    public class TransferTests : IDisposable
    {
        private readonly StyleDatabase db = new StyleDatabase();
        private readonly Definitions definitions;

        public TransferTests()
        {
            definitions = db.Definitions;
            definitions.MakeSureMyStyleExists();
        }

        public void Dispose()
        {
            Assert.False(definitions.HitError, string.Join("\n", db.Logger.Messages));
            db.Dispose();
        }

        [Fact]
        public void ExportAndCombine_MoveRulesBetweenSheetsAndStopAtReadOnly()
        {
            definitions.AddItem(8, "My Style", "colour", "color");
            definitions.AddItem(8, "My Style", strIgnore: "grey");
            definitions.AddItem(19, "My Style", strStyleDescription: "Numbers", strStylePrefName: "No hyphen");
            var file = Path.Combine(db.Folder, "My Style.pft");
            definitions.Export("My Style", file);
            Assert.Equal(47, XDocument.Load(file).Root.Elements().Count());

            definitions.CurrentStyle = "Imported";
            Assert.True(definitions.Combine(true, "Imported", file));
            Assert.Equal(47, db.Rows("Imported").Count);
            Assert.Equal("color", db.Rows("Imported", "searchFor = 'colour'").Single()["replaceWith"]);
            Assert.Equal("No hyphen", db.Rows("Imported", "styleRule_Description = 'Numbers'").Single()["styleRule_PreferenceName"]);

            definitions.AddItem(8, "Imported", "colour", "colur");
            definitions.AddItem(8, "Imported", "centre", "center");
            definitions.Export("Imported", file.Replace("My Style", "Imported"));
            definitions.CurrentStyle = "My Style";
            Assert.True(definitions.Combine(false, "My Style", file.Replace("My Style", "Imported")));
            Assert.Equal("colur", db.Rows("My Style", "searchFor = 'colour'").Single()["replaceWith"]);
            Assert.Single(db.Rows("My Style", "searchFor = 'centre'"));
            Assert.Single(db.Rows("My Style", "searchFor = 'grey'"));

            definitions.CheckIfReadOnly();
            Assert.False(definitions.readOnly);
            var readOnlyFile = Path.Combine(db.Folder, "Locked.pft");
            definitions.Export("My Style", readOnlyFile, true);
            Assert.Empty(db.Rows("My Style", "testNumber = 0"));
            definitions.AddItem(8, "My Style", "theatre", "theater");
            Assert.False(definitions.Combine(false, "Imported", readOnlyFile));
            Assert.Empty(db.Rows("Imported", "searchFor = 'theatre'"));

            definitions.CurrentStyle = "Locked";
            Assert.True(definitions.Combine(true, "Locked", readOnlyFile));
            definitions.CheckIfReadOnly();
            Assert.True(definitions.readOnly);
            definitions.AddItem(8, "Imported", "metre", "meter");
            definitions.Export("Imported", file.Replace("My Style", "Imported"));
            Assert.False(definitions.Combine(false, "Locked", file.Replace("My Style", "Imported")));
            Assert.Empty(db.Rows("Locked", "searchFor = 'metre'"));
        }

        [Fact]
        public void UpdateTestNumbers_RenumbersRowsByTestNameAndMapsOldDashNames()
        {
            var table = new DataTable();
            table.Columns.Add("testNumber");
            table.Columns.Add("testName");
            table.Columns.Add("styleRule_PreferenceName");
            table.Columns.Add("styleRule_PreferenceID");
            table.Rows.Add("3", "SPELLING", "", "");
            table.Rows.Add("99", "No such test", "", "");
            table.Rows.Add("5", "Dashes", "Do not test", "1");

            definitions.UpdateTestNumbers(ref table);

            Assert.Equal(new object[] { "8", "99", "19" }, table.Rows.Cast<DataRow>().Select(r => r["testNumber"]));
            Assert.Equal(("Do not test", "4"), (table.Rows[2]["styleRule_PreferenceName"], table.Rows[2]["styleRule_PreferenceID"]));
        }

        private const string FindText = "[Hyphenation excluded]\ne-mail;e mail;email;\n" +
                                        "[Spelling variations excluded]\ncolour;color¬UK;grey;gray;\n" +
                                        "[Preferred spelling excluded]\nASAP/as soon as possible¬avoid/x/\n" +
                                        "[Abbreviations excluded]\neg;e.g.;\n" +
                                        "[Phrases in capitals excluded]\nHELLO WORLD;x;\n" +
                                        "[Comments left behind]\nTODO¬remove|FIXME|\n" +
                                        "[Numerical characters]\n1;1;2;2;\n" +
                                        "[Compound words]\n1;-;anti; ;\n" +
                                        "[Bullet/List Punctuation]\n1;0;2;3;\n" +
                                        "[Bullet/List Capitals]\n1;Uppercase;2;lowercase;\n";

        private const string ExclusionText = "[Hyphenation excluded]\nco operate;Nonstop;re-use;\n" +
                                             "[Contractions excluded]\nDon't;\n" +
                                             "[Phrases in capitals excluded]\nUNITED NATIONS;\n" +
                                             "[Abbreviations excluded]\nNASA;\n";

        [Fact]
        public void UpgradeVersionOneStyle_TurnsLegacyListsIntoASheet()
        {
            string exclusions = null, finds = null;
            Assert.True(definitions.blnVerifyPerfectItOldFile(ExclusionText + "-------------PerfectItFile-------------\n" + FindText, ref exclusions, ref finds));
            Assert.Equal(ExclusionText.TrimEnd('\n'), definitions.strOldExcludeFile);
            Assert.StartsWith("-\n[Hyphenation excluded]", definitions.strOldFindFile);

            definitions.UpgradeVersionOneStyle("Legacy");
            var rows = db.Rows("Legacy");
            string Rule(string search) => string.Join("|", rows.Where(r => Equals(r["searchFor"], search))
                .Select(r => $"{r["replaceWith"]}:{r["wordComment"]}:{r["testNumber"]}:{r["ignoreWord"]}"));
            string Preference(int test, string description) => rows.Where(r => Convert.ToInt32(r["testNumber"]) == test && Equals(r["styleRule_Description"], description))
                .Select(r => $"{r["styleRule_PreferenceName"]}:{r["styleRule_PreferenceID"]}").Single();

            Assert.Equal("e mail::1:|email::2:", Rule("e-mail"));
            Assert.Equal("color:UK:8:", Rule("colour"));
            Assert.Equal("as soon as possible:avoid:7:", Rule("ASAP"));
            Assert.Equal("e.g.::16:", Rule("eg"));
            Assert.Single(rows, r => Equals(r["replaceWith"], "HELLO WORLD") && Convert.ToInt32(r["testNumber"]) == 26);
            Assert.Equal(":remove:37:", Rule("TODO"));
            Assert.Equal("::1:True", Rule("co operate"));
            Assert.Equal("::2:True", Rule("nonstop"));
            Assert.Equal("::1:True|::2:True", Rule("re-use"));
            Assert.Equal(rows.Count, rows.Select(r => r["uniqueID"]).Where(id => !(id is DBNull)).Distinct().Count());
            Assert.Equal("::12:True", Rule("don't"));
            Assert.Equal("::26:True", Rule("United Nations"));
            Assert.Equal("::16:True", Rule("NASA"));
            Assert.Equal("Words:1", Preference(13, "1 to 10"));
            Assert.Equal("Numerals:2", Preference(13, "11 to 20"));
            Assert.Equal("Consistency:0", Preference(13, "21 to 100"));
            Assert.Equal("With hyphen:1", Preference(19, "Compass directions"));
            Assert.Equal("No hyphen:2", Preference(19, "The prefix 'anti'"));
            Assert.Equal("Consistency:0", Preference(19, "The prefix 'co'"));
            Assert.Equal("No punctuation:11", Preference(34, "Punctuate short items"));
            Assert.Equal("Semicolon:3", Preference(33, "Punctuate long items"));
            Assert.Equal("Uppercase:4", Preference(35, "Capitals for short items"));
            Assert.Equal("Lowercase:3", Preference(36, "Capitals for long items"));

            Assert.False(definitions.blnVerifyPerfectItOldFile("no separator", ref exclusions, ref finds));
        }

        [Fact]
        public void LegacyReaders_FindTheLineUnderEachHeader()
        {
            definitions.strOldFindFile = FindText;
            string line = null;
            definitions.LearnOrReturnAString(false, (int)Configuration.TestTypes.Spelling, ref line);
            Assert.Equal("colour;color¬UK;grey;gray;", line);
            definitions.LearnOrReturnAString(false, (int)Configuration.TestTypes.Contractions, ref line);
            Assert.Equal("", line);

            string header = "unchanged";
            Assert.False(definitions.ReturnFunctionLearnCheck(true, ref header, (int)Configuration.TestTypes.Ellipsis));
            Assert.Equal("unchanged", header);
            Assert.True(definitions.ReturnFunctionLearnCheck(true, ref header, (int)Configuration.TestTypes.Authors));
            Assert.Equal("[Abbreviations excluded]", header);
            Assert.False(definitions.ReturnFunctionLearnCheck(false, ref header, (int)Configuration.TestTypes.Authors));
            Assert.Equal("[Abbreviation definitions]", header);
            Assert.True(definitions.ReturnFunctionLearnCheck(false, ref header, (int)Configuration.TestTypes.SentenceListBulletCases));
            Assert.Equal("[Bullet/List Capitals]", header);

            var pairs = new string[1, 1];
            definitions.strOldFindFile = "[Abbreviations excluded]\na;b;c;\n";
            Assert.False(definitions.fnBespokeAbbrevTwoForms(ref pairs));
            var numbers = new int[0];
            definitions.strOldFindFile = "[Bullet/List Punctuation]\n1;x;\n";
            Assert.False(definitions.fnBespokeBulletPunc(ref numbers));
            definitions.strOldFindFile = "[Compound words]\n4; ;pre;-;\n";
            var general = new string[0];
            var compounds = new[] { null, "pre", "post" };
            Assert.True(definitions.fnBespokeCompounds(ref general, ref compounds));
            Assert.Equal((" ", "-", "post"), (general[4], compounds[1], compounds[2]));
        }

        [Fact]
        public void FillPreferences_GathersTextPreferencesRulesAndPrefixes()
        {
            definitions.GetTextSections();
            definitions.ignoreGuillemet = true;
            definitions.checkFootnotes = true;
            definitions.WriteTextSections();
            definitions.AddItem(1, "My Style", strIgnore: "e-mail");
            definitions.AddItem(2, "My Style", "co-operate", "cooperate");
            definitions.AddItem(19, "My Style", strStyleDescription: "The prefix 'anti'", strStylePrefName: "Do not test");
            definitions.AddItem(19, "My Style", strStyleDescription: "The prefix 'non'", strStylePrefName: "With hyphen");
            definitions.AddItem(19, "My Style", strStyleDescription: "Numbers", strStylePrefName: "Do not test");
            definitions.AddItem(14, "My Style", strStyleDescription: "Number-fold", strStylePrefName: "Consistency");

            var reader = new Definitions(db.Logger) { serverLocation = db.File, CheckDatabases = true, CurrentStyle = "My Style" };
            reader.GetTextSections();
            StyleResults results = null;
            reader.FillPreferences(ref reader, ref results, (int)Configuration.TestTypes.Dashes);
            Assert.Equal("My Style", results.Name);
            Assert.True(results.TextSectionPreferences.IgnoreGuillemet);
            Assert.False(results.TextSectionPreferences.IgnoreQuotesOff || results.TextSectionPreferences.IgnoreFootnotes);
            Assert.True(results.TextSectionPreferences.IgnoreReferences);
            Assert.Equal("¬¬e-mail¬¬¬¬co-operate¬cooperate¬¬¬¬¬", results.Exclude);
            Assert.Equal(17, results.Settings.GetLength(0));

            results = null;
            reader.FillPreferences(ref reader, ref results, (int)Configuration.TestTypes.Hyphenation);
            Assert.Equal("TWENTY;THIRTY;FORTY;FIFTY;SIXTY;SEVENTY;EIGHTY;NINETY;ANTI;", results.RemoveHardCoding.Substring(1));
            Assert.StartsWith("CO;COUNTER;INTER;MULTI;NON;", reader.strPrefixesToAdd);
            Assert.DoesNotContain("ANTI", reader.strPrefixesToAdd);
            Assert.Equal("¬e-mail¬", results.Exclude);

            reader.FillPreferences(ref reader, ref results, (int)Configuration.TestTypes.HyphenationVariants);
            Assert.Equal("NON;", results.PrefixesToAdd);
            Assert.Equal("co-operate", results.FindReplace[0, 0]);

            results = new StyleResults();
            reader.FillPreferences(ref reader, ref results, (int)Configuration.TestTypes.Measurements);
            Assert.Null(results.Exclude);
            Assert.True(results.TextSectionPreferences.IgnoreGuillemet);
        }

        [Fact]
        public void FillPreferences_AddsFoldWordsWhenNumberFoldIsSet()
        {
            definitions.AddItem(14, "My Style", strStyleDescription: "Number-fold", strStylePrefName: "On");
            StyleResults results = null;
            var reader = definitions;
            reader.FillPreferences(ref reader, ref results, (int)Configuration.TestTypes.HyphenationVariants);
            Assert.Contains("onefold¬twofold¬", results.Exclude);
        }
    }
}
