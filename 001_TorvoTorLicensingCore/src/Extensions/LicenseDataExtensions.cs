/*
 * Basic presence checks on a license's name and email, callable as extension methods.
 */
using System;
using TorvoTor.Licensing.DataTypes;

namespace TorvoTor.Licensing.Core.Extensions
{
    public static class LicenseDataExtensions
    {
        public static bool IsNameValid(this LicenseData license)
        {
            return !string.IsNullOrEmpty(license.Name);
        }

        public static bool IsEmailValid(this LicenseData license)
        {
            // Only requires both '@' and '.' somewhere, in any order, so "a.b@c" passes.
            return !string.IsNullOrEmpty(license.Email) && license.Email.IndexOf("@", StringComparison.Ordinal) > -1 && license.Email.IndexOf(".", StringComparison.Ordinal) > -1;
        }
    }
}
