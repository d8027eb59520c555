using System;
using System.Collections.Generic;

namespace TorvoTor.Licensing.DataTypes
{
    public class LicenseData
    {
        public string Name { get; set; }

        public string Email { get; set; }

        public string Key { get; set; }

        public LicenseType LicenseType { get; set; }

        public LicenseVersion LicenseVersion { get; set; }

        public Dictionary<string, string> LicenseProperties { get; set; }

        /// <summary>
        /// Reads the "ProductLocks" property, by name or by number; None when there is none.
        /// </summary>
        public ProductLocks GetProductLocks()
        {
            if (LicenseProperties != null
                && LicenseProperties.TryGetValue(nameof(ProductLocks), out var value)
                && Enum.TryParse(value, true, out ProductLocks locks))
            {
                return locks;
            }

            return ProductLocks.None;
        }
    }

    public enum LicenseType
    {
        All,
        Standard,
        Pro,
        Trial,
        Default = All
    }

    public enum LicenseVersion
    {
        Invalid,
        V1,
        V2,
        V3,
        Subscriptions,
        TrialExtension,
        Timed = Subscriptions,
        Trial = TrialExtension
    }

    [Flags]
    public enum ProductLocks
    {
        None = 0,
        PowerPoint = 2
    }

    public static class LicenseSource
    {
        public const string UserRoot = "UserRoot";
        public const string LocalMachine = "LocalMachine";
    }
}
