using System.Collections.Generic;
using TorvoTor.Logging;

namespace TorvoTor.PerfectIt.Core
{
    /// <summary>
    /// One checking test with its number and the name shown for it.
    /// </summary>
    public class Test
    {
        public Test(ILoggerService logger, Configuration.TestTypes testType, Configuration.TestRunTypes runType, string documentName)
        {
            TestNumber = (int)testType;
            TestType = new TestType(testType);
        }

        public int TestNumber { get; }

        public TestType TestType { get; }
    }

    public class TestType
    {
        private static readonly Dictionary<Configuration.TestTypes, string> DisplayNames = new Dictionary<Configuration.TestTypes, string>
        {
            [Configuration.TestTypes.Hyphenation] = "Hyphenation",
            [Configuration.TestTypes.HyphenationVariants] = "Hyphenation variants",
            [Configuration.TestTypes.Capitalization] = "Capitalization",
            [Configuration.TestTypes.IncorrectCapitalizationInText] = "Incorrect capitalization in text",
            [Configuration.TestTypes.ReadingAge] = "Reading age",
            [Configuration.TestTypes.ReferenceLabelAndNameStandardization] = "Reference labels and names",
            [Configuration.TestTypes.Initialisms] = "Initialisms",
            [Configuration.TestTypes.Spelling] = "Spelling",
            [Configuration.TestTypes.DeprecatedTerms] = "Deprecated terms",
            [Configuration.TestTypes.CommonTypos] = "Common typos",
            [Configuration.TestTypes.Ellipsis] = "Ellipsis",
            [Configuration.TestTypes.Contractions] = "Contractions",
            [Configuration.TestTypes.MeasurementsAnalyzedWithWords] = "Numbers in words",
            [Configuration.TestTypes.Readability] = "Readability",
            [Configuration.TestTypes.UnitsOfMeasure] = "Units of measure",
            [Configuration.TestTypes.MissingSpaceAfterPunctuation] = "Missing space after punctuation",
            [Configuration.TestTypes.Measurements] = "Measurements",
            [Configuration.TestTypes.LeadingZeroesInNumbers] = "Leading zeroes in numbers",
            [Configuration.TestTypes.Dashes] = "Dashes",
            [Configuration.TestTypes.ExceptionsInArticles] = "Exceptions in articles",
            [Configuration.TestTypes.ArgotIndustrySpecificTerms] = "Industry-specific terms",
            [Configuration.TestTypes.Thousands] = "Thousands",
            [Configuration.TestTypes.GivenNameFamilyName] = "Given and family names",
            [Configuration.TestTypes.Authors] = "Authors",
            [Configuration.TestTypes.DOIAndDOIDeclaration] = "DOI and DOI declaration",
            [Configuration.TestTypes.CapitalizationInAnElement] = "Capitalization in an element",
            [Configuration.TestTypes.CapitalizationOfHeadElements] = "Capitalization of headings",
            [Configuration.TestTypes.MeasurementsWithZeroBeforeDecimal] = "Zero before decimals",
            [Configuration.TestTypes.RomanNumerals] = "Roman numerals",
            [Configuration.TestTypes.Capitalizationofspecifiedwords] = "Capitalization of specified words",
            [Configuration.TestTypes.OrdinalSuffix] = "Ordinal suffixes",
            [Configuration.TestTypes.PageReferences] = "Page references",
            [Configuration.TestTypes.ListBulletPunctuating] = "List punctuation",
            [Configuration.TestTypes.ListBulletCapitalizing] = "List punctuation in sentences",
            [Configuration.TestTypes.ItemNamingSchemeCompliance] = "List capitals",
            [Configuration.TestTypes.SentenceListBulletCases] = "List capitals in sentences",
            [Configuration.TestTypes.CommentsLeftBehind] = "Comments left behind"
        };

        public TestType(Configuration.TestTypes testType)
        {
            DisplayNames.TryGetValue(testType, out var displayName);
            DisplayName = displayName;
        }

        /// <summary>
        /// The name shown for the test; null for a number with no test.
        /// </summary>
        public string DisplayName { get; }
    }
}
