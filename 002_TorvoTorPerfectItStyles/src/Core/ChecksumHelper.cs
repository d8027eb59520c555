using System;
using System.IO;
using System.Security.Cryptography;

namespace TorvoTor.PerfectIt.Core
{
    public static class ChecksumHelper
    {
        /// <summary>
        /// The SHA-256 of the whole stream as lower-case hex.
        /// </summary>
        public static string Compute(Stream stream)
        {
            stream.Position = 0;
            using (var sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        public static bool Match(Stream stream, string checksum)
        {
            return checksum != null && Compute(stream) == checksum;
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
            return styleId == "My Style" ? "TBD" : null;
        }
    }
}
