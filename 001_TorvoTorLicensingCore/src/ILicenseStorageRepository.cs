/*
 * Declares storage for one licence and one trial: reads (ReadTrial yields an Option), writes and
 * trial updates that return success flags, and deletes.
 */
using TorvoTor.Licensing.DataTypes;
using LanguageExt;

namespace TorvoTor.Licensing.Core
{
  public interface ILicenseStorageRepository
  {
    LicenseData ReadLicense();
    Option<TrialExpiryData> ReadTrial();
    bool WriteLicense(LicenseData license);
    bool WriteTrial(ApplicationTrialExpiry applicationTrialExpiry);
    bool UpdateTrial(ApplicationTrialExpiry applicationTrialExpiry);
    void DeleteLicense();
    void DeleteTrial();
  }
}
