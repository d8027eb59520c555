/*
 * MD5 keys whose bulk form has no salt: four random hex characters followed by the start of the
 * hash of those four alone. Individual keys use the salted e-mail hash from the base class.
 */
namespace TorvoTor.Licensing.Core.Licenses
{
    using System;
    using System.Security.Cryptography;
    using TorvoTor.Licensing.DataTypes;
    using LanguageExt;
    using Utilities;

    public class V1LicenseService : LicenseServiceBase
    {
        public V1LicenseService()
            : base(new MD5CryptoServiceProvider())
        {
        }

        protected override string ProSalt => "<V1_PRO_SALT>";

        protected override string StandardSalt => "<V1_STANDARD_SALT>";

        protected override int KeyLength => 24;

        protected override int BulkKeyLength => 16;

        public override Either<Exception, bool> Verify(LicenseData licenseData)
        {
            try
            {
                Either<Exception, bool> result = base.Verify(licenseData);

                // The version is set on any non-empty key, whether or not it verified. Exceptions
                // from the base call, such as a null e-mail, come back as the Left of the Either.
                if (licenseData != null && licenseData.Key.IsNotEmpty())
                {
                    licenseData.LicenseVersion = LicenseVersion.V1;
                }

                return result;
            }
            catch (Exception e)
            {
                return e;
            }
        }

        protected override bool VerifyBulkLicense(string cleanKey, LicenseData licenseData)
        {
            string prefix = cleanKey.Substring(0, 4);

            string suffix = cleanKey.Substring(4, cleanKey.Length - 4);

            // No salt is appended, which matches GenerateBulkKey below; a 16-character key
            // compares its last 12 characters with the first 12 hash characters.
            string hash = GetHash(prefix);

            if (!hash.Substring(0, suffix.Length).Equals(suffix))
            {
                return false;
            }

            licenseData.LicenseType = LicenseType.Pro;
            licenseData.LicenseVersion = LicenseVersion.V1;

            return true;
        }

        public override string GenerateBulkKey(LicenseData licenseData)
        {
            int randomNumber = Randomiser.Next(1, 32767);

            string key = randomNumber.ToString("x").ToLower().PadLeft(4, '0');

            string fingerprint = GetHash(key).Substring(0, BulkKeyLength - 4);

            licenseData.Key = TextHelper.InsertSeparator(key.Substring(0, 4) + fingerprint, 3, '-');

            return licenseData.Key;
        }
    }
}
