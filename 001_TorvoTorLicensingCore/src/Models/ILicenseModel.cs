/*
 * Holds the current licence and trial as settable state.
 */
using TorvoTor.Licensing.DataTypes;

namespace TorvoTor.Licensing.Core.Models
{
    public interface ILicenseModel
    {
        LicenseData CurrentLicense { get; set; }
        TrialExpiryData Trial { get; set; }
    }
}
