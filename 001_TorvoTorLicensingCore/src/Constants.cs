namespace TorvoTor.Licensing.Core
{
    public static class Constants
    {
        public static class General
        {
            /// <summary>
            /// The separator that GenerateKey and GenerateBulkKey put between the groups of a key,
            /// stripped by TextHelper.NormalizeText before a key is verified.
            /// </summary>
            public const string WhiteSpaceCharacter = "-";
        }
    }
}
