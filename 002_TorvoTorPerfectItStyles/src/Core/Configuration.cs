namespace TorvoTor.PerfectIt.Core
{
    public static class Configuration
    {
        /// <summary>
        /// The checking tests; every style row stores its test's number.
        /// </summary>
        public enum TestTypes
        {
            Hyphenation = 1,
            HyphenationVariants = 2,
            Capitalization = 3,
            IncorrectCapitalizationInText = 4,
            ReadingAge = 5,
            ReferenceLabelAndNameStandardization = 6,
            Initialisms = 7,
            Spelling = 8,
            DeprecatedTerms = 9,
            CommonTypos = 10,
            Ellipsis = 11,
            Contractions = 12,
            MeasurementsAnalyzedWithWords = 13,
            Readability = 14,
            UnitsOfMeasure = 15,
            MissingSpaceAfterPunctuation = 16,
            Measurements = 17,
            LeadingZeroesInNumbers = 18,
            Dashes = 19,
            ExceptionsInArticles = 20,
            ArgotIndustrySpecificTerms = 21,
            Thousands = 22,
            GivenNameFamilyName = 23,
            Authors = 24,
            DOIAndDOIDeclaration = 25,
            CapitalizationInAnElement = 26,
            CapitalizationOfHeadElements = 27,
            MeasurementsWithZeroBeforeDecimal = 28,
            RomanNumerals = 29,
            Capitalizationofspecifiedwords = 30,
            OrdinalSuffix = 31,
            PageReferences = 32,
            ListBulletPunctuating = 33,
            ListBulletCapitalizing = 34,
            ItemNamingSchemeCompliance = 35,
            SentenceListBulletCases = 36,
            CommentsLeftBehind = 37
        }

        public enum TestRunTypes
        {
            Normal
        }
    }
}
