/*
 * Declares verification of licence data, which returns a Left exception on failure, and generation
 * of single or bulk keys from it.
 */
using LanguageExt;
using TorvoTor.Licensing.DataTypes;
using System;

namespace TorvoTor.Licensing.Core
{
    public interface ILicenseService
    {
        Either<Exception, bool> Verify(LicenseData licenseData);
        string GenerateKey(LicenseData licenseData);
        string GenerateBulkKey(LicenseData licenseData);
    }
}
