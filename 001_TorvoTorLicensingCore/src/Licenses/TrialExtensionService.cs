/*
 * Trial-extension keys that place an expiry date inside a hash-checked bulk key. Generation
 * interleaves the six date digits (yy, dd, MM) with the first 16 characters of the base bulk key.
 * Verify extracts those digits, checks the remaining 16 characters against the SHA-1 hash of the
 * first four plus ProSalt, and sets TrialLength to the seconds left.
 */
namespace TorvoTor.Licensing.Core.Licenses
{
    using System;
    using System.Security.Cryptography;
    using TorvoTor.Licensing.DataTypes;
    using LanguageExt;
    using Utilities;

    public class TrialExtensionService : LicenseServiceBase
    {
        private int trialLength;

        public TrialExtensionService()
            : base(new SHA1CryptoServiceProvider())
        {
        }

        protected override string ProSalt => "<SHA1_PRO_SALT>";

        protected override string StandardSalt => string.Empty;

        protected override int KeyLength => 22;

        protected override int BulkKeyLength => 22;

        /// <summary>
        /// Gets or sets the trial length, in seconds.
        /// </summary>
        public int TrialLength
        {
            get => trialLength;
            set => trialLength = value;
        }

        public override Either<Exception, bool> Verify(LicenseData licenseData)
        {
            try
            {
                if (licenseData == null || licenseData.Key.IsEmpty())
                {
                    return false;
                }

                string cleanKey = TextHelper
                                  .NormalizeText(licenseData.Key, true);

                if (cleanKey.IsEmpty() || cleanKey.Length != KeyLength)
                {
                    return false;
                }

                // Date digits sit at indexes 2 and 5 (year), 7 and 10 (day), and 12 and 16
                // (month). Non-digits there throw, and the error comes back as the Left of the
                // Either.
                int expiryYear = Convert.ToInt32("20" + cleanKey.Substring(2, 1) + cleanKey.Substring(5, 1));
                int expiryDay = Convert.ToInt32(cleanKey.Substring(7, 1) + cleanKey.Substring(10, 1));
                int expiryMonth = Convert.ToInt32(cleanKey.Substring(12, 1) + cleanKey.Substring(16, 1));

                // Removing the six date digits leaves 16 characters: four for the hash input and
                // twelve compared with the first twelve hash characters.
                cleanKey = cleanKey.Substring(0, 2) + cleanKey.Substring(3, 2) + cleanKey.Substring(6, 1) +
                              cleanKey.Substring(8, 2) + cleanKey.Substring(11, 1) + cleanKey.Substring(13, 3) +
                              cleanKey.Substring(17, 5);

                string prefix = cleanKey.Substring(0, 4);

                prefix = prefix + ProSalt;

                string suffix = cleanKey.Substring(4, cleanKey.Length - 4);

                string hash = GetHash(prefix);

                if (!hash.Substring(0, suffix.Length).Equals(suffix) || string.IsNullOrEmpty(hash))
                {
                    return false;
                }

                var expiryDate = new DateTime(expiryYear, expiryMonth, expiryDay);

                TimeSpan difference = expiryDate.Subtract(GetCurrentDate());

                int days = Convert.ToInt32(difference.Days);
                int hours = Convert.ToInt32(difference.Hours);
                int minutes = Convert.ToInt32(difference.Minutes);

                // One hour is added to the days, hours and minutes left; for example, 9 days 12
                // hours to expiry gives 777600 + 43200 + 3600 = 824400 seconds.
                int trialLength = (days * 24 * 3600) + (hours * 3600) + (minutes * 60) + 3600;

                // Only totals above one minute and below 5184000 seconds (60 days) are accepted,
                // and an expiry that has already passed gives a negative total and fails.
                if (trialLength <= 60 || trialLength >= 5184000)
                {
                    return false;
                }

                TrialLength = trialLength;

                licenseData.LicenseType = LicenseType.Trial;
                licenseData.LicenseVersion = LicenseVersion.TrialExtension;

                licenseData.LicenseProperties = new ExpiryProperties
                {
                    Expiry = expiryDate
                };

                return true;
            }
            catch (Exception e)
            {
                return e;
            }
        }

        /// <summary>
        /// Virtual, so a subclass can supply the clock that the expiry is measured against.
        /// </summary>
        protected virtual DateTime GetCurrentDate()
        {
            return DateTime.Now;
        }

        public override string GenerateKey(LicenseData licenseData)
        {
            return GenerateBulkKey(licenseData);
        }

        public override string GenerateBulkKey(LicenseData licenseData)
        {
            // Only the first 16 characters of the base key are used below, and the base call also
            // writes an interim key into licenseData that is overwritten later.
            string key = base.GenerateBulkKey(licenseData).Replace("-", string.Empty);

            var expiryProperties = (ExpiryProperties)licenseData.LicenseProperties;

            DateTime expiryDate = expiryProperties.Expiry;

            string expiryDay = expiryDate.ToString("dd");
            string expiryMonth = expiryDate.ToString("MM");
            string expiryYear = expiryDate.ToString("yy");

            // For an expiry of 2025-03-09, the digits 2 and 5 go to indexes 2 and 5, 0 and 9 to
            // indexes 7 and 10, and 0 and 3 to indexes 12 and 16, the positions Verify reads.
            key = key.Substring(0, 2) + expiryYear.Substring(0, 1) + key.Substring(2, 2) + expiryYear.Substring(1, 1) +
                     key.Substring(4, 1) + expiryDay.Substring(0, 1) + key.Substring(5, 2) + expiryDay.Substring(1, 1) +
                     key.Substring(7, 1) + expiryMonth.Substring(0, 1) + key.Substring(8, 3) + expiryMonth.Substring(1, 1) +
                     key.Substring(11, 5);
            licenseData.Key = TextHelper.InsertSeparator(key, 2, '-');

            licenseData.LicenseType = LicenseType.Trial;
            licenseData.LicenseProperties = expiryProperties;

            return licenseData.Key;
        }
    }
}
