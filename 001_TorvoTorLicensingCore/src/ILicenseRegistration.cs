/*
 * Declares the contract for managing a product's licence and trial. It covers reading the stored
 * or installed licence, installing it (plainly or as INI), and deleting it. It also covers
 * reading, installing and deleting Word or PowerPoint trials, and verifying or generating licence
 * data. Trial installs report failure as a Left string. GenerateLicenses defaults to
 * LicenseType.All and V3.
 */
using System.Collections.Generic;
using LanguageExt;
using TorvoTor.Licensing.DataTypes;

namespace TorvoTor.Licensing.Core
{
  public interface ILicenseRegistration
  {
    LicenseData ReadStoredLicense();
    LicenseData ReadInstalledLicense();
    bool HitError { get; }
    string StoredLicenseSource { get; }
    void InstallLicense(LicenseData license);
    void InstallLicenseAsIni(LicenseData license);
    void DeleteStoredLicense();
    Option<TrialExpiryData> ReadStoredTrial();
    Either<string, Unit> InstallTrial(int timeSeconds = 0);
    Either<string, Unit> InstallPowerPointTrial(int timeSeconds = 0);
    void DeleteTrial();
    bool VerifyLicense(LicenseData license);
    LicenseData GenerateLicense(string email, LicenseType licenseType, LicenseVersion licenseVersion = LicenseVersion.V3,
      Dictionary<string, string> properties = null);
    IEnumerable<LicenseData> GenerateLicenses(int number, string email = "", LicenseType licenseType = LicenseType.All,
      LicenseVersion licenseVersion = LicenseVersion.V3, Dictionary<string, string> properties = null);
  }
}
