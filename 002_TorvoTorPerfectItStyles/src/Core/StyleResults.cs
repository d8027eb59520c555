namespace TorvoTor.PerfectIt.Core
{
    /// <summary>
    /// What one style holds for one test, as Definitions.FillPreferences gathers it.
    /// </summary>
    public class StyleResults
    {
        public TextSectionPreferences TextSectionPreferences { get; } = new TextSectionPreferences();

        public string Name { get; set; }

        public bool BespokeExists { get; set; }

        public string[,] FindReplace { get; set; }

        public string[,] Settings { get; set; }

        public string PrefixesToAdd { get; set; }

        public string Exclude { get; set; }

        public string RemoveHardCoding { get; set; }
    }

    public class TextSectionPreferences
    {
        public bool IgnoreReferences { get; set; }

        public bool IgnoreSectionsWithDoNotCheckSpelling { get; set; }

        public string StyleToIgnore { get; set; }

        public bool IgnoreFootnotes { get; set; }

        public bool IgnoreStraightDouble { get; set; }

        public bool IgnoreStraightSingle { get; set; }

        public bool IgnoreGuillemet { get; set; }

        public bool IgnoreSmartDouble { get; set; }

        public bool IgnoreSmartSingle { get; set; }

        public bool IgnoreItalics { get; set; }

        public bool IgnoreQuotesOff { get; set; }
    }
}
