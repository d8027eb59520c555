/*
 * Mutable holder that pairs the current license with trial expiry data; both start null and are
 * read and replaced through plain properties without checks.
 */
namespace TorvoTor.Licensing.Core.Models
{
    using TorvoTor.Licensing.DataTypes;

    public class LicenseModel : ILicenseModel
    {
        private LicenseData license;
        private TrialExpiryData trial;

        public LicenseModel()
        {
        }

        public LicenseData CurrentLicense
        {
            get => license;

            set => license = value;
        }

        public TrialExpiryData Trial
        {
            get => trial;

            set => trial = value;
        }
    }
}
