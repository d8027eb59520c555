namespace TorvoTor.PerfectIt.Core
{
    public class PunctuationSigns
    {
        /// <summary>
        /// The punctuation that may end a list item, indexed by the IDs that the list settings
        /// store; 11 means none.
        /// </summary>
        public string[] PresentPunctuationNames()
        {
            return new[]
            {
                "Any punctuation", "Full stop", "Comma", "Semicolon", "Colon", "Semicolon and 'and'",
                "Semicolon and 'or'", "Comma and 'and'", "Comma and 'or'", "Question mark", "Exclamation mark",
                "No punctuation"
            };
        }

        /// <summary>
        /// The preference names of a test, indexed by preference ID.
        /// </summary>
        public string[] BespokeOptions(int testNumber)
        {
            switch (testNumber)
            {
                case (int)Configuration.TestTypes.Dashes:
                    return new[] { "Consistency", "With hyphen", "No hyphen", "Closed up", "Do not test" };
                case (int)Configuration.TestTypes.MeasurementsAnalyzedWithWords:
                    return new[] { "Consistency", "Words", "Numerals" };
                case (int)Configuration.TestTypes.Readability:
                    return new[] { "Consistency", "On" };
                case (int)Configuration.TestTypes.ListBulletPunctuating:
                case (int)Configuration.TestTypes.ListBulletCapitalizing:
                    var names = PresentPunctuationNames();
                    names[0] = "Consistency";
                    return names;
                case (int)Configuration.TestTypes.ItemNamingSchemeCompliance:
                case (int)Configuration.TestTypes.SentenceListBulletCases:
                    return new[] { "Consistency", null, null, "Lowercase", "Uppercase" };
                default:
                    return new[] { "Consistency" };
            }
        }
    }
}
