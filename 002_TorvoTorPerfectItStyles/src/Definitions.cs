/*
 * Keeps every house-style sheet as its own table in a SQL Server Compact file, and moves rule rows
 * between those tables, the checking engine, XML export files and legacy text lists. Each method
 * that touches the database builds a fresh connection through Connect, runs its reads or adapter
 * updates, then closes and disposes the connection in finally, so no connection outlives a call;
 * failures are logged and flagged on HitError rather than thrown. CurrentStyle names the table
 * most reads use: BespokeExists fills arrFindReplace, arrSettings and strExclude for one test,
 * GetTextSections fills the quote and section flags, and FillPreferences copies both into a
 * StyleResults. Migration first loads legacy text into strOldExcludeFile and strOldFindFile
 * through CanWeAddStyle or blnVerifyPerfectItOldFile, then UpgradeVersionOneStyle parses it
 * through LearnOrReturnAString and the fn readers into a new table.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.SqlTypes;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using TorvoTor.Logging;
using TorvoTor.PerfectIt.Core;

namespace TorvoTor.PerfectIt.Styles
{
	/// <summary>
	/// Each method replaces the shared con and da fields and disposes con when it ends, so an
	/// instance serves one call at a time; two overlapping calls on the same instance would close
	/// each other's connection.
	/// </summary>
	public class Definitions
	{
		
		/// <summary>
		/// Replaced by Connect on every call and disposed in each method's finally block, so
		/// callers must call Connect and Open again before any query.
		/// </summary>
		private SqlCeConnection con;
		/// <summary>
		/// Adapter of the most recent query; write paths attach freshly built update and insert
		/// commands to it just before calling Update.
		/// </summary>
		private SqlCeDataAdapter da;
		
        private readonly ILoggerService logger;

        public enum DataBaseAction
		{
			AddNewStyleSheet,
			DeleteStyleSheet,
			CombineStyleSheet,
			ExportStyleSheet,
			ImportStyleSheet
		}

		/// <summary>
		/// When set, Connect uses this string as the whole data source path and ignores the folder
		/// argument, so one value redirects every read and write.
		/// </summary>
		public string serverLocation;
		/// <summary>
		/// When true, GetTables hides tables whose names match its fixed list of built-in style
		/// names followed by a version such as "2.1".
		/// </summary>
		public bool innoData;

		public int iMaxRows;
		/// <summary>
		/// FillPreferences resets this and appends upper-case prefixes, each followed by a
		/// semicolon, for example "ANTI;NON;".
		/// </summary>
		public string strPrefixesToAdd;
		/// <summary>
		/// Filled by BespokeExists: it starts with the '¬' separator and each ignored word is
		/// followed by another, so two words give "¬colour¬grey¬".
		/// </summary>
		public string strExclude;
        /// <summary>
        /// Filled by BespokeExists with one row per non-ignore rule row; columns are search text,
        /// replacement, comment, case-sensitive flag text and report description, and rows that
        /// hold settings keep their slots null.
        /// </summary>
        public string[,] arrFindReplace;
        /// <summary>
        /// Filled by BespokeExists with columns description, preference ID, comment and preference
        /// name; it shares its row index with arrFindReplace, so a find/replace row leaves its
        /// settings slots null and the reverse.
        /// </summary>
        public string[,] arrSettings;
        /// <summary>
        /// This flag and those below are read from the 'textSections' rows by GetTextSections and
        /// written back by WriteTextSections, where a preference ID of 0 means false and any other
        /// ID means true.
        /// </summary>
        public bool blnIgnoreReferences;
		public bool blnCheckSectionsWithDoNotCheckSpelling;
		public string styleToIgnore;
		public bool ignoreStraightDouble;
		public bool ignoreStraightSingle;
		public bool ignoreGuillemet;
		public bool ignoreSmartDouble;
		public bool ignoreSmartSingle;
		public bool ignoreQuotesOff;
		public bool ignoreItalics;
		public bool checkFootnotes;
		/// <summary>
		/// Set by CheckIfReadOnly, which looks for the same "Read only" marker row that Export adds
		/// to read-only copies.
		/// </summary>
		public bool readOnly;
		/// <summary>
		/// Whole text of the legacy exclusion list; LearnOrReturnAString scans it line by line when
		/// called with blnNeverFind true.
		/// </summary>
		public string strOldExcludeFile;
		/// <summary>
		/// Whole text of the legacy find list; LearnOrReturnAString scans it when blnNeverFind is
		/// false.
		/// </summary>
		public string strOldFindFile;

        public Definitions(ILoggerService logger)
        {
            this.logger = logger;
        }
		
		#region "Generic Functions"
		
		/// <summary>
		/// Set true by every catch block in this class and cleared by none of them, so a caller
		/// that checks it after a batch of calls learns that at least one failed.
		/// </summary>
		public bool HitError
		{
		    get;
		    set;
		}

		/// <summary>
		/// BespokeExists reads the database only while this is true; otherwise it returns false and
		/// leaves arrFindReplace, arrSettings and strExclude as the previous call left them.
		/// </summary>
		public bool CheckDatabases
		{
		    get;
		    set;
		}

		/// <summary>
		/// Table name used by BespokeExists, GetTextSections, WriteTextSections, GetUID,
		/// AddExtraRows and CheckIfReadOnly; AddItem, Combine and UpgradeVersionOneStyle also get
		/// their new IDs from GetUID, so from this table.
		/// </summary>
		public string CurrentStyle
		{
		    get;
		    set;
		}

		/// <summary>
		/// Doubles each closing quote so a table name can sit inside a quoted identifier: with a
		/// double quote as closer, My"Style becomes My""Style, and with ']' as closer, A]B becomes
		/// A]]B. Null or empty names come back unchanged.
		/// </summary>
		private static string EscapeName(string strName, string strCloseQuote)
		{
			if (string.IsNullOrEmpty(strName)) {
				return strName;
			}
			return strName.Replace(strCloseQuote, strCloseQuote + strCloseQuote);
		}

		/// <summary>
		/// Returns the style table names with "My Style" always among them, creating that table
		/// through DatabaseDo when the list and its empty slots show it is missing.
		/// </summary>
		public string[] GetStyleNames()
		{
			string[] strTables = GetTables();

			bool blnMyStyleExists = false;

			if (!(strTables == null))
			{
				// A plain scan of the whole array, since the name may sit at any position.
				for (int i = 0; i <= strTables.GetUpperBound(0); i++) {
					if (strTables[i] == "My Style") {
						blnMyStyleExists = true;
					}
				}

				// Empty slots occur when GetTables failed and returned its one-slot default, or
				// when innoData filtering left trailing nulls; such a slot is reused for "My
				// Style" after the table is created.
				if (!blnMyStyleExists) {
					for (int i = 0; i <= strTables.GetUpperBound(0); i++) {
						if (string.IsNullOrEmpty(strTables[i])) {
							DatabaseDo(DataBaseAction.AddNewStyleSheet, "My Style");
							strTables[i] = "My Style";
							blnMyStyleExists = true;
							break;
						}
					}
				}

				if (!blnMyStyleExists) {
					// No empty slot to reuse, so the list grows by one: with three names the upper
					// bound is 2, the new array has 4 slots and "My Style" goes in slot 3.
					string[] arrTempStrings = new string[strTables.GetUpperBound(0) + 2];

					for (int i = 0; i <= strTables.GetUpperBound(0); i++) {
						if (!string.IsNullOrEmpty(strTables[i])) {
							arrTempStrings[i] = string.Copy(strTables[i]);
						}
					}

					arrTempStrings[arrTempStrings.GetUpperBound(0)] = "My Style";
					blnMyStyleExists = true;

					// Copies back into an array of the grown length, so the result holds every
					// earlier name plus the added one at the end.
					strTables = new string[arrTempStrings.GetUpperBound(0) + 1];

					for (int i = 0; i <= arrTempStrings.GetUpperBound(0); i++) {
						if (!string.IsNullOrEmpty(arrTempStrings[i])) {
							strTables[i] = string.Copy(arrTempStrings[i]);
						}
					}
				}
			}

			// Reached only when GetTables returned null; the table is created and becomes the only
			// name returned.
			if (!blnMyStyleExists) {
				DatabaseDo(DataBaseAction.AddNewStyleSheet, "My Style");
				strTables = new string[1];
				strTables[0] = "My Style";
			}

			return strTables;
		}
		
		/// <summary>
		/// Builds the connection string but does not open it; every caller calls Open next. An
		/// empty folder uses the default folder, the older folder name selects the older file name,
		/// and the path sits under the user's local application data.
		/// </summary>
		public void Connect(string strFolder = "")
		{
			string strDB = string.Empty;

			// serverLocation, when set, bypasses the folder and file name logic entirely.
			if (string.IsNullOrEmpty(this.serverLocation)) {
				if (strFolder == "") {
					strFolder = "PerfectIt3";
				}

				string strStylesFileName = "Style-Data.sdf";
				if (strFolder=="PerfectIt2") {
				    strStylesFileName = "StyleData.sdf";
				}

				strDB = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), strFolder), strStylesFileName);
			} else {
				strDB = this.serverLocation;
			}

			// A new connection object each time, because the previous one was disposed in the last
			// method's finally block.
			con = new SqlCeConnection();
			con.ConnectionString = "Data Source=" + strDB + ";Persist Security Info=False;";
		}
		
		/// <summary>
		/// Saves one rule into strTableName. Ignore text creates a new exclusion row, a preference
		/// name changes the preference on existing rows of that test, and anything else appends a
		/// find/replace row; the adapter then writes only the rows that changed.
		/// </summary>
		public void AddItem(int iTestNumber, string strTableName, string strSearch = "", string strReplace = "", string strIgnore = "", string strStyleDescription = "", string strStylePrefName = "")
		{
			try {
				// GetUID opens and closes its own connection, so it must run before Connect
				// replaces con here; it reads the CurrentStyle table, not strTableName.
				int iUniqueID = this.GetUID();

				this.Connect();
				con.Open();

				string strQuote = "\"";

                string strSQL = string.Empty;
                strSQL = "SELECT * FROM " + strQuote + EscapeName(strTableName, strQuote) + strQuote;

                SqlCeCommand cmd = new SqlCeCommand(strSQL, con);

				da = new SqlCeDataAdapter(strSQL, con);

				DataSet ds = new DataSet(strTableName);
				da.Fill(ds, strTableName);
				int iTableIndex = 0;
				DataTable dt = ds.Tables[iTableIndex];
                // testName is stored as the display name of the test with this number, which
                // UpdateTestNumbers later relies on to rebuild test numbers.
                string strTestName = new Test(logger, (Configuration.TestTypes) iTestNumber, Configuration.TestRunTypes.Normal, "").TestType.DisplayName;
                int i;
                int iStylePrefID = 0;

				// An exclusion is stored as searchFor holding the ignored text with ignoreWord
				// "True", which BespokeExists later collects into strExclude.
				if (!string.IsNullOrEmpty(strIgnore)) {
					strSearch = string.Copy(strIgnore);
					strIgnore = "True";
				} else if (!string.IsNullOrEmpty(strStylePrefName)) {
					string[] prefs = new PunctuationSigns().BespokeOptions(iTestNumber);

					for (i = 0; i <= prefs.GetUpperBound(0); i++) {
						if (!string.IsNullOrEmpty(prefs[i])) {
							if (prefs[i].ToUpper() == strStylePrefName.ToUpper()) {
								iStylePrefID = i;
								break;
							}
						}
					}
				}

				// No preference name means a new row in the Added state, which Update sends
				// through the insert command.
				if (string.IsNullOrEmpty(strStylePrefName)) {
					DataRow dr = ds.Tables[iTableIndex].NewRow();
					dr["searchFor"] = strSearch;
					dr["replaceWith"] = strReplace;
					dr["testName"] = strTestName;
					dr["testNumber"] = Convert.ToString(iTestNumber);
					dr["uniqueID"] = iUniqueID;
					if (!string.IsNullOrEmpty(strIgnore)) {
						dr["ignoreWord"] = strIgnore;
					}
                    ds.Tables[iTableIndex].Rows.Add(dr);
				} else {
					foreach (DataRow dr in ds.Tables[iTableIndex].Rows)
					{
					    if (Convert.ToString(iTestNumber) == dr["testNumber"].ToString())
					    {
					        // For Dashes and MeasurementsAnalyzedWithWords several rows share the test
					        // number, so only the row whose description matches is changed and the loop
					        // stops; for every other test all rows of that number get the new preference.
					        if (iTestNumber == (int) Configuration.TestTypes.Dashes | iTestNumber == (int) Configuration.TestTypes.MeasurementsAnalyzedWithWords)
					        {
					            if (dr["styleRule_Description"].ToString() == strStyleDescription)
					            {
					                dr["styleRule_PreferenceName"] = strStylePrefName;
					                dr["styleRule_PreferenceID"] = Convert.ToString(iStylePrefID);
					                break;
					            }
					        }
					        else
					        {
					            dr["styleRule_PreferenceName"] = strStylePrefName;
					            dr["styleRule_PreferenceID"] = Convert.ToString(iStylePrefID);
					        }
					    }
					}

				}

				// Keyed by uniqueID; the adapter runs it once per modified row, filling each
				// parameter from the column of the same name.
				string strUpdate = @"
                    update " + strQuote + EscapeName(strTableName, strQuote) + strQuote + @"
                    set
                        searchFor = @searchFor,
                        replaceWith = @replaceWith,
                        ignoreWord = @ignoreWord,
                        wordComment = @wordComment,
                        wordCategory = @wordCategory,
                        styleRule_Description = @styleRule_Description,
                        styleRule_PreferenceName = @styleRule_PreferenceName,
                        styleRule_PreferenceID = @styleRule_PreferenceID,
                        testName = @testName,
                        testNumber = @testNumber,
                        allowWildCards = @allowWildCards,
                        caseSensitive = @caseSensitive,
                        reportDescription = @reportDescription
                    where
                        uniqueID = @uniqueID
                    ";

				string strInsert = @"
                    insert into " + strQuote + EscapeName(strTableName, strQuote) + strQuote + @"
                    (
                        uniqueID,
                        searchFor,
                        replaceWith,
                        ignoreWord,
                        wordComment,
                        wordCategory,
                        styleRule_Description,
                        styleRule_PreferenceName,
                        styleRule_PreferenceID,
                        testName,
                        testNumber,
                        allowWildCards,
                        caseSensitive,
                        reportDescription
                    )
                    values
                    (
                        @uniqueID,
                        @searchFor,
                        @replaceWith,
                        @ignoreWord,
                        @wordComment,
                        @wordCategory,
                        @styleRule_Description,
                        @styleRule_PreferenceName,
                        @styleRule_PreferenceID,
                        @testName,
                        @testNumber,
                        @allowWildCards,
                        @caseSensitive,
                        @reportDescription
                    )";

				// Builds the update command on the first pass and the insert command on the
				// second, with the same parameter list on each.
				for (i = 0; i <= 1; i++) {
					if (i == 0) {
						cmd = new SqlCeCommand(strUpdate, con);
					} else {
						cmd = new SqlCeCommand(strInsert, con);
					}

					// Each parameter is bound to a source column of the same name when the table
					// has it, so the adapter reads each row's value; a table without that column
					// gets a fixed DBNull so the statement still has every parameter it names.
					if (ds.Tables[iTableIndex].Columns.Contains("uniqueID")) {
						// Text sizes of 250, and 1500 for wordComment and
						// styleRule_PreferenceName, match the column widths DatabaseDo gives new
						// tables.
						cmd.Parameters.Add("@uniqueID", SqlDbType.Int, 4, "uniqueID");
					} else {
						cmd.Parameters.AddWithValue("@uniqueID", DBNull.Value);
					}

					if (ds.Tables[iTableIndex].Columns.Contains("searchFor")) {
						cmd.Parameters.Add("@searchFor", SqlDbType.NVarChar, 250, "searchFor");
					} else {
						cmd.Parameters.AddWithValue("@searchFor", DBNull.Value);
					}
					if (ds.Tables[iTableIndex].Columns.Contains("replaceWith")) {
						cmd.Parameters.Add("@replaceWith", SqlDbType.NVarChar, 250, "replaceWith");
					} else {
						cmd.Parameters.AddWithValue("@replaceWith", DBNull.Value);
					}
					if (ds.Tables[iTableIndex].Columns.Contains("ignoreWord")) {
						cmd.Parameters.Add("@ignoreWord", SqlDbType.Bit, 1, "ignoreWord");
					} else {
						cmd.Parameters.AddWithValue("@ignoreWord", DBNull.Value);
					}
					if (ds.Tables[iTableIndex].Columns.Contains("wordComment")) {
						cmd.Parameters.Add("@wordComment", SqlDbType.NVarChar, 1500, "wordComment");
					} else {
						cmd.Parameters.AddWithValue("@wordComment", DBNull.Value);
					}
					if (ds.Tables[iTableIndex].Columns.Contains("wordCategory")) {
						cmd.Parameters.Add("@wordCategory", SqlDbType.Int, 4, "wordCategory");
					} else {
						cmd.Parameters.AddWithValue("@wordCategory", DBNull.Value);
					}
					if (ds.Tables[iTableIndex].Columns.Contains("styleRule_Description")) {
						cmd.Parameters.Add("@styleRule_Description", SqlDbType.NVarChar, 250, "styleRule_Description");
					} else {
						cmd.Parameters.AddWithValue("@styleRule_Description", DBNull.Value);
					}
					if (ds.Tables[iTableIndex].Columns.Contains("styleRule_PreferenceName")) {
						cmd.Parameters.Add("@styleRule_PreferenceName", SqlDbType.NVarChar, 1500,
							"styleRule_PreferenceName");
					} else {
						cmd.Parameters.AddWithValue("@styleRule_PreferenceName", DBNull.Value);
					}
					if (ds.Tables[iTableIndex].Columns.Contains("styleRule_PreferenceID")) {
						cmd.Parameters.Add("@styleRule_PreferenceID", SqlDbType.Int, 4, "styleRule_PreferenceID");
					} else {
						cmd.Parameters.AddWithValue("@styleRule_PreferenceID", DBNull.Value);
					}
					if (ds.Tables[iTableIndex].Columns.Contains("testName")) {
						cmd.Parameters.Add("@testName", SqlDbType.NVarChar, 250, "testName");
					} else {
						cmd.Parameters.AddWithValue("@testName", DBNull.Value);
					}
					if (ds.Tables[iTableIndex].Columns.Contains("testNumber")) {
						cmd.Parameters.Add("@testNumber", SqlDbType.Int, 4, "testNumber");
					} else {
						cmd.Parameters.AddWithValue("@testNumber", DBNull.Value);
					}

					if (ds.Tables[iTableIndex].Columns.Contains("allowWildCards")) {
						cmd.Parameters.Add("@allowWildCards", SqlDbType.Bit, 1, "allowWildCards");
					} else {
						cmd.Parameters.AddWithValue("@allowWildCards", DBNull.Value);
					}
					if (ds.Tables[iTableIndex].Columns.Contains("caseSensitive")) {
						cmd.Parameters.Add("@caseSensitive", SqlDbType.Bit, 1, "caseSensitive");
					} else {
						cmd.Parameters.AddWithValue("@caseSensitive", DBNull.Value);
					}
					if (ds.Tables[iTableIndex].Columns.Contains("reportDescription")) {
						cmd.Parameters.Add("@reportDescription", SqlDbType.NVarChar, 250, "reportDescription");
					} else {
						cmd.Parameters.AddWithValue("@reportDescription", DBNull.Value);
					}

					if (i == 0) {
						da.UpdateCommand = cmd;
					} else {
						da.InsertCommand = cmd;
					}
				}
				// Update sends only Added and Modified rows; rows that Fill loaded and nothing
				// touched produce no SQL.
				da.Update(ds.Tables[iTableIndex]);

			} catch (Exception e) {
                logger.LogCritical(e);
                this.HitError = true;
			} finally {
				if (con != null) {
					con.Close();
					con.Dispose();
				}
			}
		}
		
		/// <summary>
		/// Lists the user tables of the chosen database file from INFORMATION_SCHEMA.TABLES,
		/// leaving out the worker table and the blank template used to create new sheets.
		/// </summary>
		public string[] GetTables(string dbName = "", string strFolder = "")
		{
			// Default returned when the query fails: one null slot, which GetStyleNames treats as
			// an empty slot to reuse.
			string[] strTableNames = new string[1];

			try {
				// The folder argument picks which database file is listed, so migration can list
				// the older and newer files in turn.
				this.Connect(strFolder);
				con.Open();

				string strSQL = string.Empty;

				strSQL = @"SELECT     
                            *
                        FROM  
                            INFORMATION_SCHEMA.TABLES";


				da = new SqlCeDataAdapter(strSQL, con);

				DataSet ds = new DataSet("TempName");
				da.Fill(ds, "TempName");

				DataTable dt = ds.Tables[0];
				// Sized for every row; the skipped internal tables leave nulls at the end.
				string[] strTemps = new string[dt.Rows.Count];

				int iCountTemp = 0;

				foreach (DataRow dr in dt.Rows) {
					// Column 2 is the third column of INFORMATION_SCHEMA.TABLES, the table name.
					if (dr[2].ToString() != "tblWorkers" && dr[2].ToString() != "BlankStyleSheet") {
						strTemps[iCountTemp] = dr[2].ToString();
						iCountTemp++;
					}
				}

				// Sized to the kept count; with innoData on, names removed by the regex leave
				// trailing nulls, so 4 kept names with 1 removed give a 4-slot array whose last
				// slot is null.
				strTableNames = new string[iCountTemp];

				string strExpression = string.Empty;

				// Matches a listed style name followed by a space and a digit-dot-digit version,
				// for example a name then " 2.1"; matching tables are hidden from the list.
				if (this.innoData) {
					strExpression =
						"\\b(American Legal Style|Australian Government Style|Australian Spelling|Canadian Spelling|European Union Style|UK Spelling|United Nations Style|US Spelling|WHO Style) [0-9]\\.[0-9]";
				}

				int iCountUp = 0;

				for (int i = 0; i <= strTemps.GetUpperBound(0); i++) {
					if (!string.IsNullOrEmpty(strTemps[i])) {
						if (this.innoData == false) {
							strTableNames[iCountUp] = string.Copy(strTemps[i]);
							iCountUp++;
						} else if (!Regex.IsMatch(strTemps[i], strExpression)) {
							strTableNames[iCountUp] = string.Copy(strTemps[i]);
							iCountUp++;
						}
					}
				}


			} catch (Exception e) {
				// Read failures are logged at debug level, unlike write paths that log as
				// critical.
				this.HitError = true;
                logger.LogDebug(e);
			} finally {
				if (con != null) {
					con.Close();
					con.Dispose();
				}
			}

			return strTableNames;
		}
		
		/// <summary>
		/// Loads one test's rules from CurrentStyle into arrFindReplace, arrSettings and
		/// strExclude, and returns true if there is any exclusion, any find/replace row or any
		/// non-zero preference. When some expected settings rows are missing it runs AddExtraRows.
		/// </summary>
		public bool BespokeExists(int FunctionChooser)
		{
			bool blnBespokeExists = false;
			var blnDatabaseBespokes = true;

			
			// These tests keep their rules under the Authors test number, so the query is run for
			// Authors instead.
			switch (FunctionChooser) {
				case (int) Configuration.TestTypes.ExceptionsInArticles:
				case (int) Configuration.TestTypes.ArgotIndustrySpecificTerms:
				case (int) Configuration.TestTypes.Thousands:
				case (int) Configuration.TestTypes.DOIAndDOIDeclaration:
				case (int) Configuration.TestTypes.GivenNameFamilyName:
					FunctionChooser = (int) Configuration.TestTypes.Authors;
					break;
			}

			bool blnHC = false;

			#region "Database searching"

			// blnHC is false and blnDatabaseBespokes is true at this point, so CheckDatabases
			// alone decides whether the database is read.
			if ((this.CheckDatabases | blnHC) & blnDatabaseBespokes) {

				//Open the database connection
				try {
					this.Connect();
					con.Open();

                    string strQuote = "\"";

                    string strSQL = string.Empty;

					strSQL = @"SELECT                                 
                                uniqueID,
                                searchFor,
                                replaceWith,
                                ignoreWord,
                                styleRule_Description,
                                styleRule_PreferenceName,
                                styleRule_PreferenceID,
                                wordComment,
                                testName,
                                testNumber,
                                caseSensitive,
                                reportDescription
                            FROM " + strQuote + EscapeName(this.CurrentStyle, strQuote) + strQuote + @"              
                            WHERE  
                                testNumber = " + FunctionChooser;

					da = new SqlCeDataAdapter(strSQL, con);

					DataSet ds = new DataSet(this.CurrentStyle);
					da.Fill(ds, this.CurrentStyle);

					DataTable dt = ds.Tables[0];

					string strTestNumber = Convert.ToString(FunctionChooser);
					const string strSeparateCharacter = "¬";
					// One settings slot per returned row; rows that hold find/replace data or are
					// skipped leave their slots null.
					this.arrSettings = new string[dt.Rows.Count, 4];

					int intCount = 0;
					int CountIgnore = 0;

					// Counts exclusion rows first so arrFindReplace can be sized to the rest: 10
					// rows with 3 exclusions give 7 rows.
					foreach (DataRow dr in dt.Rows)
					{
					    if (dr["testNumber"].ToString() == strTestNumber && dr["ignoreWord"] != null &&
					        dr["ignoreWord"].ToString() == "True")
					        CountIgnore += 1;
					}

					this.arrFindReplace = new string[dt.Rows.Count - CountIgnore, 5];

					// The exclusion string starts with one separator, so every word is bounded on
					// both sides, as in "¬colour¬grey¬".
					this.strExclude = strSeparateCharacter;

					foreach (DataRow dr in dt.Rows)
                    {
                        // A database NULL is DBNull.Value, which is not null, so the check passes;
                        // a NULL ignoreWord gives "" and the row is treated as a rule, not an
                        // exclusion.
                        if (dr["testNumber"].ToString() == strTestNumber && dr["ignoreWord"] != null)
                        {
                            if (dr["ignoreWord"].ToString() == "True")
                            {
                                string strWordIgnore = dr["searchFor"].ToString();
                                strWordIgnore = strWordIgnore.Trim();
                                this.strExclude = this.strExclude + strWordIgnore + strSeparateCharacter;
                                blnBespokeExists = true;
                            }
                            else
                            {
                                // Tests that keep preference settings fill arrSettings; a row
                                // whose description equals the test name is a heading row and is
                                // skipped.
                                switch (FunctionChooser)
                                {
                                    case (int) Configuration.TestTypes.Hyphenation:
                                    case (int) Configuration.TestTypes.HyphenationVariants:
                                    case (int) Configuration.TestTypes.Capitalization:
                                    case (int) Configuration.TestTypes.Initialisms:
                                    case (int) Configuration.TestTypes.Spelling:
                                    case (int) Configuration.TestTypes.DeprecatedTerms:
                                    case (int) Configuration.TestTypes.MeasurementsAnalyzedWithWords:
                                    case (int) Configuration.TestTypes.Readability:
                                    case (int) Configuration.TestTypes.Dashes:
                                    case (int) Configuration.TestTypes.UnitsOfMeasure:
                                    case (int) Configuration.TestTypes.Authors:
                                    case (int) Configuration.TestTypes.CapitalizationOfHeadElements:
                                    case (int) Configuration.TestTypes.MeasurementsWithZeroBeforeDecimal:
                                    case (int) Configuration.TestTypes.RomanNumerals:
                                    case (int) Configuration.TestTypes.Capitalizationofspecifiedwords:
                                    case (int) Configuration.TestTypes.OrdinalSuffix:
                                    case (int) Configuration.TestTypes.ListBulletPunctuating:
                                    case (int) Configuration.TestTypes.ListBulletCapitalizing:
                                    case (int) Configuration.TestTypes.ItemNamingSchemeCompliance:
                                    case (int) Configuration.TestTypes.SentenceListBulletCases:
                                    case (int) Configuration.TestTypes.PageReferences:
                                        if (dr["styleRule_Description"] != null)
                                        {
                                            if (dr["styleRule_Description"].ToString() == dr["testName"].ToString())
                                            {
                                                // continue also skips the second switch and the
                                                // counter increment, so heading rows take no slot in
                                                // either array.
                                                continue;
                                            }
                                            this.arrSettings[intCount, 0] = dr["styleRule_Description"].ToString();
                                            this.arrSettings[intCount, 0] = this.arrSettings[intCount, 0].Trim();
                                        }

                                        if (dr["styleRule_PreferenceID"] != null)
                                        {
                                            this.arrSettings[intCount, 1] = dr["styleRule_PreferenceID"].ToString();
                                            this.arrSettings[intCount, 1] = this.arrSettings[intCount, 1].Trim();
                                            // Any non-zero preference ID counts as a user choice
                                            // and makes the method return true.
                                            if (this.arrSettings[intCount, 1] != "0")
                                                blnBespokeExists = true;
                                        }

                                        if (dr["wordComment"] != null)
                                        {
                                            this.arrSettings[intCount, 2] = dr["wordComment"].ToString();
                                            this.arrSettings[intCount, 2] = this.arrSettings[intCount, 2].Trim();
                                        }

                                        if (dr["styleRule_PreferenceName"] != null)
                                        {
                                            this.arrSettings[intCount, 3] = dr["styleRule_PreferenceName"].ToString();
                                            this.arrSettings[intCount, 3] = this.arrSettings[intCount, 3].Trim();
                                        }

                                        break;
                                }

                                // These tests hold only settings, so their rows never fill
                                // arrFindReplace; for the others a row with an empty description
                                // is a find/replace rule.
                                switch (FunctionChooser)
                                {
                                    case (int)Configuration.TestTypes.MeasurementsAnalyzedWithWords:
                                    case (int)Configuration.TestTypes.Dashes:
                                    case (int)Configuration.TestTypes.ListBulletPunctuating:
                                    case (int)Configuration.TestTypes.ListBulletCapitalizing:
                                    case (int)Configuration.TestTypes.ItemNamingSchemeCompliance:
                                    case (int)Configuration.TestTypes.SentenceListBulletCases:
                                        break;
                                    default:
                                        if (dr["styleRule_Description"] == null || string.IsNullOrEmpty(dr["styleRule_Description"].ToString()))
                                        {
                                            blnBespokeExists = true;
                                            if (dr["searchFor"] != null)
                                            {
                                                this.arrFindReplace[intCount, 0] = dr["searchFor"].ToString();
                                                // These two tests keep their search and replacement
                                                // text untrimmed, so leading or trailing spaces stay
                                                // part of the rule.
                                                switch (FunctionChooser)
                                                {
                                                    case (int)Configuration.TestTypes.ReferenceLabelAndNameStandardization:
                                                    case (int)Configuration.TestTypes.LeadingZeroesInNumbers:
                                                        break;
                                                    default:
                                                        this.arrFindReplace[intCount, 0] = this.arrFindReplace[intCount, 0].Trim();
                                                        break;
                                                }
                                            }

                                            if (dr["replaceWith"] != null)
                                            {
                                                this.arrFindReplace[intCount, 1] = dr["replaceWith"].ToString();
                                                switch (FunctionChooser)
                                                {
                                                    case (int)Configuration.TestTypes.ReferenceLabelAndNameStandardization:
                                                    case (int)Configuration.TestTypes.LeadingZeroesInNumbers:
                                                        break;
                                                    default:
                                                        this.arrFindReplace[intCount, 1] = this.arrFindReplace[intCount, 1].Trim();
                                                        break;
                                                }
                                            }

                                            if (dr["wordComment"] != null)
                                            {
                                                this.arrFindReplace[intCount, 2] = dr["wordComment"].ToString();
                                                this.arrFindReplace[intCount, 2] = this.arrFindReplace[intCount, 2].Trim();
                                            }

                                            if (dr["caseSensitive"] != null)
                                                this.arrFindReplace[intCount, 3] = dr["caseSensitive"].ToString();

                                            if (dr["reportDescription"] != null)
                                            {
                                                this.arrFindReplace[intCount, 4] = dr["reportDescription"].ToString();
                                                this.arrFindReplace[intCount, 4] = this.arrFindReplace[intCount, 4].Trim();
                                            }
                                        }

                                        break;
                                }

                                // Advances for every non-exclusion row that was not skipped, so
                                // arrSettings and arrFindReplace stay index-aligned.
                                intCount += 1;
                            }
                        }
                    }

					// For four tests, checks whether the sheet holds enough settings rows; if not,
					// blnDatabaseBespokes turns false and AddExtraRows runs after the connection
					// closes.
					if (FunctionChooser == (int) Configuration.TestTypes.Spelling) {
						blnDatabaseBespokes = false;
						for (int i = 0; i <= this.arrSettings.GetUpperBound(0); i++) {
							if (!(string.IsNullOrEmpty(this.arrSettings[i, 0]))) {
								blnDatabaseBespokes = true;
								break;
							}
						}
					} else if (FunctionChooser == (int) Configuration.TestTypes.Initialisms) {
						blnDatabaseBespokes = false;
						for (int i = 0; i <= this.arrSettings.GetUpperBound(0); i++) {
							if (!(string.IsNullOrEmpty(this.arrSettings[i, 0]))) {
								blnDatabaseBespokes = true;
								break;
							}
						}
					} else if (FunctionChooser == (int) Configuration.TestTypes.MeasurementsAnalyzedWithWords) {
						// This test needs more than three described rows: with exactly three,
						// CountDividable reaches 3, the test 3 > 3 fails, and AddExtraRows runs.
						blnDatabaseBespokes = false;
						int CountDividable = 0; 
						for (int i = 0; i <= this.arrSettings.GetUpperBound(0); i++) {
							if (!(string.IsNullOrEmpty(this.arrSettings[i, 0]))) {
								CountDividable += 1;
								if (CountDividable > 3) {
									blnDatabaseBespokes = true;
									break;
								}
							}
						}
					} else if (FunctionChooser == (int) Configuration.TestTypes.Authors) {
						blnDatabaseBespokes = false;
						for (int i = 0; i <= this.arrSettings.GetUpperBound(0); i++) {
							if (!(string.IsNullOrEmpty(this.arrSettings[i, 0]))) {
								blnDatabaseBespokes = true;
								break;
							}
						}
					}

				} catch (Exception e) {
                    logger.LogDebug(e);
                    this.HitError = true;
				} finally {
					if (con != null) {
						con.Close();
						con.Dispose();
					}
				}

				// Runs after finally has closed con, because AddExtraRows opens its own
				// connection.
				if (blnDatabaseBespokes == false) {
					this.AddExtraRows();
				}
			}
			#endregion
			
			// False when CheckDatabases is off or the query failed before any row was read.
			return blnBespokeExists;
		}
		
		/// <summary>
		/// Reads the 'textSections' rows of CurrentStyle into the quote, reference, italics,
		/// footnote and excluded-section fields, or sets defaults when the query gives no table.
		/// </summary>
		public void GetTextSections()
		{
			try {
				this.Connect();
				con.Open();

                string strQuote = "\"";

                string strSQL = string.Empty;

				strSQL = @"SELECT                                 
                            uniqueID,
                            searchFor,
                            styleRule_Description,
                            styleRule_PreferenceName,
                            styleRule_PreferenceID
                        FROM " + strQuote + EscapeName(this.CurrentStyle, strQuote) + strQuote + @"              
                        WHERE  
                            sectionToDisplay = 'textSections'";

				da = new SqlCeDataAdapter(strSQL, con);

				DataSet ds = new DataSet(this.CurrentStyle);
				da.Fill(ds, this.CurrentStyle);

				if (ds.Tables.Count > 0)
                {
                    // The description text contains the straight double-quote characters
                    // themselves, so the match needs them.
                    const string strDescriptionStraightDoubleQuotes = "\"Straight double quotes\"";
                    foreach (DataRow dr in ds.Tables[0].Rows)
				    {
				        if (dr["styleRule_Description"] != null)
				        {
				            // Per-row catch: a NULL or non-numeric preference ID makes
				            // Convert.ToInt32 throw, that row is skipped, and its field keeps its
				            // earlier value.
				            try
				            {
				                string strPreferenceName = dr["styleRule_Description"].ToString();
				                int lngStylePrefID = Convert.ToInt32(dr["styleRule_PreferenceID"].ToString());
				                if (strPreferenceName == strDescriptionStraightDoubleQuotes)
				                {
				                    if (lngStylePrefID == 0)
				                        ignoreStraightDouble = false;
				                    else ignoreStraightDouble = true;
				                }
				                else
				                {
				                    switch (strPreferenceName)
				                    {
				                        case "Ignore references":
				                            if (lngStylePrefID == 0)
				                                blnIgnoreReferences = false;
				                            else blnIgnoreReferences = true;
				                            break;
				                        case "Ignore italics":
				                            if (lngStylePrefID == 0)
				                                ignoreItalics = false;
				                            else ignoreItalics = true;
				                            break;
				                        case "Check footnotes":
				                            if (lngStylePrefID == 0)
				                                checkFootnotes = false;
				                            else checkFootnotes = true;
				                            break;
                                        case "Check sections with no proofing":
				                            if (lngStylePrefID == 0)
				                                blnCheckSectionsWithDoNotCheckSpelling = false;
				                            else blnCheckSectionsWithDoNotCheckSpelling = true;
				                            break;
				                        case "'Straight single quotes'":
				                            if (lngStylePrefID == 0)
				                                ignoreStraightSingle = false;
				                            else ignoreStraightSingle = true;
				                            break;
				                        case "« Guillemet »":
				                            if (lngStylePrefID == 0)
				                                ignoreGuillemet = false;
				                            else ignoreGuillemet = true;
				                            break;
				                        case "“Smart double quotes”":
				                            if (lngStylePrefID == 0)
				                                ignoreSmartDouble = false;
				                            else ignoreSmartDouble = true;
				                            break;
				                        case "‘Smart single quotes’":
				                            if (lngStylePrefID == 0)
				                                ignoreSmartSingle = false;
				                            else ignoreSmartSingle = true;
				                            break;
				                        // This row stores the style to skip in its preference
				                        // name; "None" or empty means no style is skipped.
				                        case "Section to exclude":
				                            strPreferenceName = dr["styleRule_PreferenceName"].ToString();
				                            if (!string.IsNullOrEmpty(strPreferenceName) && strPreferenceName != "None")
				                                styleToIgnore = strPreferenceName;
				                            else
				                                styleToIgnore = "";
				                            break;
				                    }
				                }
				            }
				            catch (Exception ex)
				            {
				            }
				        }
				    }
                }
				else {
					// Defaults: references ignored, footnotes not checked, sections without
					// proofing checked, no quote style ignored, and ignoreQuotesOff on.
					this.blnIgnoreReferences = true;
					this.checkFootnotes = false;
					this.blnCheckSectionsWithDoNotCheckSpelling = true;
					this.ignoreStraightDouble = false;
					this.ignoreStraightSingle = false;
					this.ignoreGuillemet = false;
					this.ignoreSmartDouble = false;
					this.ignoreSmartSingle = false;
					this.ignoreQuotesOff = true;
					this.styleToIgnore = "";
				}

			} catch (Exception e) {
                logger.LogDebug(e);
                this.HitError = true;
			} finally {
				if (con != null) {
					con.Close();
					con.Dispose();
				}
			}
		}
		
		/// <summary>
		/// Writes the current flag fields back into the 'textSections' rows of CurrentStyle as
		/// preference ID "1" with name "On", or "0" with "Off", then saves the changed rows through
		/// the adapter.
		/// </summary>
		public void WriteTextSections()
		{
			try {
                this.Connect();
				con.Open();

                string strQuote = "\"";

                string strSQL = string.Empty;

				strSQL = @"SELECT                                 
                            uniqueID,
                            styleRule_Description,
                            styleRule_PreferenceName,
                            styleRule_PreferenceID
                        FROM " + strQuote + EscapeName(this.CurrentStyle, strQuote) + strQuote + @"              
                        WHERE  
                            sectionToDisplay = 'textSections'";

				SqlCeCommand cmd = new SqlCeCommand(strSQL, con);

				da = new SqlCeDataAdapter(strSQL, con);

				DataSet ds = new DataSet(this.CurrentStyle);
				da.Fill(ds, this.CurrentStyle);

                if (ds.Tables.Count > 0)
                {
                    const string strDescriptionStraightDoubleQuotes = "\"Straight double quotes\"";

                    DataTable dt = ds.Tables[0];

                    foreach (DataRow dr in dt.Rows)
				    {
				        if (dr["styleRule_Description"] != null)
				        {
				            // Per-row catch, so one row that cannot take its new values does not
				            // stop the rest.
				            try
				            {
				                string strPreferenceName = dr["styleRule_Description"].ToString();
				                string strPreferenceID = string.Empty;
				                string strStylePrefName = string.Empty;
				                if (strPreferenceName == strDescriptionStraightDoubleQuotes)
				                {
				                    if (ignoreStraightDouble)
				                    {
				                        strPreferenceID = "1";
				                        strStylePrefName = "On";
				                    }
				                    else
				                    {
				                        strPreferenceID = "0";
				                        strStylePrefName = "Off";
				                    }
				                }
				                else
				                {
				                    switch (strPreferenceName)
				                    {
				                        case "Ignore references":
				                            if (blnIgnoreReferences)
				                            {
				                                strPreferenceID = "1";
				                                strStylePrefName = "On";
				                            }
				                            else
				                            {
				                                strPreferenceID = "0";
				                                strStylePrefName = "Off";
				                            }
				                            break;
				                        case "Ignore italics":
				                            if (ignoreItalics)
				                            {
				                                strPreferenceID = "1";
				                                strStylePrefName = "On";
				                            }
				                            else
				                            {
				                                strPreferenceID = "0";
				                                strStylePrefName = "Off";
				                            }
				                            break;
				                        case "Check footnotes":
				                            if (checkFootnotes)
				                            {
				                                strPreferenceID = "1";
				                                strStylePrefName = "On";
				                            }
				                            else
				                            {
				                                strPreferenceID = "0";
				                                strStylePrefName = "Off";
				                            }
				                            break;
                                        case "Check sections with no proofing":
				                            if (blnCheckSectionsWithDoNotCheckSpelling)
				                            {
				                                strPreferenceID = "1";
				                                strStylePrefName = "On";
				                            }
				                            else
				                            {
				                                strPreferenceID = "0";
				                                strStylePrefName = "Off";
				                            }
				                            break;
				                        case "'Straight single quotes'":
				                            if (this.ignoreStraightSingle)
				                            {
				                                strPreferenceID = "1";
				                                strStylePrefName = "On";
				                            }
				                            else
				                            {
				                                strPreferenceID = "0";
				                                strStylePrefName = "Off";
				                            }
				                            break;
				                        case "« Guillemet »":
				                            if (ignoreGuillemet)
				                            {
				                                strPreferenceID = "1";
				                                strStylePrefName = "On";
				                            }
				                            else
				                            {
				                                strPreferenceID = "0";
				                                strStylePrefName = "Off";
				                            }
				                            break;
				                        case "“Smart double quotes”":
				                            if (ignoreSmartDouble)
				                            {
				                                strPreferenceID = "1";
				                                strStylePrefName = "On";
				                            }
				                            else
				                            {
				                                strPreferenceID = "0";
				                                strStylePrefName = "Off";
				                            }
				                            break;
				                        case "‘Smart single quotes’":
				                            if (ignoreSmartSingle)
				                            {
				                                strPreferenceID = "1";
				                                strStylePrefName = "On";
				                            }
				                            else
				                            {
				                                strPreferenceID = "0";
				                                strStylePrefName = "Off";
				                            }
				                            break;
				                        // Writes "None" with ID 0 when no style is skipped,
				                        // otherwise the style name with ID 1, the reverse of
				                        // GetTextSections.
				                        case "Section to exclude":
				                            if (string.IsNullOrEmpty(styleToIgnore) || styleToIgnore == "None")
				                            {
				                                strPreferenceID = "0";
				                                strStylePrefName = "None";
				                            }
				                            else
				                            {
				                                strPreferenceID = "1";
				                                strStylePrefName = string.Copy(styleToIgnore);
				                            }
				                            break;
				                    }
				                }
				                dr["styleRule_PreferenceID"] = strPreferenceID;
				                dr["styleRule_PreferenceName"] = strStylePrefName;
				            }
				            catch (Exception ex)
				            {
				            }
				        }
				    }

				    // Sets only the three preference columns, keyed by uniqueID, so the other
				    // columns of these rows stay as stored.
				    string strUpdate = @"
                        update " + strQuote + EscapeName(this.CurrentStyle, strQuote) + strQuote + @"
                        set
                            styleRule_Description = @styleRule_Description,
                            styleRule_PreferenceName = @styleRule_PreferenceName,
                            styleRule_PreferenceID = @styleRule_PreferenceID
                        where
                            uniqueID = @uniqueID
                        ";

				    string strInsert = @"
                        insert into " + strQuote + EscapeName(this.CurrentStyle, strQuote) + strQuote + @"
                        (
                            uniqueID,
                            styleRule_Description,
                            styleRule_PreferenceName,
                            styleRule_PreferenceID
                        )
                        values
                        (
                            @uniqueID,
                            @styleRule_Description,
                            @styleRule_PreferenceName,
                            @styleRule_PreferenceID
                        )";

				    // Builds the update command on the first pass and the insert command on the
				    // second, each bound to the same four columns.
				    for (int i = 0; i < 2; i++)
				    {
				        if (i == 0)
				        {
				            cmd = new SqlCeCommand(strUpdate, con);
				        }
				        else
				        {
				            cmd = new SqlCeCommand(strInsert, con);
				        }

				        if (dt.Columns.Contains("uniqueID"))
				        {
				            cmd.Parameters.Add("@uniqueID", SqlDbType.Int, 4, "uniqueID");
				        }
				        else
				        {
				            cmd.Parameters.AddWithValue("@uniqueID", DBNull.Value);
				        }

				        if (dt.Columns.Contains("styleRule_Description"))
				        {
				            cmd.Parameters.Add("@styleRule_Description", SqlDbType.NVarChar, 250, "styleRule_Description");
				        }
				        else
				        {
				            cmd.Parameters.AddWithValue("@styleRule_Description", DBNull.Value);
				        }

				        if (dt.Columns.Contains("styleRule_PreferenceName"))
				        {
				            cmd.Parameters.Add("@styleRule_PreferenceName", SqlDbType.NVarChar, 1500,
				                "styleRule_PreferenceName");
				        }
				        else
				        {
				            cmd.Parameters.AddWithValue("@styleRule_PreferenceName", DBNull.Value);
				        }

				        if (dt.Columns.Contains("styleRule_PreferenceID"))
				        {
				            cmd.Parameters.Add("@styleRule_PreferenceID", SqlDbType.Int, 4, "styleRule_PreferenceID");
				        }
				        else
				        {
				            cmd.Parameters.AddWithValue("@styleRule_PreferenceID", DBNull.Value);
				        }

				        if (i == 0)
				        {
				            da.UpdateCommand = cmd;
				        }
				        else
				        {
				            da.InsertCommand = cmd;
				        }
				    }

				    da.Update(dt);

                }
                else
				{
					// Same defaults as GetTextSections; they change only the fields, and nothing
					// is written.
					this.blnIgnoreReferences = true;
					this.checkFootnotes = false;
					this.blnCheckSectionsWithDoNotCheckSpelling = true;
					this.ignoreStraightDouble = false;
					this.ignoreStraightSingle = false;
					this.ignoreGuillemet = false;
					this.ignoreSmartDouble = false;
					this.ignoreSmartSingle = false;
					this.ignoreQuotesOff = true;
					this.styleToIgnore = "";
				}

			} catch (Exception e) {
                logger.LogDebug(e);
                this.HitError = true;
			} finally {
				if (con != null) {
					con.Close();
					con.Dispose();
				}
			}
		}

		/// <summary>
		/// Returns one more than the highest numeric uniqueID in CurrentStyle, never less than 32:
		/// IDs 5 and 40 give 41, an empty table gives 32, and a failed query also gives 32 with
		/// HitError set.
		/// </summary>
		public int GetUID()
		{
			int lngUID = 31;

			try {

				this.Connect();
				con.Open();

				string strQuote = "\"";

				string strSQL = string.Empty;

				strSQL = @"SELECT                                 
                            uniqueID,
                            searchFor,
                            replaceWith,
                            ignoreWord,
                            styleRule_Description,
                            styleRule_PreferenceName,
                            styleRule_PreferenceID,
                            wordComment,
                            testName,
                            testNumber
                        FROM " + strQuote + EscapeName(this.CurrentStyle, strQuote) + strQuote;

				da = new SqlCeDataAdapter(strSQL, con);

				DataSet ds = new DataSet(this.CurrentStyle);
				da.Fill(ds, this.CurrentStyle);

				DataTable dt = ds.Tables[0];

				foreach (DataRow dr in dt.Rows) {
					// DBNull is not null, so NULL IDs reach Convert, which throws on "", and the
					// catch skips them along with any non-numeric ID.
					if (dr["uniqueID"] != null) {
						try {
							int intUID = Convert.ToInt32(dr["uniqueID"].ToString());
							if (intUID > lngUID)
								lngUID = intUID;
						} catch (Exception ex) {
						}
					}
				}


			} catch (Exception e) {
                logger.LogDebug(e);
                this.HitError = true;
			} finally {
				if (con != null) {
					con.Close();
					con.Dispose();
				}
			}

			return lngUID + 1;
		}
		
		/// <summary>
		/// Loads every row of CurrentStyle, builds an insert command and calls Update; unlike
		/// GetUID it starts from 0 when finding the highest uniqueID.
		/// </summary>
		public void AddExtraRows()
		{
			try {
				this.Connect();
				con.Open();

				string strQuote = "\"";

				//Query the database 
				string strSQL = string.Empty;

				strSQL = @"SELECT                                 
                            uniqueID,
                            searchFor,
                            replaceWith,
                            ignoreWord,
                            styleRule_Description,
                            styleRule_PreferenceName,
                            styleRule_PreferenceID,
                            wordComment,
                            testName,
                            testNumber
                        FROM " + strQuote + EscapeName(this.CurrentStyle, strQuote) + strQuote;

				SqlCeCommand cmd = new SqlCeCommand(strSQL, con);
				da = new SqlCeDataAdapter(strSQL, con);
				DataSet ds = new DataSet(this.CurrentStyle);
				da.Fill(ds, this.CurrentStyle);

				DataTable dt = ds.Tables[0];
				int intUID = 0;
				foreach (DataRow dr in dt.Rows) {
					if (dr["uniqueID"] != null) {
						try {
							int lngNextID = Convert.ToInt32(dr["uniqueID"]);
							if (lngNextID > intUID) {
								intUID = lngNextID;
							}
						} catch (Exception ex) {
						}
					}
				}

				cmd = new SqlCeCommand(@"
                    insert into " + strQuote + EscapeName(this.CurrentStyle, strQuote) + strQuote + @"
                    (
                        uniqueID,
                        searchFor,
                        replaceWith,
                        ignoreWord,
                        styleRule_Description,
                        styleRule_PreferenceName,
                        styleRule_PreferenceID,
                        wordComment,
                        testName,
                        testNumber
                    )
                    values
                    (
                        @uniqueID,
                        @searchFor,
                        @replaceWith,
                        @ignoreWord,
                        @styleRule_Description,
                        @styleRule_PreferenceName,
                        @styleRule_PreferenceID,
                        @wordComment,
                        @testName,
                        @testNumber
                    )", con);

				if (dt.Columns.Contains("uniqueID")) {
					cmd.Parameters.Add("@uniqueID", SqlDbType.Int, 4, "uniqueID");
				} else {
					cmd.Parameters.AddWithValue("@uniqueID", DBNull.Value);
				}

				if (dt.Columns.Contains("searchFor")) {
					cmd.Parameters.Add("@searchFor", SqlDbType.NVarChar, 250, "searchFor");
				} else {
					cmd.Parameters.AddWithValue("@searchFor", DBNull.Value);
				}
				if (dt.Columns.Contains("replaceWith")) {
					cmd.Parameters.Add("@replaceWith", SqlDbType.NVarChar, 250, "replaceWith");
				} else {
					cmd.Parameters.AddWithValue("@replaceWith", DBNull.Value);
				}
				if (dt.Columns.Contains("ignoreWord")) {
					cmd.Parameters.Add("@ignoreWord", SqlDbType.Bit, 1, "ignoreWord");
				} else {
					cmd.Parameters.AddWithValue("@ignoreWord", DBNull.Value);
				}
				if (dt.Columns.Contains("wordCategory")) {
					cmd.Parameters.Add("@wordCategory", SqlDbType.Int, 4, "wordCategory");
				} else {
					cmd.Parameters.AddWithValue("@wordCategory", DBNull.Value);
				}
				if (dt.Columns.Contains("styleRule_Description")) {
					cmd.Parameters.Add("@styleRule_Description", SqlDbType.NVarChar, 250,
						"styleRule_Description");
				} else {
					cmd.Parameters.AddWithValue("@styleRule_Description", DBNull.Value);
				}
				if (dt.Columns.Contains("styleRule_PreferenceName")) {
					cmd.Parameters.Add("@styleRule_PreferenceName", SqlDbType.NVarChar, 1500,
						"styleRule_PreferenceName");
				} else {
					cmd.Parameters.AddWithValue("@styleRule_PreferenceName", DBNull.Value);
				}
				if (dt.Columns.Contains("styleRule_PreferenceID")) {
					cmd.Parameters.Add("@styleRule_PreferenceID", SqlDbType.Int, 4, "styleRule_PreferenceID");
				} else {
					cmd.Parameters.AddWithValue("@styleRule_PreferenceID", DBNull.Value);
				}
				if (dt.Columns.Contains("wordComment")) {
					cmd.Parameters.Add("@wordComment", SqlDbType.NVarChar, 1500, "wordComment");
				} else {
					cmd.Parameters.AddWithValue("@wordComment", DBNull.Value);
				}
				if (dt.Columns.Contains("testName")) {
					cmd.Parameters.Add("@testName", SqlDbType.NVarChar, 250, "testName");
				} else {
					cmd.Parameters.AddWithValue("@testName", DBNull.Value);
				}
				if (dt.Columns.Contains("testNumber")) {
					cmd.Parameters.Add("@testNumber", SqlDbType.Int, 4, "testNumber");
				} else {
					cmd.Parameters.AddWithValue("@testNumber", DBNull.Value);
				}

				if (dt.Columns.Contains("allowWildCards")) {
					cmd.Parameters.Add("@allowWildCards", SqlDbType.Bit, 1, "allowWildCards");
				} else {
					cmd.Parameters.AddWithValue("@allowWildCards", DBNull.Value);
				}
				if (dt.Columns.Contains("caseSensitive")) {
					cmd.Parameters.Add("@caseSensitive", SqlDbType.Bit, 1, "caseSensitive");
				} else {
					cmd.Parameters.AddWithValue("@caseSensitive", DBNull.Value);
				}
			    
				// Only an insert command is attached, so Update writes rows in the Added state; a
				// Modified row would make it throw for want of an update command.
				da.InsertCommand = cmd;
				da.Update(dt);
			} catch (Exception e) {
                logger.LogDebug(e);
                this.HitError = true;
			} finally {
				if (con != null) {
					con.Close();
					con.Dispose();
				}
			}
		}
		
		/// <summary>
		/// Creates a style table by copying the structure and rows of the blank template, or drops
		/// a table; other actions open and close the connection without running SQL.
		/// </summary>
		public void DatabaseDo(DataBaseAction dbAction, string strTableName = "", string strFileName = "")
		{
			try {
				this.Connect();
				con.Open();

				string strQuote = "\"";

				string strSQL = string.Empty;

                if (dbAction == DataBaseAction.AddNewStyleSheet)
				{
					//First we query the blank table to get the structure for the new table
					strSQL = "SELECT * FROM " + strQuote + "BlankStyleSheet" + strQuote;
					da = new SqlCeDataAdapter(strSQL, con);
					DataSet ds = new DataSet(strTableName);
					da.Fill(ds, strTableName);

					// Builds a CREATE TABLE statement from the template's columns; the adapter
					// filled the template under strTableName, so that is the name in the
					// statement, and the replace doubles any ']' in it.
					strSQL = GetCreateTableStatement(ds.Tables[0]);
					strSQL = strSQL.Replace("CREATE TABLE [" + strTableName + "]", "CREATE TABLE [" + EscapeName(strTableName, "]") + "]");
					// Fill leaves MaxLength at -1, so text columns come out as bare "NVarChar";
					// every one becomes "NVarChar (250)", then wordComment and
					// styleRule_PreferenceName are widened to 1500. The widening must come second
					// because it matches the "(250)" text.
					strSQL = strSQL.Replace("NVarChar", "NVarChar (250)");
					strSQL = strSQL.Replace("[wordComment] NVarChar (250)", "[wordComment] NVarChar (1500)");
					strSQL = strSQL.Replace("[styleRule_PreferenceName] NVarChar (250)",
						"[styleRule_PreferenceName] NVarChar (1500)");
					
					SqlCeCommand cmd = new SqlCeCommand(strSQL, con);
					cmd.ExecuteNonQuery();

					// Copies the template's default rows into the new table; SELECT * lines up
					// because the new table was created with the template's column order.
					strSQL = "INSERT INTO " + strQuote + EscapeName(strTableName, strQuote) + strQuote + " SELECT * FROM BlankStyleSheet";
					cmd = new SqlCeCommand(strSQL, con);
					cmd.ExecuteNonQuery();
				} else if (dbAction == DataBaseAction.DeleteStyleSheet) {
					// Dropping the table removes the sheet and all its rules in one statement.
					strSQL = "DROP TABLE " + strQuote + EscapeName(strTableName, strQuote) + strQuote;
					SqlCeCommand cmd = new SqlCeCommand(strSQL, con);
					cmd.ExecuteNonQuery();
				}
			} catch (Exception e) {
                logger.LogCritical(e);
                this.HitError = true;
			} finally {
				if (con != null) {
					con.Close();
					con.Dispose();
				}
			}
		}
		
		/// <summary>
		/// Maps a CLR type to SqlDbType through the DbType enum's converter and an SqlCeParameter:
		/// String gives NVarChar, Int32 gives Int, and Boolean gives Bit. A type name with no
		/// DbType member, such as Byte[], makes ConvertFrom throw.
		/// </summary>
		public static SqlDbType GetSqlDBTypeFromType(Type type)
		{
			TypeConverter typeConvert = TypeDescriptor.GetConverter(typeof(DbType));
			DbType dbtype = (DbType) typeConvert.ConvertFrom(type.Name);
			SqlCeParameter p = new SqlCeParameter();
			p.DbType = dbtype;
			return p.SqlDbType;
		}
		
		/// <summary>
		/// A size above zero is appended in brackets: NVarChar with 250 gives "NVarChar (250)", and
		/// -1 gives "NVarChar".
		/// </summary>
		public static string GetSqlServerCETypeName(SqlDbType dbType, int size)
		{
			if (size > 0) {
				return string.Format(Enum.GetName(typeof(SqlDbType), dbType) + " ({0})", size);
			} else {
				return Enum.GetName(typeof(SqlDbType), dbType);
			}
		}
		
		/// <summary>
		/// Produces "CREATE TABLE [name] ([a] NVarChar, [b] Int)": each column adds "[name] type, "
		/// and the final ", " is cut by shortening the builder by two. A table with no columns
		/// gives "CREATE TABLE [name] ()".
		/// </summary>
		public static string GetCreateTableStatement(DataTable table)
		{
			StringBuilder strText = new StringBuilder();
			strText.Append(string.Format("CREATE TABLE [{0}] (", table.TableName));
			foreach (DataColumn column in table.Columns) {
				SqlDbType type = Definitions.GetSqlDBTypeFromType(column.DataType);
				strText.Append("[");
				strText.Append(column.ColumnName);
				strText.Append("]");
				strText.Append(" ");
				strText.Append(Definitions.GetSqlServerCETypeName(type, column.MaxLength));
				strText.Append(", ");
			}
			if (table.Columns.Count > 0) {
				strText.Length = strText.Length - 2;
			}
			strText.Append(")");
			return strText.ToString();
		}
		
		/// <summary>
		/// Saves one table as an XML file that Combine can read back; the folder argument chooses
		/// which database file is read, and blnReadOnly adds a marker row to the exported copy
		/// only, not to the database.
		/// </summary>
		public void Export(string strTableName = "", string strFileName = "", bool blnReadOnly = false, string strOldVersionFolder = "")
		{
			try {
				this.Connect(strOldVersionFolder);
				con.Open();

				string strQuote = "\"";

				string strSQL = string.Empty;

				strSQL = "SELECT * FROM " + strQuote + EscapeName(strTableName, strQuote) + strQuote;
				DataTable dt = new DataTable();

				da = new SqlCeDataAdapter(strSQL, con);
				da.Fill(dt);

				// The marker row gets an ID one above the highest existing one, test number 0 and
				// the name "Read only", which is what Combine and CheckIfReadOnly look for.
				if (blnReadOnly) {
					//Create read only setting lines.
					int intUID = 0;
					foreach (DataRow dr in dt.Rows) {
						if (dr["uniqueID"] != null) {
							try {
								int intLastUID = Convert.ToInt32(dr["uniqueID"]);
								if (intLastUID > intUID) {
									intUID = intLastUID;
								}
							} catch (Exception ex) {
							}
						}
					}
					intUID += 1;

					DataRow newDr = dt.NewRow();
					newDr["uniqueID"] = Convert.ToString(intUID);
					intUID += 1;
					newDr["testName"] = "All tests";
					newDr["testNumber"] = "0";
					newDr["styleRule_PreferenceName"] = "Read only";
					newDr["styleRule_PreferenceID"] = "1";
					newDr["styleRule_Description"] = "Allow style editing";
                    dt.Rows.Add(newDr);
				}

				// DataTable.WriteXml refuses a table without a name, and the name becomes the XML
				// element name for each row.
				dt.TableName = strTableName;
				dt.WriteXml(strFileName);
				
			} catch (Exception e) {
                logger.LogCritical(e);
                this.HitError = true;
			} finally {
				if (con != null) {
					con.Close();
					con.Dispose();
				}
			}
		}

		/// <summary>
		/// Merges an exported XML file into strTableName, first creating the table from the
		/// template when importing. Returns false, saving nothing, when the target sheet or a
		/// merged file holds the "Read only" marker; otherwise it returns true.
		/// </summary>
		public bool Combine(bool blnImport, string strTableName = "", string strFileName = "")
		{
			bool blnReadOnly = true;

			try {

				if (blnImport) {
					this.DatabaseDo(DataBaseAction.AddNewStyleSheet, strTableName);
				}

				// IDs for the added rows continue from GetUID, which reads CurrentStyle.
				int lngUID = this.GetUID();

				this.Connect();
				con.Open();

				string strQuote = "\"";

                string strSQL = string.Empty;

				strSQL = "SELECT * FROM " + strQuote + EscapeName(strTableName, strQuote) + strQuote;

				SqlCeCommand cmd = new SqlCeCommand(strSQL, con);

				da = new SqlCeDataAdapter(strSQL, con);

				DataSet ds = new DataSet(strTableName);
				da.Fill(ds, strTableName);

				DataSet dsT = new DataSet(strTableName);
				// InferSchema makes every column text and creates only the columns present in the
				// file, hence the later checks of strColumns before reading optional columns.
				dsT.ReadXml(strFileName, XmlReadMode.InferSchema);

				DataTable dt = ds.Tables[0];
				DataTable dtT = dsT.Tables[0];

				// Rebuilds each imported row's testNumber from its testName, so a file written
				// under different test numbering lines up with this database.
				this.UpdateTestNumbers(ref dtT);

				// arrRowsToAdd marks imported rows that found no match and must be added;
				// arrTestNumbers caches each target row's test number by row index.
				bool[] arrRowsToAdd = new bool[dtT.Rows.Count];
				int[] arrTestNumbers = new int[dt.Rows.Count];

				int intArrayCount = 0;

				foreach (DataRow dr in dt.Rows)
				{
					int lngTestNumber = 0;
					if (dr["testNumber"] != null)
					{
						arrTestNumbers[intArrayCount] = Convert.ToInt32(dr["testNumber"].ToString());
						lngTestNumber = Convert.ToInt32(dr["testNumber"].ToString());

						// A test-0 row named "Read only" in the target sheet blocks saving.
						if (lngTestNumber == 0)
						{
							if (dr["styleRule_PreferenceName"] != null)
							{
								if (dr["styleRule_PreferenceName"].ToString() == "Read only")
								{
									blnReadOnly = false;
								}
							}
						}
					}
					intArrayCount++;
				}

				intArrayCount = 0;

				string strColumns = string.Empty;

				// Each name is wrapped in semicolons, so columns uniqueID and searchFor give
				// ";uniqueID;;searchFor;" and a search for ";ignoreWord;" matches whole names
				// only.
				foreach (DataColumn dc in dtT.Columns)
				{
					strColumns = strColumns + ";" + dc.ColumnName + ";";
				}

				foreach (DataRow drT in dtT.Rows)
				{
					int lngTestNumber = 0;
					bool blnDescription = false;
					bool blnFindReplace = false;
					bool blnDoNotImport = false;
					if (drT["testNumber"] != null)
					{
						// A test number that does not parse leaves 0, except on text-section rows,
						// which take the Measurements number so they are matched as settings.
						try {
							lngTestNumber = Convert.ToInt32(drT["testNumber"].ToString());
						}
						catch
						{
							if (drT["sectionToDisplay"].ToString() == "textSections")
							{
								lngTestNumber = (int)Configuration.TestTypes.Measurements;
							}
						}

						// Settings rows set blnDescription and are matched by description; on a
						// merge, test-0 rows only check for the read-only marker.
						switch (lngTestNumber) {
							case 0:
								if (blnImport)	{
									blnDescription = true;
								} else {
									if (drT["styleRule_PreferenceName"] != null) {
										if (drT["styleRule_PreferenceName"].ToString() == "Read only") {
											blnReadOnly = false;
										}
									}
								}
								break;
							case (int) Configuration.TestTypes.MeasurementsAnalyzedWithWords:
							case (int) Configuration.TestTypes.Readability:
								blnDescription = true;
								break;
							case (int) Configuration.TestTypes.Dashes:
							case (int) Configuration.TestTypes.UnitsOfMeasure:
							case (int)Configuration.TestTypes.CapitalizationOfHeadElements:
							case (int)Configuration.TestTypes.MeasurementsWithZeroBeforeDecimal:
							case (int)Configuration.TestTypes.RomanNumerals:
							case (int)Configuration.TestTypes.Capitalizationofspecifiedwords:
							case (int)Configuration.TestTypes.OrdinalSuffix:
							case (int)Configuration.TestTypes.PageReferences:
								blnDescription = true;
								break;
							case (int) Configuration.TestTypes.Measurements:
								blnDescription = true;
								break;
							case (int) Configuration.TestTypes.ListBulletPunctuating:
							case (int) Configuration.TestTypes.ListBulletCapitalizing:
							case (int) Configuration.TestTypes.ItemNamingSchemeCompliance:
							case (int) Configuration.TestTypes.SentenceListBulletCases: {
								blnDescription = true;
								break;
							}
							default:
                                if (dtT.Columns.Contains("styleRule_Description") && drT["styleRule_Description"] != null && !string.IsNullOrEmpty(drT["styleRule_Description"].ToString()))
								{
									blnDescription = true;
								}
								break;
						}

						// A non-empty ignoreWord marks an exclusion row, matched by its searchFor
						// text alone.
						if (strColumns.IndexOf(";ignoreWord;") > -1 && drT["ignoreWord"] != null && !string.IsNullOrEmpty(drT["ignoreWord"].ToString())) {
							blnFindReplace = true;
						}

						// A row that is neither settings nor exclusion is a find/replace rule,
						// matched by its search text or, for two tests, by its replacement text.
						if (blnFindReplace == false && blnDescription == false) {
							blnDoNotImport = true;
						}
					}
							
					// On a merge, test-0 rows and rows whose test number stayed 0 are never
					// matched or added; on import every row is considered.
					if (lngTestNumber > 0 | blnImport) {
						bool blnFound = false;
                        for (int intRow = 0; intRow < dt.Rows.Count; intRow++)
						{
						    DataRow dr = dt.Rows[intRow];
						    // Matching stays within one test number, so equal text under different
						    // tests does not count as a duplicate.
						    if (lngTestNumber == arrTestNumbers[intRow])
						    {
						        if (blnDescription)
						        {
						            if (dr["styleRule_Description"].ToString() == drT["styleRule_Description"].ToString())
						            {
						                blnFound = true;

						                // A settings row that already exists takes the imported
						                // preference name, ID and, when the file has the column,
						                // comment, but only when the names differ.
						                if (dr["styleRule_PreferenceName"].ToString() !=
						                    drT["styleRule_PreferenceName"].ToString())
						                {
						                    dr["styleRule_PreferenceName"] = drT["styleRule_PreferenceName"];
						                    dr["styleRule_PreferenceID"] = drT["styleRule_PreferenceID"];
						                    if (strColumns.IndexOf(";wordComment;") > -1)
						                    {
						                        dr["wordComment"] = drT["wordComment"];
						                    }
						                }
						                break;
						            }
						            continue;
						        }

						        if (blnFindReplace)
						        {
						            if (dr["searchFor"].ToString() == drT["searchFor"].ToString())
						            {
						                blnFound = true;
						                break;
						            }
						            continue;
						        }

						        if (blnDoNotImport)
						        {
						            // For most tests the search text identifies the rule: with
						            // target "colour"→"colur" and import "colour"→"color", the
						            // target's replacement becomes "color".
						            if (lngTestNumber != (int) Configuration.TestTypes.CapitalizationInAnElement && lngTestNumber != (int)Configuration.TestTypes.Capitalization)
						            {
						                if (dr["searchFor"].ToString() == drT["searchFor"].ToString())
						                {
						                    blnFound = true;
						                    // Both sides start as "", so a NULL and an empty
						                    // string compare equal and do not count as a change.
						                    string strImported = string.Empty;
						                    string strExisting = string.Empty;
						                    if (!string.IsNullOrEmpty(drT["replaceWith"].ToString()))
						                    {
						                        strImported = drT["replaceWith"].ToString();
						                    }
						                    if (!string.IsNullOrEmpty(dr["replaceWith"].ToString()))
						                    {
						                        strExisting = dr["replaceWith"].ToString();
						                    }

						                    if (strExisting != strImported)
						                    {
						                        dr["replaceWith"] = drT["replaceWith"];
						                    }

						                    if (strColumns.IndexOf(";wordComment;") > -1)
						                    {
						                        if (!string.IsNullOrEmpty(drT["wordComment"].ToString()))
						                        {
						                            strImported = drT["wordComment"].ToString();
						                        }

						                        if (!string.IsNullOrEmpty(dr["wordComment"].ToString()))
						                        {
						                            strExisting = dr["wordComment"].ToString();
						                        }

						                        if (strExisting != strImported)
						                        {
						                            dr["wordComment"] = drT["wordComment"];
						                        }
						                    }
						                    break;
						                }
						                continue;
						            }

						            // For the two capitalization tests the replacement text
						            // identifies the rule and the search text is what gets copied.
						            if (dr["replaceWith"].ToString() == drT["replaceWith"].ToString())
						            {
						                blnFound = true;
						                string strImported = string.Empty;
						                string strExisting = string.Empty;
						                if (!string.IsNullOrEmpty(drT["searchFor"].ToString()))
						                {
						                    strImported = drT["searchFor"].ToString();
						                }

						                if (!string.IsNullOrEmpty(dr["searchFor"].ToString()))
						                {
						                    strExisting = dr["searchFor"].ToString();
						                }

						                if (strExisting != strImported)
						                {
						                    dr["searchFor"] = drT["searchFor"];
						                }

						                if (strColumns.IndexOf(";wordComment;") > -1)
						                {
						                    if (!string.IsNullOrEmpty(drT["wordComment"].ToString()))
						                    {
						                        strImported = drT["wordComment"].ToString();
						                    }

						                    if (!string.IsNullOrEmpty(dr["wordComment"].ToString()))
						                    {
						                        strExisting = dr["wordComment"].ToString();
						                    }

						                    if (strExisting != strImported)
						                    {
						                        dr["wordComment"] = drT["wordComment"];
						                    }
						                }
						                break;
						            }
						        }
						    }
						}
						
						// No target row matched, so this imported row is marked to be added.
						if (blnFound == false) {
							arrRowsToAdd[intArrayCount] = true;
						}

					}
					intArrayCount++;
				}

				intArrayCount = 0;
				foreach (DataRow drT in dtT.Rows)
				{
				    if (arrRowsToAdd[intArrayCount])
				    {
				        // Added rows take IDs counting up from GetUID's result, so each gets a
				        // distinct key for the insert command.
				        drT["uniqueID"] = lngUID;
				        lngUID++;
                        dt.ImportRow(drT);
                    }

				    intArrayCount++;
				}

				// Saved only while no read-only marker was found; the commands here also carry
				// sectionToDisplay, so text-section rows keep that column.
				if (blnReadOnly) {
					//Now we want to do the bit that saves (excluding the read only line).
					string strUpdate = @"
                        update " + strQuote + EscapeName(strTableName, strQuote) + strQuote + @"
                        set
                            searchFor = @searchFor,
                            replaceWith = @replaceWith,
                            ignoreWord = @ignoreWord,
                            wordComment = @wordComment,
                            wordCategory = @wordCategory,
                            styleRule_Description = @styleRule_Description,
                            styleRule_PreferenceName = @styleRule_PreferenceName,
                            styleRule_PreferenceID = @styleRule_PreferenceID,
                            testName = @testName,
                            testNumber = @testNumber,
                            allowWildCards = @allowWildCards,
                            caseSensitive = @caseSensitive,
                            sectionToDisplay = @sectionToDisplay,
                            reportDescription = @reportDescription
                            
                        where
                            uniqueID = @uniqueID
                        ";

					string strInsert = @"
                        insert into " + strQuote + EscapeName(strTableName, strQuote) + strQuote + @"
                        (
                            uniqueID,
                            searchFor,
                            replaceWith,
                            ignoreWord,
                            wordComment,
                            wordCategory,
                            styleRule_Description,
                            styleRule_PreferenceName,
                            styleRule_PreferenceID,
                            testName,
                            testNumber,
                            allowWildCards,
                            caseSensitive,
                            sectionToDisplay,
                            reportDescription
                        )
                        values
                        (
                            @uniqueID,
                            @searchFor,
                            @replaceWith,
                            @ignoreWord,
                            @wordComment,
                            @wordCategory,
                            @styleRule_Description,
                            @styleRule_PreferenceName,
                            @styleRule_PreferenceID,
                            @testName,
                            @testNumber,
                            @allowWildCards,
                            @caseSensitive,
                            @sectionToDisplay,
                            @reportDescription                    
                        )";

					for (int i = 0; i < 2; i++) {
						if (i == 0) {
							cmd = new SqlCeCommand(strUpdate, con);
						} else {
							cmd = new SqlCeCommand(strInsert, con);
						}

						if (dt.Columns.Contains("uniqueID")) {
							cmd.Parameters.Add("@uniqueID", SqlDbType.Int, 4, "uniqueID");
						} else {
							cmd.Parameters.AddWithValue("@uniqueID", DBNull.Value);
						}

						if (dt.Columns.Contains("searchFor")) {
							cmd.Parameters.Add("@searchFor", SqlDbType.NVarChar, 250, "searchFor");
						} else {
							cmd.Parameters.AddWithValue("@searchFor", DBNull.Value);
						}
						if (dt.Columns.Contains("replaceWith")) {
							cmd.Parameters.Add("@replaceWith", SqlDbType.NVarChar, 250, "replaceWith");
						} else {
							cmd.Parameters.AddWithValue("@replaceWith", DBNull.Value);
						}
						if (dt.Columns.Contains("ignoreWord")) {
							cmd.Parameters.Add("@ignoreWord", SqlDbType.Bit, 1, "ignoreWord");
						} else {
							cmd.Parameters.AddWithValue("@ignoreWord", DBNull.Value);
						}
						if (dt.Columns.Contains("wordComment")) {
							cmd.Parameters.Add("@wordComment", SqlDbType.NVarChar, 1500, "wordComment");
						} else {
							cmd.Parameters.AddWithValue("@wordComment", DBNull.Value);
						}
						if (dt.Columns.Contains("wordCategory")) {
							cmd.Parameters.Add("@wordCategory", SqlDbType.Int, 4, "wordCategory");
						} else {
							cmd.Parameters.AddWithValue("@wordCategory", DBNull.Value);
						}
						if (dt.Columns.Contains("styleRule_Description")) {
							cmd.Parameters.Add("@styleRule_Description", SqlDbType.NVarChar, 250,
								"styleRule_Description");
						} else {
							cmd.Parameters.AddWithValue("@styleRule_Description", DBNull.Value);
						}
						if (dt.Columns.Contains("styleRule_PreferenceName")) {
							cmd.Parameters.Add("@styleRule_PreferenceName", SqlDbType.NVarChar, 1500,
								"styleRule_PreferenceName");
						} else {
							cmd.Parameters.AddWithValue("@styleRule_PreferenceName", DBNull.Value);
						}
						if (dt.Columns.Contains("styleRule_PreferenceID")) {
							cmd.Parameters.Add("@styleRule_PreferenceID", SqlDbType.Int, 4, "styleRule_PreferenceID");
						} else {
							cmd.Parameters.AddWithValue("@styleRule_PreferenceID", DBNull.Value);
						}
						if (dt.Columns.Contains("testName")) {
							cmd.Parameters.Add("@testName", SqlDbType.NVarChar, 250, "testName");
						} else {
							cmd.Parameters.AddWithValue("@testName", DBNull.Value);
						}
						if (dt.Columns.Contains("testNumber")) {
							cmd.Parameters.Add("@testNumber", SqlDbType.Int, 4, "testNumber");
						} else {
							cmd.Parameters.AddWithValue("@testNumber", DBNull.Value);
						}

						if (dt.Columns.Contains("allowWildCards")) {
							cmd.Parameters.Add("@allowWildCards", SqlDbType.Bit, 1, "allowWildCards");
						} else {
							cmd.Parameters.AddWithValue("@allowWildCards", DBNull.Value);
						}
						if (dt.Columns.Contains("caseSensitive")) {
							cmd.Parameters.Add("@caseSensitive", SqlDbType.Bit, 1, "caseSensitive");
						} else {
							cmd.Parameters.AddWithValue("@caseSensitive", DBNull.Value);
						}
						if (dt.Columns.Contains("sectionToDisplay")) {
							cmd.Parameters.Add("@sectionToDisplay", SqlDbType.NVarChar, 250, "sectionToDisplay");
						} else {
							cmd.Parameters.AddWithValue("@sectionToDisplay", DBNull.Value);
						}
						if (dt.Columns.Contains("reportDescription")) {
							cmd.Parameters.Add("@reportDescription", SqlDbType.NVarChar, 250, "reportDescription");
						} else {
							cmd.Parameters.AddWithValue("@reportDescription", DBNull.Value);
						}
						if (i == 0) {
							da.UpdateCommand = cmd;
						} else {
							da.InsertCommand = cmd;
						}
					}
					
					da.Update(dt);
				}

			} catch (Exception e) {
                logger.LogCritical(e);
                this.HitError = true;
			} finally {
				if (con != null) {
					con.Close();
					con.Dispose();
				}
			}

			return blnReadOnly;
		}
		
		/// <summary>
		/// Rewrites each row's testNumber from its testName, compared without case against the
		/// display names of tests 1 to 60; a row whose name matches the display name of test 7 gets
		/// testNumber 7, and unmatched rows keep their number.
		/// </summary>
		public void UpdateTestNumbers(ref DataTable dt)
		{
			// 61 slots so the index equals the test number; slot 0 stays empty and is never
			// compared.
			string[] arrTests = new string[61];
			string strDashes = Convert.ToString((int) Configuration.TestTypes.Dashes);
			string[] prefs = new PunctuationSigns().BespokeOptions((int) Configuration.TestTypes.Dashes);
			for (int i = 1; i <= arrTests.GetUpperBound(0); i++) {
				Test oTest = new Test(logger, (Configuration.TestTypes) i, Configuration.TestRunTypes.Normal, "");
				arrTests[i] = oTest.TestType.DisplayName;
                if (!string.IsNullOrEmpty(arrTests[i])) {
					arrTests[i] = arrTests[i].ToLower();
				}
			}
			foreach (DataRow dr in dt.Rows)
			{
			    if (dr["testNumber"] != null)
			    {
			        string strTestName = dr["testName"].ToString();
			        strTestName = strTestName.ToLower();
			        for (int i = 1; i <= arrTests.GetUpperBound(0); i++)
			        {
			            if (strTestName == arrTests[i])
			            {
			                dr["testNumber"] = i;
			                break;
			            }
			        }
			    }

			    if (dr["testNumber"].ToString() == strDashes)
			    {
			        if (dr["styleRule_PreferenceName"].ToString() == "No hyphen")
			        {
			            dr["styleRule_PreferenceName"] = string.Copy(prefs[2]);
			        }
			        else if (dr["styleRule_PreferenceName"].ToString() == "Do not test")
			        {
			            dr["styleRule_PreferenceName"] = string.Copy(prefs[4]);
			            dr["styleRule_PreferenceID"] = "4";
			        }
			    }
			}

		}
		
		/// <summary>
		/// Sets readOnly when CurrentStyle has a test-0 row named "Read only", the marker Export
		/// writes.
		/// </summary>
		public void CheckIfReadOnly()
		{
			try {
				this.Connect();
				con.Open();

				string strQuote = "\"";

				string strSQL = string.Empty;
				// Cleared before the query so a sheet without the marker, or a failed query,
				// leaves readOnly false.
				this.readOnly = false;

                // Checking a table in the database using select option for the read only field
				strSQL = @"SELECT                                 
                            uniqueID,
                            styleRule_Description,
                            styleRule_PreferenceName,
                            styleRule_PreferenceID,
                            testName,
                            testNumber
                        FROM " + strQuote + EscapeName(this.CurrentStyle, strQuote) + strQuote + @"              
                        WHERE  
                            testNumber = 0";

				da = new SqlCeDataAdapter(strSQL, con);

				DataSet ds = new DataSet(this.CurrentStyle);
				da.Fill(ds, this.CurrentStyle);

				if (!(ds.Tables == null) && ds.Tables.Count > 0)
				{
					//Read the names in
					foreach (DataRow dr in ds.Tables[0].Rows) {
						if (dr["styleRule_PreferenceName"].ToString() == "Read only") {
							this.readOnly = true;
							break;
						}
					}
				}
			} catch (Exception e) {
                logger.LogCritical(e);
                this.HitError = true;
			} finally {
				if (con != null) {
					con.Close();
					con.Dispose();
				}
			}
		}
		
		/// <summary>
		/// Creates "My Style" if GetTables does not list it; unlike GetStyleNames it returns
		/// nothing.
		/// </summary>
		public void MakeSureMyStyleExists()
		{
			string[] strTables = this.GetTables();

			bool blnMyStyleExists = false;

			for (int i = 0; i <= strTables.GetUpperBound(0); i++) {
				if (strTables[i] == "My Style") {
					blnMyStyleExists = true;
				    break;
				}
			}

			if (blnMyStyleExists == false) {
				this.DatabaseDo(DataBaseAction.AddNewStyleSheet, "My Style");
			}
		}
		
		/// <summary>
		/// Builds a new style table from the legacy exclusion and find text already held in
		/// strOldExcludeFile and strOldFindFile, turning each list into rows or settings and saving
		/// them in one adapter update. With oldStyle false the table is just a template copy.
		/// </summary>
		public void UpgradeVersionOneStyle(string strTableName, bool oldStyle = true, string sourceDBFilePath = "")
		{
			bool[,] Change_CheckList = new bool[12, 4];
			string[,] strStringLearn = new string[3000, 12];

			int[] lngHeaderArray = new int[3];
			string[,] strFindReplaceArrayIgnoreCase = new string[1, 1];
			string[] arrFindTemp = new string[2];
			string[] arrExcludeTemp = new string[3];

			try {
				// Sets CurrentStyle only when it is empty, so GetUID reads this table only in that
				// case.
				if (string.IsNullOrEmpty(this.CurrentStyle)) {
					this.CurrentStyle = string.Copy(strTableName);
				}
				// Creates the table from the template first; the settings passes below change
				// those template rows rather than add new ones.
				this.DatabaseDo(DataBaseAction.AddNewStyleSheet, strTableName);
				int lngUID = this.GetUID();

				//Move relevant settings into the new table that has just been created

				#region "This first bit deals with the initial database"

                this.Connect();
				con.Open();

				string strQuote = "\"";

                string strSQL = string.Empty;

				//Now open that table, and add a lot of rows to it.
				strSQL = "SELECT * FROM " + strQuote + EscapeName(strTableName, strQuote) + strQuote;

				SqlCeCommand cmd = new SqlCeCommand(strSQL, con);

				da = new SqlCeDataAdapter(strSQL, con);

				DataSet ds = new DataSet(strTableName);

				da.Fill(ds, strTableName);

				int iTableIndex = 0;

				DataTable dt = ds.Tables[iTableIndex];

				#endregion
				
				// Pass 1 reads find lists, pass 2 reads exclusion lists and pass 3 reads settings;
				// within a pass x chooses which list.
				if (oldStyle) {
					//Check a whole lot of settings, and save them in the database
					for (int i = 1; i <= 3; i++) {
						for (int x = 1; x <= 11; x++) {
							int intArrayCount = 0;
							string strToAdd = string.Empty;
							bool blnReturnValue = false;
							string strReplacement = string.Empty;
							int lngTestNumber = 0;
							if (i == 1) {
								switch (x) {
									case 3:
										blnReturnValue = fnBespokeCommentCheck(ref strToAdd);
										Change_CheckList[x, i] = true;
										break;
									case 1:
										blnReturnValue = fnBespokeHyphenation(ref strFindReplaceArrayIgnoreCase);
										Change_CheckList[x, i] = true;
										break;
									case 4:
										blnReturnValue = fnIndustryBespokeList(ref strToAdd);
										Change_CheckList[x, i] = true;
										break;
									case 6:
										blnReturnValue = fnBespokeCapitalPhrases(ref strFindReplaceArrayIgnoreCase);
										Change_CheckList[x, i] = true;
										break;
									case 7:
										blnReturnValue = fnBespokeSpelling(ref strToAdd, ref strReplacement);
										Change_CheckList[x, i] = true;
										break;
									case 9:
										blnReturnValue = fnTestPreferredSpelling(ref strToAdd);
										Change_CheckList[x, i] = true;
										break;
									case 2:
										blnReturnValue =
											fnBespokeAbbrevTwoForms(ref strFindReplaceArrayIgnoreCase);
										Change_CheckList[x, i] = true;
										break;
								}

								switch (x) {
									case 1:
										if (blnReturnValue) {
											// Each hyphenation row has the word in column 1 and up
											// to two variants in columns 2 and 3; every non-empty
											// variant becomes a row that searches for the word and
											// replaces with the variant.
											for (int z = 0; z <= strFindReplaceArrayIgnoreCase.GetUpperBound(0); z++) {
												for (int y = 2; y <= 3; y++) {
													if (!string.IsNullOrEmpty(strFindReplaceArrayIgnoreCase[z, y])) {
														IncreaseArrayCount(ref intArrayCount, ref strStringLearn);

														string strComments = string.Empty;
														// Text after '¬' is the comment: "e mail¬note"
														// stores replacement "e mail" and comment "note".
														int intNotPlace = strFindReplaceArrayIgnoreCase[z, y].IndexOf("¬");
														if (intNotPlace > -1) {
															strComments = strFindReplaceArrayIgnoreCase[z, y].Substring(intNotPlace + 1,
																strFindReplaceArrayIgnoreCase[z, y].Length - (intNotPlace + 1));
															strFindReplaceArrayIgnoreCase[z, y] =
																strFindReplaceArrayIgnoreCase[z, y].Substring(0, intNotPlace);
														}

														DataRow dr = ds.Tables[iTableIndex].NewRow();
														dr["searchFor"] = strFindReplaceArrayIgnoreCase[z, 1];
														dr["replaceWith"] = strFindReplaceArrayIgnoreCase[z, y];
														dr["wordComment"] = strComments;
														dr["uniqueID"] = Convert.ToString(lngUID);
														lngUID += 1;
														// A space after the first character of the joined
														// text selects Hyphenation: "e-mail" with "e mail"
														// joins to "e-maile mail", which has a space, while
														// "e-mail" with "email" has none and selects
														// HyphenationVariants.
														if ((strFindReplaceArrayIgnoreCase[z, 1].Trim() +
														     strFindReplaceArrayIgnoreCase[z, y].Trim()).IndexOf(" ") > 0)
														{
															lngTestNumber = (int) Configuration.TestTypes.Hyphenation;
														}
														else {
															lngTestNumber = (int) Configuration.TestTypes.HyphenationVariants;
														}
														Test oTest = new Test(logger, (Configuration.TestTypes) lngTestNumber, Configuration.TestRunTypes.Normal, "");
														dr["testName"] = oTest.TestType.DisplayName;
														dr["testNumber"] = Convert.ToString(lngTestNumber);
														ds.Tables[iTableIndex].Rows.Add(dr);
													}
												}
											}
										}

										break;
									case 7: {
										if (blnReturnValue) {
											// fnBespokeSpelling returns both lists led by ';', so
											// index 0 is empty and skipped; ";colour;grey" with
											// ";color;gray" gives the rows colour→color and
											// grey→gray.
											arrFindTemp = strToAdd.Split(';');
											string[] arrComment = strReplacement.Split(';');
											for (int z = 0; z <= arrFindTemp.GetUpperBound(0); z++) {
												if (!string.IsNullOrEmpty(arrFindTemp[z])) {
													IncreaseArrayCount(ref intArrayCount, ref strStringLearn);
													string strComments = string.Empty;
													int intNotPlace = arrComment[z].IndexOf("¬");
													if (intNotPlace > -1) {
														strComments = arrComment[z].Substring(intNotPlace + 1,
															arrComment[z].Length - (intNotPlace + 1));
														arrComment[z] = arrComment[z].Substring(0, intNotPlace);
													}

													DataRow dr = ds.Tables[0].NewRow();
													dr["searchFor"] = arrFindTemp[z];
													dr["replaceWith"] = arrComment[z];
													dr["wordComment"] = strComments;
													lngTestNumber = (int) Configuration.TestTypes.Spelling;
													Test oTest = new Test(logger, (Configuration.TestTypes) lngTestNumber, Configuration.TestRunTypes.Normal, "");
													dr["testName"] = oTest.TestType.DisplayName;
													dr["testNumber"] = Convert.ToString(lngTestNumber);
													dr["uniqueID"] = Convert.ToString(lngUID);
													lngUID += 1;
													ds.Tables[iTableIndex].Rows.Add(dr);
												}
											}
										}

										break;
									}
									case 4:
									case 9:
										if (blnReturnValue) {
											// blnReturnValue is true only for non-empty text, so
											// Length - 1 is a valid index.
											if (strToAdd.Substring(strToAdd.Length - 1, 1) == "/") {
												strToAdd = strToAdd.Substring(0, strToAdd.Length - 1);
											}

											arrFindTemp = strToAdd.Split('/');
											for (int z = 0; z <= arrFindTemp.GetUpperBound(0); z++) {
												// The list is '/'-separated triples; every third
												// item starts a record, the next item holds the
												// replacement and any '¬' comment, and the third
												// item is not stored.
												if (z % 3 == 0 && !string.IsNullOrEmpty(arrFindTemp[z])) {
													IncreaseArrayCount(ref intArrayCount, ref strStringLearn);
													string strComments = string.Empty;
													int intNotPlace = arrFindTemp[z + 1].IndexOf("¬");
													if (intNotPlace > -1) {
														strComments = arrFindTemp[z + 1].Substring(intNotPlace + 1,
															arrFindTemp[z + 1].Length - (intNotPlace + 1));
														arrFindTemp[z + 1] = arrFindTemp[z + 1].Substring(0, intNotPlace);
													}

													DataRow dr = ds.Tables[0].NewRow();
													dr["searchFor"] = arrFindTemp[z];
													dr["replaceWith"] = arrFindTemp[z + 1];
													dr["wordComment"] = strComments;
													lngTestNumber = (int) Configuration.TestTypes.Initialisms;
													Test oTest = new Test(logger, (Configuration.TestTypes) lngTestNumber, Configuration.TestRunTypes.Normal, "");
													dr["testName"] = oTest.TestType.DisplayName;
													dr["testNumber"] = Convert.ToString(lngTestNumber);
													dr["uniqueID"] = Convert.ToString(lngUID);
													lngUID += 1;
													ds.Tables[iTableIndex].Rows.Add(dr);
												}
											}
										}

										break;
									case 3:
										if (blnReturnValue) {
											// This list is '|'-separated; each item becomes a
											// search-only row with its '¬' comment split off.
											if (strToAdd.Substring(strToAdd.Length - 1, 1) == "|") {
												strToAdd = strToAdd.Substring(0, strToAdd.Length - 1);
											}
											arrFindTemp = strToAdd.Split('|');
											for (int z = 0; z <= arrFindTemp.GetUpperBound(0); z++) {
												if (!string.IsNullOrEmpty(arrFindTemp[z])) {
													IncreaseArrayCount(ref intArrayCount, ref strStringLearn);
													string strComments = string.Empty;
													int intNotPlace = arrFindTemp[z].IndexOf("¬");
													if (intNotPlace > -1) {
														strComments = arrFindTemp[z].Substring(intNotPlace + 1,
															arrFindTemp[z].Length - (intNotPlace + 1));
														arrFindTemp[z] = arrFindTemp[z].Substring(0, intNotPlace);
													}
													DataRow dr = ds.Tables[0].NewRow();
													dr["searchFor"] = arrFindTemp[z];
													dr["wordComment"] = strComments;
													lngTestNumber = (int) Configuration.TestTypes.CommentsLeftBehind;
													Test oTest = new Test(logger, (Configuration.TestTypes) lngTestNumber, Configuration.TestRunTypes.Normal, "");
													dr["testName"] = oTest.TestType.DisplayName;
													dr["testNumber"] = Convert.ToString(lngTestNumber);
													dr["uniqueID"] = Convert.ToString(lngUID);
													lngUID += 1;
													ds.Tables[iTableIndex].Rows.Add(dr);
												}
											}
										}

										break;
									case 2:
									case 6:

										if (blnReturnValue) {
											for (int z = 0; z <= strFindReplaceArrayIgnoreCase.GetUpperBound(0); z++) {
												if (!string.IsNullOrEmpty(strFindReplaceArrayIgnoreCase[z, 1])) {
													IncreaseArrayCount(ref intArrayCount, ref strStringLearn);
													// For x 6 each phrase is stored as replacement text
													// only; for x 2 the abbreviation pair fills search
													// and replacement.
													if (x == 6)
													{
														string strComments = string.Empty;
														int intNotPlace = strFindReplaceArrayIgnoreCase[z, 1].IndexOf("¬");
														if (intNotPlace > -1) {
															strComments = strFindReplaceArrayIgnoreCase[z, 1].Substring(intNotPlace + 1,
																strFindReplaceArrayIgnoreCase[z, 1].Length - (intNotPlace + 1));
															strFindReplaceArrayIgnoreCase[z, 1] =
																strFindReplaceArrayIgnoreCase[z, 1].Substring(0, intNotPlace);
														}

														DataRow dr = ds.Tables[0].NewRow();
														dr["replaceWith"] = strFindReplaceArrayIgnoreCase[z, 1];
														dr["wordComment"] = strComments;
														lngTestNumber = (int) Configuration.TestTypes.CapitalizationInAnElement;
														Test oTest = new Test(logger, (Configuration.TestTypes) lngTestNumber, Configuration.TestRunTypes.Normal, "");
														dr["testName"] = oTest.TestType.DisplayName;
														dr["testNumber"] = Convert.ToString(lngTestNumber);
														dr["uniqueID"] = Convert.ToString(lngUID);
														lngUID += 1;
														ds.Tables[iTableIndex].Rows.Add(dr);
													} else {
														string strComments = string.Empty;
														int intNotPlace = strFindReplaceArrayIgnoreCase[z, 2].IndexOf("¬");
														if (intNotPlace > -1) {
															strComments = strFindReplaceArrayIgnoreCase[z, 2].Substring(intNotPlace + 1,
																strFindReplaceArrayIgnoreCase[z, 2].Length - (intNotPlace + 1));
															strFindReplaceArrayIgnoreCase[z, 2] =
																strFindReplaceArrayIgnoreCase[z, 2].Substring(0, intNotPlace);
														}

														DataRow dr = ds.Tables[0].NewRow();
														dr["searchFor"] = strFindReplaceArrayIgnoreCase[z, 1];
														dr["replaceWith"] = strFindReplaceArrayIgnoreCase[z, 2];
														dr["wordComment"] = strComments;
														lngTestNumber = (int) Configuration.TestTypes.MissingSpaceAfterPunctuation;
														Test oTest = new Test(logger, (Configuration.TestTypes) lngTestNumber, Configuration.TestRunTypes.Normal, "");
														dr["testName"] = oTest.TestType.DisplayName;
														dr["testNumber"] = Convert.ToString(lngTestNumber);
														dr["uniqueID"] = Convert.ToString(lngUID);
														lngUID += 1;
														ds.Tables[iTableIndex].Rows.Add(dr);
													}
												}
											}
										}

										break;
								}
							} else if (i == 2) {
								// Pass 2 reads the exclusion file through
								// LearnOrReturnAString(true, ...) and stores each entry as an
								// exclusion row.
								blnReturnValue = true;
								switch (x) {
									case 1:
										lngTestNumber = (int) Configuration.TestTypes.Hyphenation;
										LearnOrReturnAString(true, lngTestNumber, ref strToAdd);
										blnReturnValue = true;
										Change_CheckList[x, i] = true;
										break;
									case 11:
										lngTestNumber = (int) Configuration.TestTypes.Contractions;
										LearnOrReturnAString(true, lngTestNumber, ref strToAdd);
										Change_CheckList[x, i] = true;
										break;
									case 4:
										lngTestNumber = (int) Configuration.TestTypes.CommonTypos;
										LearnOrReturnAString(true, lngTestNumber, ref strToAdd);
										Change_CheckList[x, i] = true;
										break;
									case 6:
										lngTestNumber = (int) Configuration.TestTypes.CapitalizationInAnElement;
										LearnOrReturnAString(true, lngTestNumber, ref strToAdd);
										Change_CheckList[x, i] = true;
										break;
									case 7:
										lngTestNumber = (int) Configuration.TestTypes.Spelling;
										LearnOrReturnAString(true, lngTestNumber, ref strToAdd);
										Change_CheckList[x, i] = true;
										break;
									case 2:
										lngTestNumber = (int) Configuration.TestTypes.MissingSpaceAfterPunctuation;
										LearnOrReturnAString(true, lngTestNumber, ref strToAdd);
										Change_CheckList[x, i] = true;
										break;
									default:
										blnReturnValue = false;
										break;
								}

								if (blnReturnValue & !string.IsNullOrEmpty(strToAdd)) {
									arrExcludeTemp = strToAdd.Split(';');
									// The loop stops before the last piece, which after a trailing
									// ';' is empty: "foo;bar;" splits into three pieces and uses
									// the first two.
									for (int z = 0; z < arrExcludeTemp.GetUpperBound(0); z++) {
										if (!string.IsNullOrEmpty(arrExcludeTemp[z])) {
											string strAdd = arrExcludeTemp[z];
											// Abbreviations keep their case; capitals phrases
											// become one capital then lowercase per word, so
											// "HELLO WORLD" becomes "Hello World"; all other
											// entries are lowercased.
											if (x != 2)
											{
												if (x == 6)
												{
													string[] arrWords = strAdd.Split();
													strAdd = "";
													for (int y = 0; y <= arrWords.GetUpperBound(0); y++)
													{
														if (arrWords[y].Length == 1)
														{
															strAdd = strAdd + arrWords[y] + " ";
														}
														else if (arrWords[y].Length > 1)
														{
															strAdd = strAdd + arrWords[y].Substring(0, 1) + arrWords[y].Substring(1, arrWords[y].Length - 1).ToLower() + " ";
														}
													}
													strAdd = strAdd.Trim();

												} else {
													strAdd = strAdd.ToLower();
												}
											}

											IncreaseArrayCount(ref intArrayCount, ref strStringLearn);
											bool blnBothTests = false;
											// A space selects Hyphenation, no hyphen selects
											// HyphenationVariants, and a hyphen without a space
											// stores the word under both tests.
											if (x == 1) {
												if (!string.IsNullOrEmpty(arrExcludeTemp[z])) {
													if (arrExcludeTemp[z].IndexOf(" ") > -1) {
														lngTestNumber = (int) Configuration.TestTypes.Hyphenation;
													} else if (arrExcludeTemp[z].IndexOf("-") == -1) {
														lngTestNumber = (int) Configuration.TestTypes.HyphenationVariants;
													} else {
														lngTestNumber = (int) Configuration.TestTypes.Hyphenation;
														blnBothTests = true;
													}
												}
											}
											DataRow dr = ds.Tables[0].NewRow();
											dr["searchFor"] = strAdd;
											// ignoreWord 1 marks the row as an exclusion, which
											// BespokeExists collects into strExclude.
											dr["ignoreWord"] = 1;
											Test oTest = new Test(logger, (Configuration.TestTypes) lngTestNumber, Configuration.TestRunTypes.Normal, "");
											dr["testName"] = oTest.TestType.DisplayName;
											dr["testNumber"] = Convert.ToString(lngTestNumber);
											dr["uniqueID"] = Convert.ToString(lngUID);
											lngUID += 1;
											ds.Tables[iTableIndex].Rows.Add(dr);

											if (blnBothTests) {
												lngTestNumber = (int) Configuration.TestTypes.HyphenationVariants;
												dr = ds.Tables[0].NewRow();
												dr["searchFor"] = strAdd;
												dr["ignoreWord"] = 1;
												oTest = new Test(logger, (Configuration.TestTypes) lngTestNumber, Configuration.TestRunTypes.Normal, "");
												dr["testName"] = oTest.TestType.DisplayName;
												dr["testNumber"] = Convert.ToString(lngTestNumber);
												dr["uniqueID"] = Convert.ToString(lngUID);
												lngUID += 1;
												ds.Tables[iTableIndex].Rows.Add(dr);
											}
										}
									}
								}
							} else if (i == 3) {
								// Pass 3 maps saved preferences onto the template's settings rows
								// through ReplaceDataRow, which leaves a row alone when the ID is
								// 0.
								if (x == 8) {
									blnReturnValue = fnBespokeNumbers(ref lngHeaderArray, ref strToAdd);
									Change_CheckList[x, i] = true;
								} else if (x == 5) {
									Change_CheckList[x, i] = true;
								} else if (x == 10) {
									Change_CheckList[x, i] = true;
								}

								// fnBespokeNumbers fills slots 1 to 3 with IDs 0 to 2 that index
								// these names: slots [1, 2, 0] set "1 to 10" to Words, "11 to 20"
								// to Numerals and leave "21 to 100" as stored.
								if (x == 8) {
									string[] arrDescriptions = new string[4];
									arrDescriptions[1] = "1 to 10";
									arrDescriptions[2] = "11 to 20";
									arrDescriptions[3] = "21 to 100";
									string[] arrPrefNames = new string[3];
									arrPrefNames[0] = "Consistency";
									arrPrefNames[1] = "Words";
									arrPrefNames[2] = "Numerals";
									for (int y = 1; y <= 3; y++) {
										IncreaseArrayCount(ref intArrayCount, ref strStringLearn);
										ReplaceDataRow(ref dt, lngHeaderArray[y], arrDescriptions[y],
											arrPrefNames[lngHeaderArray[y]], (int) Configuration.TestTypes.MeasurementsAnalyzedWithWords);
									}
								} else if (x == 10) {
									// Compound prefixes come from arrCompoundsChecked;
									// fnBespokeCompounds writes the four general preferences into
									// arrPrefNames and overwrites matching prefix entries in
									// arrFindTemp with the saved value.
									string[] arrPrefNames = new string[1];
									CompoundsArray oCompounds = new CompoundsArray();
									string[] arrCompounds = oCompounds.arrCompoundsChecked();
									arrFindTemp = new string[arrCompounds.GetUpperBound(0) + 1];
									for (int z = 0; z <= arrFindTemp.GetUpperBound(0); z++) {
										if (!string.IsNullOrEmpty(arrCompounds[z])) {
											arrFindTemp[z] = string.Copy(arrCompounds[z]);
										}
									}
									blnReturnValue = fnBespokeCompounds(ref arrPrefNames, ref arrFindTemp);
									int[] arrLngPrefIds = new int[arrPrefNames.GetUpperBound(0) + 1];
									int[] arrLngPrefIds2 = new int[arrFindTemp.GetUpperBound(0) + 1];

									string[] arrPrefTypes = new string[3];
									arrPrefTypes[0] = "Consistency";
									arrPrefTypes[1] = "With hyphen";
									arrPrefTypes[2] = "No hyphen";

									// With nothing saved, both arrays become all null, so every
									// setting below resolves to Consistency with ID 0.
									if (blnReturnValue == false) {
										arrPrefNames = new string[5];
										arrFindTemp = new string[arrCompounds.GetUpperBound(0) + 1];
									}

									// A saved space means no hyphen (ID 2), a hyphen means with
									// hyphen (ID 1), and empty means Consistency (ID 0).
									for (int y = 0; y <= arrPrefNames.GetUpperBound(0); y++) {
										if (string.IsNullOrEmpty(arrPrefNames[y])) {
											arrPrefNames[y] = arrPrefTypes[0];
											arrLngPrefIds[y] = 0;
										} else if (arrPrefNames[y] == " ") {
											arrPrefNames[y] = arrPrefTypes[2];
											arrLngPrefIds[y] = 2;
										} else if (arrPrefNames[y] == "-") {
											arrPrefNames[y] = arrPrefTypes[1];
											arrLngPrefIds[y] = 1;
										}
									}
									// A prefix entry still holding its own text was never
									// overwritten and becomes Consistency: "anti" saved as "-"
									// becomes With hyphen with ID 1, and an untouched "anti"
									// becomes Consistency with ID 0.
									for (int y = 0; y <= arrFindTemp.GetUpperBound(0); y++) {
										if (string.IsNullOrEmpty(arrFindTemp[y])) {
											arrFindTemp[y] = arrPrefTypes[0];
											arrLngPrefIds2[y] = 0;
										} else if (arrFindTemp[y] == " ") {
											arrFindTemp[y] = arrPrefTypes[2];
											arrLngPrefIds2[y] = 2;
										} else if (arrFindTemp[y] == "-") {
											arrFindTemp[y] = arrPrefTypes[1];
											arrLngPrefIds2[y] = 1;
										} else {
											arrFindTemp[y] = arrPrefTypes[0];
											arrLngPrefIds2[y] = 0;
										}
									}

									IncreaseArrayCount(ref intArrayCount, ref strStringLearn);
									// Slots 1, 3 and 4 of the general preferences map to the
									// compass, numbers and fractions rows.
									ReplaceDataRow(ref dt, arrLngPrefIds[1], "Compass directions", arrPrefNames[1],
										(int) Configuration.TestTypes.Dashes);

									IncreaseArrayCount(ref intArrayCount, ref strStringLearn);
									ReplaceDataRow(ref dt, arrLngPrefIds[3], "Numbers", arrPrefNames[3],
										(int) Configuration.TestTypes.Dashes);

									IncreaseArrayCount(ref intArrayCount, ref strStringLearn);
									ReplaceDataRow(ref dt, arrLngPrefIds[4], "Fractions", arrPrefNames[4],
										(int) Configuration.TestTypes.Dashes);

									for (int y = 1; y <= arrCompounds.GetUpperBound(0); y++) {
										if (!string.IsNullOrEmpty(arrCompounds[y])) {
											IncreaseArrayCount(ref intArrayCount, ref strStringLearn);
											// The description "The prefix 'x'" is the form
											// FillPreferences later strips back to the bare
											// prefix.
											ReplaceDataRow(ref dt, arrLngPrefIds2[y], "The prefix '" + arrCompounds[y] + "'",
												arrFindTemp[y], (int) Configuration.TestTypes.Dashes);
										}
									}
								} else if (x == 5) {
									string[] arrDescriptions = new string[5];
									arrDescriptions[1] = "Punctuate short items";
									arrDescriptions[2] = "Punctuate long items";
									arrDescriptions[3] = "Capitals for short items";
									arrDescriptions[4] = "Capitals for long items";
									// fnBespokeBulletPunc at y 1 fills the header array used for y
									// 1 and 2, and fnBespokeBulletCaps at y 3 replaces it for y 3
									// and 4, so this order must stay.
									for (int y = 1; y <= 4; y++) {
										if (y == 1) {
											blnReturnValue = fnBespokeBulletPunc(ref lngHeaderArray);
										} else if (y == 3) {
											blnReturnValue = fnBespokeBulletCaps(ref lngHeaderArray);
										}

										string[] arrPrefNames;
										// Punctuation names come from PresentPunctuationNames with
										// slot 0 renamed Consistency; capital names sit at slots 3
										// and 4, matching the IDs 3 and 4 that fnBespokeBulletCaps
										// returns.
										if (y == 1 | y == 2) {
											PunctuationSigns oPunc = new PunctuationSigns();
											arrPrefNames = oPunc.PresentPunctuationNames();
											arrPrefNames[0] = "Consistency";
										}
										else
										{
											arrPrefNames = new string[5];
											arrPrefNames[3] = "Lowercase";
											arrPrefNames[4] = "Uppercase";
										}

										int lngCount = 0;
										// Odd y reads header slot 1 for short items and even y
										// reads slot 2 for long items.
										if (y % 2 == 0) {
											lngCount = 2;
										} else {
											lngCount = y % 2;
										}
											
										IncreaseArrayCount(ref intArrayCount, ref strStringLearn);

										int lngFunction = (int) Configuration.TestTypes.ListBulletPunctuating;
										int lngFunction2 = (int) Configuration.TestTypes.ListBulletCapitalizing;

										if (y >= 3) {
											lngFunction = (int) Configuration.TestTypes.ItemNamingSchemeCompliance;
											lngFunction2 = (int) Configuration.TestTypes.SentenceListBulletCases;
										}

										// Each list setting is written to both test numbers of its
										// pair.
										ReplaceDataRow(ref dt, lngHeaderArray[lngCount],
											arrDescriptions[y], arrPrefNames[lngHeaderArray[lngCount]],
											lngFunction);

										ReplaceDataRow(ref dt, lngHeaderArray[lngCount],
											arrDescriptions[y], arrPrefNames[lngHeaderArray[lngCount]],
											lngFunction2);
									}
								}
							}
						}
					}

				}
				
				// Runs on every row, template rows included, so each testNumber matches its
				// testName before saving.
				UpdateTestNumbers(ref dt);

				//Save the array into the database
                string strUpdate = @"
                    update " + strQuote + EscapeName(strTableName, strQuote) + strQuote + @"
                    set
                        searchFor = @searchFor,
                        replaceWith = @replaceWith,
                        ignoreWord = @ignoreWord,
                        wordComment = @wordComment,
                        wordCategory = @wordCategory,
                        styleRule_Description = @styleRule_Description,
                        styleRule_PreferenceName = @styleRule_PreferenceName,
                        styleRule_PreferenceID = @styleRule_PreferenceID,
                        testName = @testName,
                        testNumber = @testNumber,
                        allowWildCards = @allowWildCards,
                        caseSensitive = @caseSensitive,
                        reportDescription = @reportDescription
                    where
                        uniqueID = @uniqueID
                    ";

				string strInsert = @"
                    insert into " + strQuote + EscapeName(strTableName, strQuote) + strQuote + @"
                    (
                        uniqueID,
                        searchFor,
                        replaceWith,
                        ignoreWord,
                        wordComment,
                        wordCategory,
                        styleRule_Description,
                        styleRule_PreferenceName,
                        styleRule_PreferenceID,
                        testName,
                        testNumber,
                        allowWildCards,
                        caseSensitive,
                        reportDescription
                    )
                    values
                    (
                        @uniqueID,
                        @searchFor,
                        @replaceWith,
                        @ignoreWord,
                        @wordComment,
                        @wordCategory,
                        @styleRule_Description,
                        @styleRule_PreferenceName,
                        @styleRule_PreferenceID,
                        @testName,
                        @testNumber,
                        @allowWildCards,
                        @caseSensitive,
                        @reportDescription                    
                    )";

				for (int i = 0; i < 2; i++) {

					if (i == 0) {
						cmd = new SqlCeCommand(strUpdate, con);
					} else {
						cmd = new SqlCeCommand(strInsert, con);
					}

					if (dt.Columns.Contains("uniqueID")) {
						cmd.Parameters.Add("@uniqueID", SqlDbType.Int, 4, "uniqueID");
					} else {
						cmd.Parameters.AddWithValue("@uniqueID", DBNull.Value);
					}

					if (dt.Columns.Contains("searchFor")) {
						cmd.Parameters.Add("@searchFor", SqlDbType.NVarChar, 250, "searchFor");
					} else {
						cmd.Parameters.AddWithValue("@searchFor", DBNull.Value);
					}
					if (dt.Columns.Contains("replaceWith")) {
						cmd.Parameters.Add("@replaceWith", SqlDbType.NVarChar, 250, "replaceWith");
					} else {
						cmd.Parameters.AddWithValue("@replaceWith", DBNull.Value);
					}
					if (dt.Columns.Contains("ignoreWord")) {
						cmd.Parameters.Add("@ignoreWord", SqlDbType.Bit, 1, "ignoreWord");
					} else {
						cmd.Parameters.AddWithValue("@ignoreWord", DBNull.Value);
					}
					if (dt.Columns.Contains("wordComment")) {
						cmd.Parameters.Add("@wordComment", SqlDbType.NVarChar, 1500, "wordComment");
					} else {
						cmd.Parameters.AddWithValue("@wordComment", DBNull.Value);
					}
					if (dt.Columns.Contains("wordCategory")) {
						cmd.Parameters.Add("@wordCategory", SqlDbType.Int, 4, "wordCategory");
					} else {
						cmd.Parameters.AddWithValue("@wordCategory", DBNull.Value);
					}
					if (dt.Columns.Contains("styleRule_Description")) {
						cmd.Parameters.Add("@styleRule_Description", SqlDbType.NVarChar, 250,
							"styleRule_Description");
					} else {
						cmd.Parameters.AddWithValue("@styleRule_Description", DBNull.Value);
					}
					if (dt.Columns.Contains("styleRule_PreferenceName")) {
						cmd.Parameters.Add("@styleRule_PreferenceName", SqlDbType.NVarChar, 1500,
							"styleRule_PreferenceName");
					} else {
						cmd.Parameters.AddWithValue("@styleRule_PreferenceName", DBNull.Value);
					}
					if (dt.Columns.Contains("styleRule_PreferenceID")) {
						cmd.Parameters.Add("@styleRule_PreferenceID", SqlDbType.Int, 4, "styleRule_PreferenceID");
					} else {
						cmd.Parameters.AddWithValue("@styleRule_PreferenceID", DBNull.Value);
					}
					if (dt.Columns.Contains("testName")) {
						cmd.Parameters.Add("@testName", SqlDbType.NVarChar, 250, "testName");
					} else {
						cmd.Parameters.AddWithValue("@testName", DBNull.Value);
					}
					if (dt.Columns.Contains("testNumber")) {
						cmd.Parameters.Add("@testNumber", SqlDbType.Int, 4, "testNumber");
					} else {
						cmd.Parameters.AddWithValue("@testNumber", DBNull.Value);
					}

					if (dt.Columns.Contains("allowWildCards")) {
						cmd.Parameters.Add("@allowWildCards", SqlDbType.Bit, 1, "allowWildCards");
					} else {
						cmd.Parameters.AddWithValue("@allowWildCards", DBNull.Value);
					}
					if (dt.Columns.Contains("caseSensitive")) {
						cmd.Parameters.Add("@caseSensitive", SqlDbType.Bit, 1, "caseSensitive");
					} else {
						cmd.Parameters.AddWithValue("@caseSensitive", DBNull.Value);
					}
					if (dt.Columns.Contains("reportDescription")) {
						cmd.Parameters.Add("@reportDescription", SqlDbType.NVarChar, 250, "reportDescription");
					} else {
						cmd.Parameters.AddWithValue("@reportDescription", DBNull.Value);
					}
					if (i == 0) {
						da.UpdateCommand = cmd;
					} else {
						da.InsertCommand = cmd;
					}
				}
				da.Update(dt);
			} catch (Exception e) {
                logger.LogCritical(e);
                this.HitError = true;
			} finally {
				if (con != null) {
					con.Close();
					con.Dispose();
				}
			}

		}
		
		/// <summary>
		/// Adds five "Heading 5" to "Heading 9" settings rows set to Consistency to every style
		/// table in the default folder's database, using one connection for all tables. No check is
		/// made for existing heading rows, so each call appends five more per table.
		/// </summary>
		public void AddRowsForSettingsToAllStyles()
		{
			try {
				string[] strTables = this.GetTables("", "PerfectIt3");
				// GetTables and GetUID each close con when they finish, so Connect and Open must
				// follow them; IDs come from the table CurrentStyle names at this moment and keep
				// counting across all tables.
				int lngUID = this.GetUID();

                this.Connect();
				con.Open();

				//Loop through each style
				for (int x = 0; x <= strTables.GetUpperBound(0); x++) {
					string strTableName = strTables[x];
					this.CurrentStyle = strTableName;

					string strQuote = "\"";

					string strSQL = string.Empty;

					//Query the database
					strSQL = "SELECT * FROM " + strQuote + EscapeName(strTableName, strQuote) + strQuote;

					SqlCeCommand cmd = new SqlCeCommand(strSQL, con);

					da = new SqlCeDataAdapter(strSQL, con);

					DataSet ds = new DataSet(strTableName);

					da.Fill(ds, strTableName);

					int iTableIndex = 0;

					DataTable dt = ds.Tables[iTableIndex];

                    Test oTest = new Test(logger, Configuration.TestTypes.CapitalizationOfHeadElements, Configuration.TestRunTypes.Normal, "");
					string strTestName = oTest.TestType.DisplayName;
					for (int i = 5; i <= 9; i++)
					{
					    DataRow dr = ds.Tables[iTableIndex].NewRow();
					    dr["styleRule_PreferenceID"] = "0";
					    dr["styleRule_PreferenceName"] = "Consistency";
					    dr["styleRule_Description"] = "Heading " + Convert.ToString(i);
					    dr["sectionToDisplay"] = "Settings";
					    dr["testName"] = strTestName;
					    dr["testNumber"] = Convert.ToString(oTest.TestNumber);
					    dr["uniqueID"] = lngUID;
					    ds.Tables[iTableIndex].Rows.Add(dr);

					    lngUID += 1;
					}

					cmd = new SqlCeCommand(@"
                        insert into " + strQuote + EscapeName(strTableName, strQuote) + strQuote + @"
                        (
                            uniqueID,                            
                            styleRule_Description,
                            styleRule_PreferenceName,
                            styleRule_PreferenceID,
                            testName,
                            testNumber,
                            sectionToDisplay
                        )
                        values
                        (
                            @uniqueID,
                            @styleRule_Description,
                            @styleRule_PreferenceName,
                            @styleRule_PreferenceID,
                            @testName,
                            @testNumber,
                            @sectionToDisplay
                        )", con);

					if (dt.Columns.Contains("uniqueID")) {
						cmd.Parameters.Add("@uniqueID", SqlDbType.Int, 4, "uniqueID");
					} else {
						cmd.Parameters.AddWithValue("@uniqueID", DBNull.Value);
					}
					if (dt.Columns.Contains("styleRule_Description")) {
						cmd.Parameters.Add("@styleRule_Description", SqlDbType.NVarChar, 250,
							"styleRule_Description");
					} else {
						cmd.Parameters.AddWithValue("@styleRule_Description", DBNull.Value);
					}
					if (dt.Columns.Contains("styleRule_PreferenceName")) {
						cmd.Parameters.Add("@styleRule_PreferenceName", SqlDbType.NVarChar, 1500,
							"styleRule_PreferenceName");
					} else {
						cmd.Parameters.AddWithValue("@styleRule_PreferenceName", DBNull.Value);
					}
					if (dt.Columns.Contains("styleRule_PreferenceID")) {
						cmd.Parameters.Add("@styleRule_PreferenceID", SqlDbType.Int, 4, "styleRule_PreferenceID");
					} else {
						cmd.Parameters.AddWithValue("@styleRule_PreferenceID", DBNull.Value);
					}
					if (dt.Columns.Contains("testName")) {
						cmd.Parameters.Add("@testName", SqlDbType.NVarChar, 250, "testName");
					} else {
						cmd.Parameters.AddWithValue("@testName", DBNull.Value);
					}
					if (dt.Columns.Contains("testNumber")) {
						cmd.Parameters.Add("@testNumber", SqlDbType.Int, 4, "testNumber");
					} else {
						cmd.Parameters.AddWithValue("@testNumber", DBNull.Value);
					}

					if (dt.Columns.Contains("sectionToDisplay")) {
						cmd.Parameters.Add("@sectionToDisplay", SqlDbType.NVarChar, 250, "sectionToDisplay");
					} else {
						cmd.Parameters.AddWithValue("@sectionToDisplay", DBNull.Value);
					}

					da.InsertCommand = cmd;
					da.Update(dt);
				}

			} catch (Exception e) {
                logger.LogCritical(e);
                this.HitError = true;
			} finally {
				if (con != null) {
					con.Close();
					con.Dispose();
				}
			}
		}
		#endregion

		#region "Bespoke Checking"
		
		/// <summary>
		/// Sets the preference on every row with this test number and description; ID 0 means keep
		/// the template's value, so nothing changes. ID 2 with "11 to 20" sets name and ID on that
		/// row.
		/// </summary>
		private void ReplaceDataRow(ref DataTable dt, int styleRule_PreferenceID, string styleRule_Description, string styleRule_PreferenceName, int FunctionChooser)
		{

			if (styleRule_PreferenceID != 0) {
				foreach (DataRow dr in dt.Rows)
				{
				    if (dr["testNumber"].ToString() == Convert.ToString(FunctionChooser))
				        if (dr["styleRule_Description"].ToString() == styleRule_Description)
				        {
				            dr["styleRule_PreferenceName"] = styleRule_PreferenceName;
				            dr["styleRule_PreferenceID"] = styleRule_PreferenceID;
				        }
				}
			}
		}
		
		/// <summary>
		/// Adds one to the counter; once it passes the array's upper bound, the array is replaced
		/// by the one GrowMultiDStringArray(1000, 12) returns. Callers restart their counter at 0
		/// for each list.
		/// </summary>
		private void IncreaseArrayCount(ref int lngToIncrease, ref string[,] arrStringsForCheck)
		{
			lngToIncrease += 1;
			if (lngToIncrease > arrStringsForCheck.GetUpperBound(0)) {
				MultiArrayAdjuster oChanges = new MultiArrayAdjuster(arrStringsForCheck);
				arrStringsForCheck = oChanges.GrowMultiDStringArray(1000, 12);
			}
		}
		
		/// <summary>
		/// Reads the hyphenation find list as ';'-separated triples: "a;b;c;d;e;f;" loses its
		/// trailing ';', splits into six items, upper bound 5, so 5 / 3 + 1 = 2 rows, [a, b, c] and
		/// [d, e, f] in columns 1 to 3.
		/// </summary>
		public bool fnBespokeHyphenation(ref string[,] arrStringsToFind)
		{
            bool blnReturnValue = false;
            
            try {
				string strReturnLine = string.Empty;

				LearnOrReturnAString(false, (int) Configuration.TestTypes.Hyphenation, ref strReturnLine);


				if (!string.IsNullOrEmpty(strReturnLine)) {
					strReturnLine = strReturnLine.Substring(0, strReturnLine.Length - 1);
					string[] arrTemporary = strReturnLine.Split(';');
					arrStringsToFind = new string[arrTemporary.GetUpperBound(0) / 3 + 1, 4];
					for (int z = 0; z <= arrStringsToFind.GetUpperBound(0); z++) {
						int y = z * 3;
						arrStringsToFind[z, 1] = arrTemporary[y];
						arrStringsToFind[z, 2] = arrTemporary[y + 1];
						arrStringsToFind[z, 3] = arrTemporary[y + 2];
					}
				}

				// if the array has nothing set, no one is using this option.
				if (string.IsNullOrEmpty(strReturnLine)) {
					blnReturnValue = false;
				} else {
					blnReturnValue = true;
				}
			} catch {
				blnReturnValue = false;
			}
            
            return blnReturnValue;
		}
		
		/// <summary>
		/// Returns the raw line under the "[Preferred spelling excluded]" header of the find text;
		/// the caller splits it on '/'.
		/// </summary>
		public bool fnTestPreferredSpelling(ref string strToAdd)
		{
			string strReturnLine = string.Empty;
			bool blnReturnValue = false;


			LearnOrReturnAString(false, (int) Configuration.TestTypes.Initialisms, ref strReturnLine);

			strToAdd = strReturnLine;
			if (string.IsNullOrEmpty(strToAdd)) {
				blnReturnValue = false;
			} else {
				blnReturnValue = true;
			}

			return blnReturnValue;
		}
		
		/// <summary>
		/// Returns the raw line under the "[Common typos excluded]" header of the find text.
		/// </summary>
		public bool fnIndustryBespokeList(ref string strToAdd)
		{
			bool blnReturnValue = false;
			string strReturnLine = string.Empty;

			LearnOrReturnAString(false, (int) Configuration.TestTypes.CommonTypos, ref strReturnLine);

			strToAdd = strReturnLine;
			if (string.IsNullOrEmpty(strToAdd)) {
				blnReturnValue = false;
			} else {
				blnReturnValue = true;
			}

			return blnReturnValue;
		}
		
		/// <summary>
		/// Reads pairs: "a;b;c;d;" gives rows [a, b] and [c, d] in columns 1 and 2; an odd count
		/// such as "a;b;c;" runs past the split array and returns false.
		/// </summary>
		public bool fnBespokeAbbrevTwoForms(ref string[,] arrStringsToFind)
		{

			bool blnReturnValue = false;
            
            try {
				string strReturnLine = string.Empty;

				LearnOrReturnAString(false, (int) Configuration.TestTypes.MissingSpaceAfterPunctuation, ref strReturnLine);

				if (!string.IsNullOrEmpty(strReturnLine)) {
					strReturnLine = strReturnLine.Substring(0, strReturnLine.Length - 1);
					string[] arrTemporary = strReturnLine.Split(';');
					arrStringsToFind = new string[arrTemporary.GetUpperBound(0) / 2 + 1, 3];
					for (int z = 0; z <= arrStringsToFind.GetUpperBound(0); z++) {
						int y = z * 2;
						arrStringsToFind[z, 1] = arrTemporary[y];
						arrStringsToFind[z, 2] = arrTemporary[y + 1];
					}
				}

				// if the array has nothing set, no one is using this option.
				if (string.IsNullOrEmpty(strReturnLine)) {
					blnReturnValue = false;
				} else {
					blnReturnValue = true;
				}
			} catch {
				blnReturnValue = false;
			}
            
            return blnReturnValue;
		}
		
		/// <summary>
		/// Same pair layout as fnBespokeAbbrevTwoForms; the caller uses only column 1.
		/// </summary>
		public bool fnBespokeCapitalPhrases(ref string[,] arrStringsToFind)
		{
			bool blnReturnValue = false;
            
            try {
				string strReturnLine = string.Empty;

				LearnOrReturnAString(false, (int) Configuration.TestTypes.CapitalizationInAnElement, ref strReturnLine);

				if (!string.IsNullOrEmpty(strReturnLine)) {
					strReturnLine = strReturnLine.Substring(0, strReturnLine.Length - 1);
					string[] arrTemporary = strReturnLine.Split(';');
					arrStringsToFind = new string[arrTemporary.GetUpperBound(0) / 2 + 1, 3];
					for (int z = 0; z <= arrStringsToFind.GetUpperBound(0); z++) {
						int y = z * 2;
						arrStringsToFind[z, 1] = arrTemporary[y];
						arrStringsToFind[z, 2] = arrTemporary[y + 1];
					}

					blnReturnValue = true;
				} else {
					blnReturnValue = false;
				}
			} catch {
				blnReturnValue = false;
			}
            
            return blnReturnValue;
		}
		
		/// <summary>
		/// Returns the raw line under the "[Comments left behind]" header; the caller splits it on
		/// '|'.
		/// </summary>
		public bool fnBespokeCommentCheck(ref string strAdding)
		{
			bool blnReturnValue = false;

			try {
				LearnOrReturnAString(false, (int) Configuration.TestTypes.CommentsLeftBehind, ref strAdding);

				if (string.IsNullOrEmpty(strAdding)) {
					blnReturnValue = false;
				} else {
					blnReturnValue = true;
				}
			} catch {
				blnReturnValue = false;
			}

			return blnReturnValue;
		}
		
		/// <summary>
		/// Reads "key;value;" pairs where key 1 is short items and key 2 long items; "uppercase" in
		/// any case gives 4, anything else 3, so "1;Uppercase;2;lowercase;" gives [0, 4, 3].
		/// Missing keys stay 0.
		/// </summary>
		public bool fnBespokeBulletCaps(ref int[] arrLongsToFind)
		{
			bool blnReturnValue = false;
			string strReturnLine = string.Empty;

			arrLongsToFind = new int[3];

			try {
				LearnOrReturnAString(false, (int) Configuration.TestTypes.ItemNamingSchemeCompliance, ref strReturnLine);

				if (!string.IsNullOrEmpty(strReturnLine)) {
					blnReturnValue = true;
					strReturnLine = strReturnLine.Substring(0, strReturnLine.Length - 1);
					string[] arrTemporary = strReturnLine.Split(';');
					for (int z = 0; z <= arrTemporary.GetUpperBound(0); z++) {
						if (z % 2 == 0) {
							switch (arrTemporary[z]) {
								case "1":
									if (arrTemporary[z + 1].ToLower() == "uppercase") {
										arrLongsToFind[1] = 4;
									} else {
										arrLongsToFind[1] = 3;
									}

									break;
								case "2":
									if (arrTemporary[z + 1].ToLower() == "uppercase") {
										arrLongsToFind[2] = 4;
									} else {
										arrLongsToFind[2] = 3;
									}

									break;
							}
						}
					}
				}
			} catch {
				blnReturnValue = false;
			}

			return blnReturnValue;
		}
		
		/// <summary>
		/// Same pair layout; values are numbers, and 0 is stored as 11, so "1;0;2;3;" gives [0, 11,
		/// 3]. A non-numeric value throws and returns false with the array partly filled.
		/// </summary>
		public bool fnBespokeBulletPunc(ref int[] arrLongsToFind)
		{
			bool blnReturnValue = false;
			string strReturnLine = string.Empty;

			arrLongsToFind = new int[3];

			try {
				LearnOrReturnAString(false, (int) Configuration.TestTypes.ListBulletPunctuating, ref strReturnLine);

				if (!string.IsNullOrEmpty(strReturnLine)) {
					blnReturnValue = true;
					strReturnLine = strReturnLine.Substring(0, strReturnLine.Length - 1);
					string[] arrTemporary = strReturnLine.Split(';');
					for (int z = 0; z <= arrTemporary.GetUpperBound(0); z++) {
						if (z % 2 == 0) {
							switch (arrTemporary[z]) {
								case "1":
									arrLongsToFind[1] = Convert.ToInt32(arrTemporary[z + 1]);
									if (arrLongsToFind[1] == 0)
									{
										arrLongsToFind[1] = 11;
									}
									break;
								case "2":
									arrLongsToFind[2] = Convert.ToInt32(arrTemporary[z + 1]);
									if (arrLongsToFind[2] == 0)
									{
										arrLongsToFind[2] = 11;
									}
									break;
							}
						}
					}
				}
			} catch {
				blnReturnValue = false;
			}

			return blnReturnValue;
		}
		
		/// <summary>
		/// Keys 1 to 3 fill the same slots; "1;1;3;2;" gives [0, 1, 0, 2]. The array is replaced
		/// first, so a failure still leaves zeros.
		/// </summary>
		public bool fnBespokeNumbers(ref int[] arrLongNumberPref, ref string strWords)
		{
			arrLongNumberPref = new int[4];

			bool blnReturnValue = false;
			string strReturnLine = string.Empty;

			try {
				LearnOrReturnAString(false, (int) Configuration.TestTypes.MeasurementsAnalyzedWithWords, ref strReturnLine);

                if (!string.IsNullOrEmpty(strReturnLine)) {
					blnReturnValue = true;
					strReturnLine = strReturnLine.Substring(0, strReturnLine.Length - 1);

					string[] arrTemporary = strReturnLine.Split(';');
					for (int z = 0; z <= arrTemporary.GetUpperBound(0); z++) {
						if (z % 2 == 0) {
							switch (arrTemporary[z]) {
								case "1":
									arrLongNumberPref[1] = Convert.ToInt32(arrTemporary[z + 1]);
									break;
								case "2":
									arrLongNumberPref[2] = Convert.ToInt32(arrTemporary[z + 1]);
									break;
								case "3":
									arrLongNumberPref[3] = Convert.ToInt32(arrTemporary[z + 1]);
									break;
							}
						}
					}
				}
			} catch {
				blnReturnValue = false;
			}

			return blnReturnValue;
		}
		
		/// <summary>
		/// Keys 1 to 4 fill the general preferences; any other key replaces every matching entry of
		/// the caller's compound list from index 1: "1;-;anti; ;" sets slot 1 to "-" and changes
		/// "anti" to " ".
		/// </summary>
		public bool fnBespokeCompounds(ref string[] arrStringsBigPreferences, ref string[] arrStringsCompoundsPreferences)
		{
			bool blnReturnValue = false;
			arrStringsBigPreferences = new string[5];
			string strReturnLine = string.Empty;
			string strReturned = string.Empty;

			try {
				LearnOrReturnAString(false, (int) Configuration.TestTypes.Dashes, ref strReturnLine);

				if (!string.IsNullOrEmpty(strReturnLine)) {
					blnReturnValue = true;
					strReturnLine = strReturnLine.Substring(0, strReturnLine.Length - 1);
					string[] arrTemporary = strReturnLine.Split(';');
					for (int z = 0; z <= arrTemporary.GetUpperBound(0); z++) {
						if (z % 2 == 0) {
							strReturned = arrTemporary[z + 1];
							string strKey = arrTemporary[z];
							switch (strKey) {
								case "1":
									arrStringsBigPreferences[1] = strReturned;
									break;
								case "2":
									arrStringsBigPreferences[2] = strReturned;
									break;
								case "3":
									arrStringsBigPreferences[3] = strReturned;
									break;
								case "4":
									arrStringsBigPreferences[4] = strReturned;
									break;
								default:
									int y = 1;
									while (y <= arrStringsCompoundsPreferences.GetUpperBound(0))
									{
									    if (arrStringsCompoundsPreferences[y] == arrTemporary[z])
									    {
									        arrStringsCompoundsPreferences[y] = strReturned;
									    }
									    y += 1;
									}
									break;
							}
						}
					}
				}
			} catch {
				blnReturnValue = false;
			}

			return blnReturnValue;
		}
		
		/// <summary>
		/// Splits alternate items onto two ';'-led strings appended to whatever the caller passed:
		/// "colour;color;grey;gray;" gives ";colour;grey" and ";color;gray".
		/// </summary>
		public bool fnBespokeSpelling(ref string strStart, ref string strReplacement)
		{
			string strReturnLine = string.Empty;
			bool blnReturnValue = false;

			try {

				LearnOrReturnAString(false, (int) Configuration.TestTypes.Spelling, ref strReturnLine);

				if (!string.IsNullOrEmpty(strReturnLine)) {
					strReturnLine = strReturnLine.Substring(0, strReturnLine.Length - 1);
					string[] arrTemporary = strReturnLine.Split(';');
					for (int z = 0; z <= arrTemporary.GetUpperBound(0); z++) {
						if (z % 2 == 0) {
							strStart = strStart + ";" + arrTemporary[z];
						} else {
							strReplacement = strReplacement + ";" + arrTemporary[z];
						}
					}
				}

				if (string.IsNullOrEmpty(strStart)) {
					blnReturnValue = false;
				} else {
					blnReturnValue = true;
				}
			} catch {
				blnReturnValue = false;
			}

			return blnReturnValue;
		}
		
		/// <summary>
		/// Finds the header line for the test in the exclusion text (blnNeverFind true) or the find
		/// text, and returns the line straight after it. Text "[Spelling variations
		/// excluded]\ncolour;color;\n" returns "colour;color;"; a missing header, or one on the
		/// last line, returns "".
		/// </summary>
		public void LearnOrReturnAString(bool blnNeverFind, int FunctionChooser, ref string strReturnLine)
		{

			try {
				string strToFind = string.Empty;
				string strFile = string.Empty;

				if (blnNeverFind) {
					strFile = this.strOldExcludeFile;
				} else {
					strFile = this.strOldFindFile;
				}

				// Only the header text is used here; the bool it returns is ignored.
				this.ReturnFunctionLearnCheck(blnNeverFind, ref strToFind, FunctionChooser);

				bool blnFound = false;
				bool blnFail = false;

				string strLine = string.Empty;
				using (StringReader tr = new StringReader(strFile))
					while ((strLine = tr.ReadLine()) != null) {
						if (blnFound) {
							strReturnLine = strLine;
							return;
						} else if (!blnFail && strLine == strToFind) {
							blnFound = true;
						}
					}
				if (!blnFail) {
					strReturnLine = "";
				}
			} catch {
			}
		}
		
		/// <summary>
		/// Maps a test number to the header that starts its list in the legacy text. The split on
		/// DOIAndDOIDeclaration relies on the enum order; tests with no case leave strToFind
		/// unchanged. The bool says whether that list applies in the requested direction.
		/// </summary>
		public bool ReturnFunctionLearnCheck(bool blnNeverFind, ref string strToFind, int lngFunction)
		{
			bool blnContinue = false;
			if (lngFunction <= (int) Configuration.TestTypes.DOIAndDOIDeclaration) {
				switch (lngFunction) {
                    case (int)Configuration.TestTypes.Hyphenation:
                    case (int)Configuration.TestTypes.HyphenationVariants:
                        blnContinue = true;
                        strToFind = "[Hyphenation excluded]";
                        break;
                    case (int)Configuration.TestTypes.Initialisms:
                        if (blnNeverFind)
                        {
                            blnContinue = false;
                        } else
                        {
                            blnContinue = false;
                        }
                        strToFind = "[Preferred spelling excluded]";
                        break;
                    case (int)Configuration.TestTypes.Contractions:
                        if (!blnNeverFind)
                        {
                            blnContinue = true;
                        } else
                        {
                            blnContinue = false;
                        }
                        strToFind = "[Contractions excluded]";
                        break;
                    case (int)Configuration.TestTypes.CommonTypos:
                        if (blnNeverFind)
                        {
                            blnContinue = true;
                        } else
                        {
                            blnContinue = false;
                        }
                        strToFind = "[Common typos excluded]";
                        break;
                    case (int)Configuration.TestTypes.Spelling:
                        blnContinue = true;
                        strToFind = "[Spelling variations excluded]";
                        break;
                    case (int)Configuration.TestTypes.MeasurementsAnalyzedWithWords:
                        if (!blnNeverFind)
                        {
                            blnContinue = true;
                            strToFind = "[Numerical characters]";
                        } else
                        {
                            blnContinue = false;
                        }
                        break;
                    case (int)Configuration.TestTypes.Ellipsis:
                        blnContinue = false;
                        break;
                    case (int)Configuration.TestTypes.Dashes:
                        if (!blnNeverFind)
                        {
                            blnContinue = true;
                            strToFind = "[Compound words]";
                        } else
                        {
                            blnContinue = false;
                        }
                        break;
                    case (int)Configuration.TestTypes.MissingSpaceAfterPunctuation:
                        blnContinue = true;
                        strToFind = "[Abbreviations excluded]";
                        break;
                    case (int)Configuration.TestTypes.ExceptionsInArticles:
                    case (int)Configuration.TestTypes.ArgotIndustrySpecificTerms:
                    case (int)Configuration.TestTypes.Thousands:
                    case (int)Configuration.TestTypes.Authors:
                    case (int)Configuration.TestTypes.DOIAndDOIDeclaration:
                        // Authors uses "[Abbreviations excluded]" in the exclusion text but
                        // "[Abbreviation definitions]" in the find text.
                        if (lngFunction == (int)Configuration.TestTypes.Authors)
                        {
                            if (blnNeverFind)
                            {
                                strToFind = "[Abbreviations excluded]";
                                blnContinue = true;
                            } else
                            {
                                strToFind = "[Abbreviation definitions]";
                                blnContinue = false;
                            }
                        } else {
                            strToFind = "[Abbreviation definitions]";
                            blnContinue = false;
                        }
                        break;
                    default:
                        blnContinue = false;
                        break;
                }
			} else {
				switch (lngFunction) {
					case (int) Configuration.TestTypes.CapitalizationInAnElement:
						blnContinue = true;
						strToFind = "[Phrases in capitals excluded]";
						break;
					case (int) Configuration.TestTypes.ListBulletPunctuating:
					case (int) Configuration.TestTypes.ListBulletCapitalizing:
						if (!blnNeverFind) {
							blnContinue = true;
							strToFind = "[Bullet/List Punctuation]";
						} else {
							blnContinue = false;
						}
						break;
					case (int) Configuration.TestTypes.ItemNamingSchemeCompliance:
					case (int) Configuration.TestTypes.SentenceListBulletCases:
						if (!blnNeverFind) {
							blnContinue = true;
							strToFind = "[Bullet/List Capitals]";
						} else {
							blnContinue = false;
						}
						break;
					case (int) Configuration.TestTypes.CommentsLeftBehind:
						switch (blnNeverFind) {
							case false:
								blnContinue = false;
								strToFind = "[Comments left behind]";
								break;
							default:
								blnContinue = false;
								break;
						}
						break;
					default:
						blnContinue = false;
						break;
				}
			}
			return blnContinue;
		}
		#endregion

		#region "Old Version PerfectIt 3"

		/// <summary>
		/// Splits one combined legacy file at a fixed separator line into exclusion and find text,
		/// stores both in the legacy fields, and returns whether the separator was found. The
		/// fields are set from the ref values even when it was not.
		/// </summary>
		public bool blnVerifyPerfectItOldFile(string strFileText, ref string strExcFile, ref string strFindFile)
		{
			bool blnHasSeparator = false;

			string strSeparator = "-------------PerfectItFile-------------";
			int intPosition = strFileText.IndexOf(strSeparator);
            if (intPosition > -1) {
				blnHasSeparator = true;

				if (intPosition > 1) {
					// Takes the text before the separator minus the one character just ahead of
					// it: a separator at index 10 keeps characters 0 to 8. A separator at index 0
					// or 1 gives "".
					strExcFile = strFileText.Substring(0, intPosition - 1);
				} else {
					strExcFile = "";
				}

				if (strFileText.Length > intPosition + strSeparator.Length) {
					// Takes the tail starting at the separator's last character; it is read line
					// by line, so that character only joins the first line.
					int intReplace = strFileText.Length - intPosition - strSeparator.Length + 1;
					strFindFile = strFileText.Substring(strFileText.Length - intReplace, intReplace);
				} else {
					strFindFile = "";
				}
			} else {
				blnHasSeparator = false;
			}
			this.strOldFindFile = strFindFile;
			this.strOldExcludeFile = strExcFile;
			return blnHasSeparator;
		}		
		#endregion

		#region "Rare Accident changes"
		/// <summary>
		/// Moves styles from older storage into the current database. If the older database file
		/// exists, every table is exported to a backup XML file and imported through Combine;
		/// otherwise legacy list files are searched for and converted by UpgradeVersionOneStyle.
		/// </summary>
		public void AutoUpgradeStyles()
		{

			string strAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			string strFolder = Path.Combine(strAppData, "PerfectIt2");
			string strOldFile = Path.Combine(strFolder, "StyleData.sdf");
			string[] arrDataOld = new string[1];

			string[] arrDataNew = new string[1];

			if (File.Exists(strOldFile)) {
				//Copy Version 1 documents into new table
				try {
					string strFilePath = strOldFile;
					SqlCeEngine oEngine = new SqlCeEngine("Data Source=" + strFilePath);
					// Runs before any query so the older file opens with the current engine.
					SqlCeUpgrade.EnsureVersion40(oEngine, strFilePath);

					arrDataOld = this.GetTables("", "PerfectIt2");
					//This gives a list of every table.

					arrDataNew = this.GetTables("", "PerfectIt3");

					for (int x = 0; x <= arrDataOld.GetUpperBound(0); x++) {
						string strTableName = arrDataOld[x];
						this.CurrentStyle = strTableName;
						for (int i = 0; i <= arrDataNew.GetUpperBound(0); i++) {
							if (this.CurrentStyle == arrDataNew[i]) {
								// A name already in the new database gets " (Old)", so "House" in
								// both becomes "House (Old)" and nothing is merged into the
								// existing sheet.
								this.CurrentStyle = this.CurrentStyle + " (Old)";
								break;
							}
						}

						if (strTableName != "BlankStyleSheet") {
							// Swaps the older folder name for the newer one in the path, so
							// backups sit under the new data folder.
							string strFilePathtoFile = strFolder.Replace("PerfectIt2", "PerfectIt3");
							strFilePathtoFile = Path.Combine(strFilePathtoFile, "Backup Styles");
							if (!(Directory.Exists(strFilePathtoFile))) {
								Directory.CreateDirectory(strFilePathtoFile);
							}
							strFilePathtoFile = Path.Combine(strFilePathtoFile, this.CurrentStyle + ".pft");
							// Exports from the older database, then Combine with import true
							// creates the table in the newer one and loads the file; CurrentStyle
							// names that new table, so GetUID reads it.
							this.Export(strTableName, strFilePathtoFile, false, "PerfectIt2");

							this.Combine(true, this.CurrentStyle, strFilePathtoFile);
						}
					}
				} catch (Exception e) {
					logger.LogDebug(e);
				}
			} else {

				// Tries local application data first, then the Program Files folder; the break
				// below stops after the first location whose folder exists.
				for (int i = 0; i <= 1; i++) {
					try {
						string strBaseFolder = string.Empty;
						if (i == 0) {
							strBaseFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
						} else {
							strBaseFolder = ProgramFilesx86();
						}

						string strListsFolder = Path.Combine(strBaseFolder, "PerfectIt");

						if (Directory.Exists(strListsFolder)) {

							string strCustomExcRoot = Path.Combine(strListsFolder, "CustomExclusionLists.cfg");
							string strCustomFindRoot = Path.Combine(strListsFolder, "CustomFindLists.cfg");
							// Lists found in the root folder become a style whose fixed name
							// depends on the location.
							if (CanWeAddStyle(strCustomExcRoot, strCustomFindRoot))
							{
								if (i == 0) {
									this.UpgradeVersionOneStyle("Version 1 Settings", true);
								} else {
									this.UpgradeVersionOneStyle("Old Settings", true);
								}
							}
						}

						string[] strPossibleFolders = new string[1];
						bool blnFolderExists = false;
						try {
							// Searches every nested folder; a missing root throws
							// DirectoryNotFoundException, which leaves blnFolderExists false.
							strPossibleFolders = Directory.GetDirectories(strListsFolder, "*", SearchOption.AllDirectories);
							blnFolderExists = true;
						} catch (DirectoryNotFoundException e) {
						}

						if (blnFolderExists) {
							for (int x = 0; x <= strPossibleFolders.GetUpperBound(0); x++) {
								if (Directory.Exists(strPossibleFolders[x] + "\\")) {
									string strCustomExc = Path.Combine(strPossibleFolders[x], "CustomExclusionLists.cfg");
									string strCustomFind = Path.Combine(strPossibleFolders[x], "CustomFindLists.cfg");

									if (CanWeAddStyle(strCustomExc, strCustomFind))
									{
										// The style takes the folder's last path segment, so
										// "...\Legal" becomes "Legal".
										int intSlashPosition = strPossibleFolders[x].LastIndexOf(Path.DirectorySeparatorChar);
										string strLessSlash = strPossibleFolders[x].Substring(intSlashPosition + 1,
											strPossibleFolders[x].Length - (intSlashPosition + 1));
										bool blnRunOldStyle = true;
										for (int y = 0; y <= arrDataOld.GetUpperBound(0); y++) {
											if (!string.IsNullOrEmpty(arrDataOld[y])) {
												if (strLessSlash.ToLower() == arrDataOld[y].ToLower()) {
													blnRunOldStyle = false;
													break;
												}
											}
										}

										if (blnRunOldStyle) {
											UpgradeVersionOneStyle(strLessSlash, true);
										}
									}
								}
							}
							// Leaves the location loop as soon as one root folder existed, even if
							// it held no lists.
							break;
						}
					}
					catch (Exception er)
					{
						logger.LogDebug(er);
                    }

                }
			}
		}
		
		/// <summary>
		/// Compares the XML of a stored style table with the checksum StyleChecksums.Get returns
		/// for that name, through ChecksumHelper.Match.
		/// </summary>
		public bool IsUnmodifiedStyle(string styleId)
		{
			string actualChecksum = StyleChecksums.Get(styleId);
			using (var stream = new MemoryStream())
			{
				this.GetStyle(styleId).WriteXml(stream);
				return TorvoTor.PerfectIt.Core.ChecksumHelper.Match(stream, actualChecksum);
			}
		}

        /// <summary>
        /// Loads every row of one table; a failure is logged but not flagged on HitError, and an
        /// empty table named styleId comes back, which WriteXml can still write.
        /// </summary>
        private DataTable GetStyle(string styleId)
        {
            var result = new DataTable(styleId);
            try
            {
                this.Connect();
                con.Open();

                var tableName = EscapeName(styleId, "\"");
                var query = $"SELECT * FROM \"{tableName}\"";

                da = new SqlCeDataAdapter(query, con);
                da.Fill(result);

            }
            catch (Exception e)
            {
                logger.LogCritical(e);
            }
            finally
            {
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }

            return result;
        }

		/// <summary>
		/// Copies the flag fields of oDatabase into the results' text preferences, creating the
		/// results object when null. Two flags are inverted: checkFootnotes false means
		/// IgnoreFootnotes true.
		/// </summary>
		public void UpdateStyleDefinitionsFromDatabase(ref Definitions oDatabase, ref TorvoTor.PerfectIt.Core.StyleResults oStyleDefinitions)
		{
			if ((oStyleDefinitions == null))
			{
				oStyleDefinitions = new TorvoTor.PerfectIt.Core.StyleResults();
			}

			oStyleDefinitions.TextSectionPreferences.IgnoreReferences = oDatabase.blnIgnoreReferences;
			oStyleDefinitions.TextSectionPreferences.IgnoreSectionsWithDoNotCheckSpelling = !oDatabase.blnCheckSectionsWithDoNotCheckSpelling;
			oStyleDefinitions.TextSectionPreferences.StyleToIgnore = oDatabase.styleToIgnore;
			oStyleDefinitions.TextSectionPreferences.IgnoreFootnotes = !oDatabase.checkFootnotes;
			oStyleDefinitions.TextSectionPreferences.IgnoreStraightDouble = oDatabase.ignoreStraightDouble;
			oStyleDefinitions.TextSectionPreferences.IgnoreStraightSingle = oDatabase.ignoreStraightSingle;
			oStyleDefinitions.TextSectionPreferences.IgnoreGuillemet = oDatabase.ignoreGuillemet;
			oStyleDefinitions.TextSectionPreferences.IgnoreSmartDouble = oDatabase.ignoreSmartDouble;
			oStyleDefinitions.TextSectionPreferences.IgnoreSmartSingle = oDatabase.ignoreSmartSingle;
			oStyleDefinitions.TextSectionPreferences.IgnoreItalics = oDatabase.ignoreItalics;
			oStyleDefinitions.Name = oDatabase.CurrentStyle;

			// IgnoreQuotesOff is true only when none of the five quote flags is set; the
			// ignoreQuotesOff field is not read.
			if ((oDatabase.ignoreStraightDouble || oDatabase.ignoreStraightSingle || oDatabase.ignoreGuillemet || oDatabase.ignoreSmartDouble || oDatabase.ignoreSmartSingle) == false)
			{
				oStyleDefinitions.TextSectionPreferences.IgnoreQuotesOff = true;
			}
			else
			{
				oStyleDefinitions.TextSectionPreferences.IgnoreQuotesOff = false;
			}
		}
		
		/// <summary>
		/// Fills a StyleResults for one test: first the text preferences, then, for the listed
		/// tests, rules, settings, exclusions and prefixes from oDatabase. Other tests return after
		/// the text preferences.
		/// </summary>
		public void FillPreferences(ref Definitions oDatabase, ref TorvoTor.PerfectIt.Core.StyleResults oStyleDefinitions, int FunctionChooser)
		{
			this.UpdateStyleDefinitionsFromDatabase(ref oDatabase, ref oStyleDefinitions);

			switch (FunctionChooser) {
				case (int) Configuration.TestTypes.Hyphenation:
				case (int) Configuration.TestTypes.HyphenationVariants:
				case (int) Configuration.TestTypes.ReadingAge:
				case (int) Configuration.TestTypes.IncorrectCapitalizationInText:
				case (int) Configuration.TestTypes.Capitalization:
				case (int) Configuration.TestTypes.ReferenceLabelAndNameStandardization:
				case (int) Configuration.TestTypes.Initialisms:
				case (int) Configuration.TestTypes.Spelling:
				case (int) Configuration.TestTypes.DeprecatedTerms:
				case (int) Configuration.TestTypes.MeasurementsAnalyzedWithWords:
				case (int) Configuration.TestTypes.Readability:
				case (int) Configuration.TestTypes.CommonTypos:
				case (int) Configuration.TestTypes.Ellipsis:
				case (int) Configuration.TestTypes.Contractions:
				case (int) Configuration.TestTypes.Dashes:
				case (int) Configuration.TestTypes.UnitsOfMeasure:
				case (int) Configuration.TestTypes.MissingSpaceAfterPunctuation:
				case (int) Configuration.TestTypes.ExceptionsInArticles:
				case (int) Configuration.TestTypes.ArgotIndustrySpecificTerms:
				case (int) Configuration.TestTypes.Thousands:
				case (int) Configuration.TestTypes.Authors:
				case (int) Configuration.TestTypes.DOIAndDOIDeclaration:
				case (int) Configuration.TestTypes.CapitalizationInAnElement:
				case (int) Configuration.TestTypes.CapitalizationOfHeadElements:
				case (int) Configuration.TestTypes.MeasurementsWithZeroBeforeDecimal:
				case (int) Configuration.TestTypes.RomanNumerals:
				case (int) Configuration.TestTypes.Capitalizationofspecifiedwords:
				case (int) Configuration.TestTypes.OrdinalSuffix:
				case (int) Configuration.TestTypes.ListBulletPunctuating:
				case (int) Configuration.TestTypes.ListBulletCapitalizing:
				case (int) Configuration.TestTypes.ItemNamingSchemeCompliance:
				case (int) Configuration.TestTypes.SentenceListBulletCases:
				case (int) Configuration.TestTypes.CommentsLeftBehind:
					break;
				default: return;
			}


			this.strPrefixesToAdd = string.Empty;
			string strExclude = string.Empty;
			string strAddRemove = string.Empty;

			// Collects exclusions and find/replace pairs for test numbers 1 to 4 into one
			// '¬'-separated string; each strExclude already starts with '¬', so an exclusion "a"
			// and pair x→y give "¬a¬¬x¬y¬".
			if (FunctionChooser == (int) Configuration.TestTypes.Dashes) {
				for (int i = 1; i <= 4; i++) {
					oStyleDefinitions.BespokeExists = oDatabase.BespokeExists(i);
					string strseparatecharacter = "¬";
					strExclude = strExclude + oDatabase.strExclude + strseparatecharacter;
					if (oDatabase.arrFindReplace != null) {
						for (int z = 0; z <= oDatabase.arrFindReplace.GetUpperBound(0); z++) {
							strExclude = strExclude + oDatabase.arrFindReplace[z, 0] + strseparatecharacter +
								oDatabase.arrFindReplace[z, 1] + strseparatecharacter;
						}
					}
				}
			} else if (FunctionChooser == (int) Configuration.TestTypes.Hyphenation || FunctionChooser == (int) Configuration.TestTypes.HyphenationVariants) {
				// The hyphenation tests take their prefix settings from the Dashes rows; the loop
				// stops one short of the last settings row.
				oStyleDefinitions.BespokeExists = oDatabase.BespokeExists((int) Configuration.TestTypes.Dashes);
				strAddRemove = ";";
				if (oDatabase.arrSettings != null) {
					CompoundsArray oCompounds = new CompoundsArray();
					string[] arrCompounds = oCompounds.arrCompoundsChecked();
					for (int z = 0; z <= oDatabase.arrSettings.GetUpperBound(0) - 1; z++) {
						if (FunctionChooser == (int) Configuration.TestTypes.Hyphenation) {
							// For Hyphenation, ID "4" on the first three settings rows adds fixed
							// word lists, and on later rows adds the compound at z - 2; other IDs
							// add that compound to strPrefixesToAdd instead.
							if (oDatabase.arrSettings[z, 1] == "4") {
								switch (z) {
									case 0:
										strAddRemove += "NORTH-EAST;NORTH-WEST;SOUTH-EAST;SOUTH-WEST;";
										break;
									case 1:
										strAddRemove += "TWENTY;THIRTY;FORTY;FIFTY;SIXTY;SEVENTY;EIGHTY;NINETY;";
										break;
									case 2:
										strAddRemove +=
											"HALF;THIRD;FOURTH;QUARTER;FIFTH;SIXTH;SEVENTH;EIGHTH;NINTH;THIRDS;FOURTHS;QUARTERS;";
										break;
									default:
										if (z - 2 <= arrCompounds.GetUpperBound(0)) {
											if (!string.IsNullOrEmpty(arrCompounds[z - 2])) {
												strAddRemove = strAddRemove + arrCompounds[z - 2].ToUpper() + ";";
											}
										}

										break;
								}
							} else {
								switch (z) {
									case 0: break;
									case 1: break;
									case 2: break;
									default:
										if (z - 2 <= arrCompounds.GetUpperBound(0)) {
											if (!string.IsNullOrEmpty(arrCompounds[z - 2])) {
												strPrefixesToAdd = strPrefixesToAdd + arrCompounds[z - 2].ToUpper() + ";";
											}
										}

										break;
								}
							}
						} else {
							if (FunctionChooser == (int) Configuration.TestTypes.HyphenationVariants) {
								// For HyphenationVariants, rows with an ID other than 0 or 4 whose
								// description holds "prefix" are stripped back to the bare prefix:
								// "The prefix 'anti'" becomes "ANTI;".
								if (oDatabase.arrSettings[z, 1] != "4" & oDatabase.arrSettings[z, 1] != "0") {
									switch (z) {
										case 0: break;
										case 1: break;
										case 2: break;
										default:
											string strChange = oDatabase.arrSettings[z, 0];
											if (strChange.IndexOf("prefix") > -1) {
												strChange = strChange.Replace("The prefix ", "");
												strChange = strChange.Replace("\'", "");
												strChange = strChange.Replace("’", "");
												strChange = strChange.Replace("‘", "");
												strPrefixesToAdd = strPrefixesToAdd + strChange.ToUpper() + ";";
											}

											break;
									}
								}
							}
						}
					}
				}

				// Readability settings are read next; a "Number-fold" row with a non-zero ID adds
				// the fold words to the exclusions.
				oStyleDefinitions.BespokeExists = oDatabase.BespokeExists((int) Configuration.TestTypes.Readability);
				if (oDatabase.arrSettings != null) {
					for (int z = 0; z <= oDatabase.arrSettings.GetUpperBound(0) - 1; z++) {
						if (oDatabase.arrSettings[z, 0] == "Number-fold" && oDatabase.arrSettings[z, 1] != "0") {
							strExclude +=
								"onefold¬twofold¬threefold¬fourfold¬fivefold¬sixfold¬sevenfold¬eightfold¬ninefold¬tenfold¬elevenfold¬twelvefold¬one-fold¬two-fold¬three-fold¬four-fold¬five-fold¬six-fold¬seven-fold¬eight-fold¬nine-fold¬ten-fold¬eleven-fold¬twelve-fold¬";
						}
					}
				}
			}

			// Read last, so arrFindReplace and arrSettings belong to the requested test and
			// replace whatever the earlier calls loaded.
			oStyleDefinitions.BespokeExists = oDatabase.BespokeExists(FunctionChooser);
			if (oDatabase.arrFindReplace != null) {
				oStyleDefinitions.FindReplace = oDatabase.arrFindReplace;
			}
			if (oDatabase.arrSettings != null) {
				oStyleDefinitions.Settings = oDatabase.arrSettings;
			}


			oStyleDefinitions.PrefixesToAdd = strPrefixesToAdd;
			// strExclude from the final BespokeExists call comes first, then the text gathered
			// above.
			oStyleDefinitions.Exclude = oDatabase.strExclude + strExclude;
			oStyleDefinitions.RemoveHardCoding = oStyleDefinitions.RemoveHardCoding + strAddRemove;
		}
		
		/// <summary>
		/// Loads both legacy list files only when both exist, reading them as Windows-1252 into the
		/// fields LearnOrReturnAString scans.
		/// </summary>
		private bool CanWeAddStyle(string strPathExclude, string strPathFind)
		{
			bool blnContinue = false;
			if (File.Exists(strPathExclude) && File.Exists(strPathFind)) {
				StreamReader tr = new StreamReader(strPathExclude, Encoding.GetEncoding(1252));
				this.strOldExcludeFile = tr.ReadToEnd();
				tr.Close();

				tr = new StreamReader(strPathFind, Encoding.GetEncoding(1252));
				this.strOldFindFile = tr.ReadToEnd();
				tr.Close();
				blnContinue = true;
			}
			return blnContinue;
		}
		
		/// <summary>
		/// A 64-bit process (pointer size 8) or a 32-bit process on 64-bit Windows, where
		/// PROCESSOR_ARCHITEW6432 is set, uses ProgramFiles(x86); otherwise ProgramFiles.
		/// </summary>
		private static string ProgramFilesx86()
		{
			if (8 == IntPtr.Size || (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
			{
				return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
			}
			return Environment.GetEnvironmentVariable("ProgramFiles");
		}
		#endregion
		
		
	}
}
