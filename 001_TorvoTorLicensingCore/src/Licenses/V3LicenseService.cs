/*
 * SHA-1 keys with 28-character individual and 18-character bulk forms, checked by the base class
 * with the V3 salts and tagged as V3.
 */
namespace TorvoTor.Licensing.Core.Licenses
{
    using System;
    using System.Security.Cryptography;
    using TorvoTor.Licensing.DataTypes;
    using LanguageExt;
    using Utilities;

    public class V3LicenseService : LicenseServiceBase
    {
        public V3LicenseService()
            : base(new SHA1CryptoServiceProvider())
        {
        }

        protected override string ProSalt => "<SHA1_PRO_SALT>";

        protected override string StandardSalt => "<V3_STANDARD_SALT>";

        protected override int KeyLength => 28;

        protected override int BulkKeyLength => 18;

        public override Either<Exception, bool> Verify(LicenseData licenseData)
        {
            try
            {
                Either<Exception, bool> result = base.Verify(licenseData);

                // The version is set for any non-empty key regardless of the result, and thrown
                // exceptions come back as the Left value.
                if (licenseData != null && !string.IsNullOrEmpty(licenseData.Key))
                {
                    licenseData.LicenseVersion = LicenseVersion.V3;
                }

                return result;
            }
            catch (Exception e)
            {
                return e;
            }
        }
    }
}
