using TorvoTor.Licensing.Core.Models;
using TorvoTor.Licensing.DataTypes;
using LanguageExt;
using static LanguageExt.Prelude;

namespace TorvoTor.Licensing.Core.Extensions
{
  public static class LicenseModelExtensions
  {
    public static bool DoesNotHavePowerPointProductLock(this ILicenseModel licenseModel)
    {
      return licenseModel == null || !licenseModel.CurrentLicense.GetProductLocks().HasFlag(ProductLocks.PowerPoint);
    }

    public static bool HasPowerPointProductLock(this ILicenseModel licenseModel)
    {
      return licenseModel != null && licenseModel.CurrentLicense.GetProductLocks().HasFlag(ProductLocks.PowerPoint);
    }

    public static bool IsPowerPointTrialNullOrEmpty(this ILicenseModel licenseModel)
    {
      return licenseModel == null || licenseModel.Trial == null
             ? true
             : licenseModel.Trial.PowerPointTrialExpiry.IsNone;
    }
  }
}
