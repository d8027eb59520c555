namespace TorvoTor.PerfectIt.Core
{
    public class CompoundsArray
    {
        /// <summary>
        /// The prefixes that the compound test checks, lower case; slot 0 is unused.
        /// </summary>
        public string[] arrCompoundsChecked()
        {
            return new[] { null, "anti", "co", "counter", "inter", "multi", "non", "over", "post", "pre", "re", "semi", "sub", "under" };
        }
    }
}
