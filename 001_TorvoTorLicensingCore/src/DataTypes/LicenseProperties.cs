using System;
using System.Collections.Generic;
using System.Linq;

namespace TorvoTor.Licensing.DataTypes
{
    /// <summary>
    /// The properties that a timed key carries, written as "name=value" entries separated by ';'.
    /// </summary>
    public class TimedLicenseProperties : Dictionary<string, string>
    {
        public override string ToString()
        {
            return string.Join(";", this.Select(entry => entry.Key + "=" + entry.Value));
        }

        /// <summary>
        /// Reads the text that ToString writes; false, leaving the entries alone, when the text
        /// isn't of that form.
        /// </summary>
        public bool FromString(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            var entries = text.Split(';').Select(entry => entry.Split('=')).ToList();

            if (entries.Any(parts => parts.Length != 2 || parts[0].Length == 0))
            {
                return false;
            }

            foreach (var parts in entries)
            {
                this[parts[0]] = parts[1];
            }

            return true;
        }
    }

    public class ExpiryProperties : Dictionary<string, string>
    {
        public DateTime Expiry { get; set; }
    }
}
