/*
 * Subscription keys that carry their properties encrypted rather than as a hash. GenerateKey
 * AES-encrypts the serialised TimedLicenseProperties with a key built from a random
 * three-character suffix plus ProSalt, then embeds that suffix at index 9 of the ciphertext.
 * Verify cuts the suffix back out, rebuilds the same key, and decrypts and parses the properties.
 */
namespace TorvoTor.Licensing.Core.Licenses
{
    using System;
    using System.Security.Cryptography;
    using TorvoTor.Licensing.DataTypes;
    using Encryption;
    using LanguageExt;
    using Utilities;

    public class TimedLicenseService : LicenseServiceBase
    {
        public TimedLicenseService()
            : base(new SHA512CryptoServiceProvider())
        {
        }

        protected override string ProSalt => "<TIMED_PRO_SALT>";

        protected override string StandardSalt => "";

        protected override int KeyLength => 35;

        protected override int BulkKeyLength => 35;

        public override Either<Exception, bool> Verify(LicenseData licenseData)
        {
            try
            {
                if (licenseData == null || string.IsNullOrEmpty(licenseData.Key))
                {
                    return false;
                }

                string cleanKey = TextHelper.NormalizeText(licenseData.Key, true);

                // The 35 characters are the 3-character suffix plus a 32-character encrypted body,
                // and any other normalised length fails before decryption.
                if (cleanKey?.Length != KeyLength)
                {
                    return false;
                }

                // Indexes 9 to 11 hold the suffix that GenerateKey inserted; the characters before
                // and after it are joined back into the ciphertext.
                string suffix = cleanKey.Substring(9, 3);
                string prefix = cleanKey.Substring(0, 9) + cleanKey.Substring(12, cleanKey.Length - 12);

                string securityKey = suffix + ProSalt;

                var timedLicenseProperties = new TimedLicenseProperties();
                string propertiesAsString = AesHelper.Decrypt(prefix, securityKey, suffix);

                if (!timedLicenseProperties.FromString(propertiesAsString))
                {
                    return false;
                }

                licenseData.LicenseProperties = timedLicenseProperties;
                licenseData.LicenseType = LicenseType.Pro;
                licenseData.LicenseVersion = LicenseVersion.Subscriptions;

                return true;
            }
            catch (Exception e)
            {
                // Decryption or parse errors come back as the Left side of the Either rather than
                // as a false result.
                return e;
            }
        }

        public override string GenerateKey(LicenseData licenseData)
        {
            // LicenseProperties must hold a TimedLicenseProperties; the cast throws for any other
            // type.
            var properties = (TimedLicenseProperties)licenseData.LicenseProperties;

            // Values 1 to 2046 give at most three hex digits (7fe), padded to exactly three so the
            // suffix width matches what Verify cuts out.
            int randomNumber = Randomiser.Next(1, 2047);

            var suffix = randomNumber.ToString("x")
                .ToLower()
                .PadLeft(3, '0')
                .Substring(0, 3);

            string securityKey = suffix + ProSalt;

            string encryptedProperties = AesHelper.Encrypt(properties.ToString(), securityKey, suffix);

            string licenseKey = TextHelper.InsertSeparator(encryptedProperties.Insert(9, suffix), 5, '-');

            licenseData.Key = licenseKey;
            licenseData.LicenseProperties = properties;

            return licenseKey;
        }

        public override string GenerateBulkKey(LicenseData licenseData)
        {
            return GenerateKey(licenseData);
        }
    }
}
