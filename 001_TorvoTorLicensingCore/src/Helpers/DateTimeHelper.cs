/*
 * Turns a stored date string into a DateTime by trying several parse attempts in order. It returns
 * DateTime.MinValue for empty input or when every attempt fails, so callers get MinValue rather
 * than a format error.
 */
namespace TorvoTor.Licensing.Core.Helpers
{
    using System;
    using System.Globalization;

    public static class DateTimeHelper
    {
        public static DateTime DecodeDateTime(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return DateTime.MinValue;
            }

            DateTime result = DateTime.MinValue;
            // Parsing order matters: en-GB is tried first, so an ambiguous "03/04/2021" becomes 3
            // April and the en-US attempt is never reached for it.
            var invariantCultureInfo = new CultureInfo("en-GB");
            var usCultureInfo = new CultureInfo("en-US");

            (var valid, result) = TryGetDateTime(input, invariantCultureInfo);
            if (valid)
            {
                return result;
            }

            (valid, result) = TryGetDateTime(input, usCultureInfo);
            if (valid)
            {
                return result;
            }

            // This fallback handles text with a trailing token after the last space: everything
            // from that space on is dropped and both cultures are tried again.
            int timezoneIndex = input.LastIndexOf(' ');
            if (timezoneIndex < 0)
            {
                return DateTime.MinValue;
            }

            string dateWithoutTimezone = input.Substring(0, timezoneIndex);

            (valid, result) = TryGetDateTime(dateWithoutTimezone, invariantCultureInfo);
            if (valid)
            {
                return result;
            }

            (valid, result) = TryGetDateTime(dateWithoutTimezone, usCultureInfo);
            if (valid)
            {
                return result;
            }

            return DateTime.MinValue;
        }

        private static (bool valid, DateTime result) TryGetDateTime(string input, CultureInfo cultureInfo)
        {
            try
            {
                // Only FormatException is caught; any other exception from Convert.ToDateTime
                // reaches the caller of DecodeDateTime.
                return (true, Convert.ToDateTime(input, cultureInfo));
            }
            catch (FormatException)
            {
                return (false, DateTime.MinValue);
            }
        }
    }
}
