using System;
using System.Globalization;

namespace TorvoTor.Licensing.DataTypes.Helpers
{
    /// <summary>
    /// The culture that dates are written in; Default is one that DateTimeHelper.DecodeDateTime
    /// reads back first.
    /// </summary>
    public sealed class CultureCode
    {
        public static readonly CultureCode Default = new CultureCode("en-GB");

        private CultureCode(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public static class CultureCodeExtensions
    {
        public static string AsCulturedString(this DateTime dateTime, CultureCode cultureCode)
        {
            return dateTime.ToString(new CultureInfo(cultureCode.Name));
        }
    }
}
