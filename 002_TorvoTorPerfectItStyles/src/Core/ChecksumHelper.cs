using System;
using System.IO;
using System.Security.Cryptography;

namespace TorvoTor.PerfectIt.Core
{
    public static class ChecksumHelper
    {
        /// <summary>
        /// Whether the SHA-256 of the whole stream, as lower-case hex, is the checksum given.
        /// </summary>
        public static bool Match(Stream stream, string checksum)
        {
            stream.Position = 0;
            using (var sha = SHA256.Create())
            {
                var actual = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
                return checksum != null && actual == checksum;
            }
        }
    }

    public static class StyleChecksums
    {
        /// <summary>
        /// The checksum of each style that ships with the product, as exported fresh from the
        /// template; null for any other style.
        /// </summary>
        public static string Get(string styleId)
        {
            return styleId == "My Style" ? "cd68555e43caa63ecbf17b22b0d7838a9ef2c5519e6e13e7906a5e6361142a7c" : null;
        }
    }
}
