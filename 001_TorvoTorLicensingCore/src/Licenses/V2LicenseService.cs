/*
 * MD5 keys with 24-character individual and 16-character bulk forms, checked by the base class
 * with the V2 salts and tagged as V2.
 */
namespace TorvoTor.Licensing.Core.Licenses
{
    using System;
    using System.Security.Cryptography;
    using TorvoTor.Licensing.DataTypes;
    using LanguageExt;
    using Utilities;

    public class V2LicenseService : LicenseServiceBase
    {
        public V2LicenseService()
            : base(new MD5CryptoServiceProvider())
        {
        }

        protected override string ProSalt => "<V2_PRO_SALT>";

        protected override string StandardSalt => "<V2_STANDARD_SALT>";

        protected override int KeyLength => 24;

        protected override int BulkKeyLength => 16;

        public override Either<Exception, bool> Verify(LicenseData licenseData)
        {
            try
            {
                Either<Exception, bool> result = base.Verify(licenseData);

                // V2 is set for any non-empty key even when verification fails, and exceptions
                // from the base check come back as the Left value.
                if (licenseData != null && !string.IsNullOrEmpty(licenseData.Key))
                {
                    licenseData.LicenseVersion = LicenseVersion.V2;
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
