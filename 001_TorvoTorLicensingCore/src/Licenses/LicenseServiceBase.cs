/*
 * Hash-based license keys: a salt plus either an e-mail address or a four-character random prefix
 * is hashed, and the key is a fixed slice of the hex digest. Subclasses supply the algorithm, the
 * salts and the two key lengths. Verify normalises the key and chooses the bulk or individual path
 * by its length alone. Generation and verification share GetHash, so any change to its formatting
 * invalidates existing keys.
 */
namespace TorvoTor.Licensing.Core.Licenses
{
    using System;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using TorvoTor.Licensing.DataTypes;
    using LanguageExt;
    using Utilities;

    public abstract class LicenseServiceBase : ILicenseService
    {
        /// <summary>
        /// Subclasses that override key generation take their random key material from this
        /// generator.
        /// </summary>
        protected readonly Random Randomiser;

        private readonly HashAlgorithm algorithm;

        protected LicenseServiceBase(HashAlgorithm algorithm)
        {
            if (algorithm == null)
            {
                throw new ArgumentNullException(nameof(algorithm));
            }

            this.algorithm = algorithm;
            Randomiser = new Random();
        }

        protected abstract string ProSalt { get; }

        protected abstract string StandardSalt { get; }

        protected abstract int BulkKeyLength { get; }

        protected abstract int KeyLength { get; }

        public virtual Either<Exception, bool> Verify(LicenseData licenseData)
        {
            if (licenseData == null || string.IsNullOrEmpty(licenseData.Key))
            {
                return false;
            }

            string cleanLicenseKey = TextHelper
                .NormalizeText(licenseData.Key, true);

            if (cleanLicenseKey.IsEmpty())
            {
                return false;
            }

            // The bulk length is checked first, so a subclass whose two lengths are equal always
            // takes the bulk path here.
            if (cleanLicenseKey.Length == BulkKeyLength)
            {
                return VerifyBulkLicense(cleanLicenseKey, licenseData);
            }
            else if (cleanLicenseKey.Length == KeyLength)
            {
                return VerifyIndividualLicense(cleanLicenseKey, licenseData);
            }

            return false;
        }

        private bool VerifyIndividualLicense(string cleanLicenseKey, LicenseData licenseData)
        {
            // The pro salt is tried before the standard one, and the first match sets the license
            // type and ends the check.
            return VerifyProEmail(cleanLicenseKey, licenseData) ||
                       VerifyStandardEmail(cleanLicenseKey, licenseData);
        }

        protected virtual bool VerifyBulkLicense(string cleanKey, LicenseData licenseData)
        {
            // Bulk key layout: four leading characters, then the start of the hash of those
            // characters plus ProSalt. For example, an 18-character key compares its last 14
            // characters with the first 14 hash characters.
            string prefix = cleanKey.Substring(0, 4);

            prefix = prefix + ProSalt;

            string suffix = cleanKey.Substring(4, cleanKey.Length - 4);

            string hash = GetHash(prefix);

            if (!hash.Substring(0, suffix.Length).Equals(suffix))
            {
                return false;
            }

            licenseData.LicenseType = LicenseType.Pro;
            return true;
        }

        protected virtual bool VerifyEmail(string cleanKey, string salt, LicenseData licenseData)
        {
            string emailAddressWithSalt = licenseData.Email.ToLower() + salt;
            string hash = GetHash(emailAddressWithSalt);

            // Individual key layout: the KeyLength characters starting at index 8 of the digest of
            // the lower-cased e-mail plus salt. The length guard returns false when the digest is
            // too short for that slice.
            if (hash.Length < cleanKey.Length + 8 || hash.Substring(8, cleanKey.Length) != cleanKey)
            {
                return false;
            }

            licenseData.LicenseType = LicenseType.Pro;

            return true;
        }

        protected bool VerifyStandardEmail(string cleanKey, LicenseData licenseData)
        {
            return VerifyEmail(cleanKey, StandardSalt, licenseData);
        }

        protected bool VerifyProEmail(string cleanKey, LicenseData licenseData)
        {
            return VerifyEmail(cleanKey, ProSalt, licenseData);
        }

        protected string GetHash(string input)
        {
            byte[] inputBytes = Encoding.UTF8.GetBytes(input);

            inputBytes = algorithm.ComputeHash(inputBytes);

            // Each byte is written as lowercase hex without zero padding, so 0x0A becomes "a" and
            // the digest string is one to two characters per byte long.
            return inputBytes.Aggregate(
                string.Empty,
                (current, intByte) => current + intByte.ToString("x").ToLower());
        }

        public virtual string GenerateKey(LicenseData licenseData)
        {
            string salt = licenseData.LicenseType == LicenseType.Standard
                ? StandardSalt
                : ProSalt;

            string toBeHashed = licenseData.Email.ToLower() + salt;

            string hash = GetHash(toBeHashed);

            string cleanKey = hash.Substring(8, KeyLength);

            licenseData.Key = TextHelper.InsertSeparator(cleanKey, 4, '-');

            return licenseData.Key;
        }

        public virtual string GenerateBulkKey(LicenseData licenseData)
        {
            // Next excludes its upper bound, so the value is 1 to 32766, at most four hex digits
            // (7ffe), padded to four with leading zeros.
            int randomNumber = Randomiser.Next(1, 32767);

            string key = randomNumber.ToString("x").ToLower().PadLeft(4, '0');

            string fingerprint = GetHash(key + ProSalt).Substring(0, BulkKeyLength - 4);

            licenseData.Key = TextHelper.InsertSeparator(key.Substring(0, 4) + fingerprint, 3, '-');

            return licenseData.Key;
        }
    }
}
