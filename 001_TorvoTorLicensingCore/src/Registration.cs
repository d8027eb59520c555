/*
 * Coordinates license and trial handling over two injected storage repositories, one for the
 * registry and one for an ini file, and creates version-specific license services on demand.
 * Reading prefers the file copy and falls back to the registry, recording which one supplied the
 * license in StoredLicenseSource. Verification tries the trial, timed, V3, V2 and V1 services in
 * that order, and a valid trial key also writes a trial expiry through the registry repository.
 * Storage failures caught here are logged and raise a shared HitError flag, which only the
 * constructor and the two trial installers set back to false.
 */
using System;
using System.Collections.Generic;
using TorvoTor.Licensing.Core.Licenses;
using TorvoTor.Licensing.DataTypes;
using TorvoTor.Logging;
using LanguageExt;
using static LanguageExt.Prelude;

namespace TorvoTor.Licensing.Core
{
    public class Registration : ILicenseRegistration
    {
        private readonly ILoggerService _LoggerService;
        private readonly ILicenseStorageRepository _registryLicenseStorageRepository;
        private readonly ILicenseStorageRepository _fileLicenseStorageRepository;
        private bool _HasHitError;
        /// <summary>
        /// Stays null until a read succeeds, and a later read that finds nothing leaves the
        /// previous value in place.
        /// </summary>
        private string _StoredLicenseSource;

        public Registration(ILoggerService logger, ILicenseStorageRepository registryRepository, ILicenseStorageRepository fileRepository)
        {
            _LoggerService = logger ?? throw new ArgumentNullException(nameof(logger));
            _registryLicenseStorageRepository = registryRepository ?? throw new ArgumentNullException(nameof(registryRepository));
            _fileLicenseStorageRepository = fileRepository ?? throw new ArgumentNullException(nameof(fileRepository));
            HasHitError(false);
        }

        public bool HitError => _HasHitError;

        private void HasHitError(bool toSet)
        {
            _HasHitError = toSet;
        }

        public string StoredLicenseSource => _StoredLicenseSource;

        private void SetStoredLicenseSource(string toSet)
        {
            _StoredLicenseSource = toSet;
        }

        /// <summary>
        /// Returns null only when neither the file nor the registry yields a license with a
        /// non-empty Name, Email and Key.
        /// </summary>
        public LicenseData ReadStoredLicense()
        {
            var license = GetLicenseFromIniFile();

            if (null == license)
            {
                return ReadInstalledLicense();
            }

            SetStoredLicenseSource(LicenseSource.UserRoot);

            return license;
        }

        public LicenseData ReadInstalledLicense()
        {
            LicenseData license = GetLicenseFromRegistry();

            if (null == license) return null;

            SetStoredLicenseSource(LicenseSource.LocalMachine);

            return license;
        }

        /// <summary>
        /// An empty LicenseData from the repository fails these checks just as null does, so both
        /// come back as null, and a read that throws also flags HitError.
        /// </summary>
        private LicenseData GetLicenseFromIniFile()
        {
            LicenseData license = null;

            try
            {
                license = _fileLicenseStorageRepository.ReadLicense();
            }
            catch (Exception e)
            {
                _LoggerService.LogDebug(e);
                HasHitError(true);
            }

            // All three fields must be non-empty, and the ?. covers the case where the read threw
            // and license stayed null.
            if (!string.IsNullOrEmpty(license?.Name))
            {
                if (!string.IsNullOrEmpty(license?.Email))
                {
                    if (!string.IsNullOrEmpty(license?.Key))
                    {
                        return license;
                    }
                }
            }

            return null;
        }

        private LicenseData GetLicenseFromRegistry()
        {
            LicenseData license = null;

            try
            {
                license = _registryLicenseStorageRepository.ReadLicense();
            }
            catch (Exception e)
            {
                _LoggerService.LogDebug(e);
                HasHitError(true);
            }

            if (!string.IsNullOrEmpty(license?.Name))
            {
                if (!string.IsNullOrEmpty(license?.Email))
                {
                    if (!string.IsNullOrEmpty(license?.Key))
                    {
                        return license;
                    }
                }
            }

            return null;
        }

        public void InstallLicense(LicenseData license)
        {
            // A false return from the repository only raises HitError, and nothing is thrown or
            // returned to the caller.
            if (!_registryLicenseStorageRepository.WriteLicense(license))
            {
                HasHitError(true);
            }
        }

        public void InstallLicenseAsIni(LicenseData license)
        {
            // Exceptions thrown by the file write are not caught here and reach the caller.
            if (!_fileLicenseStorageRepository.WriteLicense(license))
            {
                HasHitError(true);
            }
        }

        public void DeleteStoredLicense()
        {
            // Only the registry copy is removed, so a license in the ini file remains and
            // ReadStoredLicense still finds it.
            _registryLicenseStorageRepository.DeleteLicense();
        }

        /// <summary>
        /// Each helper swallows its own exceptions and returns false, so the chain moves on to the
        /// next version. Only a trial or timed match returns true. A V3, V2 or V1 match returns
        /// false and leaves LicenseVersion untouched, while no match sets it to Invalid.
        /// </summary>
        public bool VerifyLicense(LicenseData license)
        {
            try
            {
                if (VerifyTrialLicense(license))
                {
                    return true;
                }

                if (VerifyTimedLicense(license))
                {
                    return true;
                }

                if (VerifyLicenseV3(license))
                {
                    return false;
                }

                if (VerifyLicenseV2(license))
                {
                    return false;
                }

                if (VerifyLicenseV1(license))
                {
                    return false;
                }

                license.LicenseVersion = LicenseVersion.Invalid;

                return false;
            }
            catch (Exception e)
            {
                _LoggerService.LogError(e);
            }

            license.LicenseVersion = LicenseVersion.Invalid;

            return false;
        }

        private bool VerifyLicenseV1(LicenseData license)
        {
            var result = false;

            try
            {
                var v1 = new V1LicenseService().Verify(license);

                // IfLeft with a throwing lambda turns a Left result into an exception, which the
                // catch logs as a warning so the method returns false; a Right value becomes the
                // result as is.
                result = v1.IfLeft((e) => throw e);
            }
            catch (Exception e)
            {
                _LoggerService.LogWarning(e);
            }

            return result;
        }

        private bool VerifyLicenseV2(LicenseData license)
        {
            var result = false;

            try
            {
                var v2 = new V2LicenseService().Verify(license);

                result = v2.IfLeft((e) => throw e);
            }
            catch (Exception e)
            {
                _LoggerService.LogWarning(e);
            }

            return result;
        }

        private bool VerifyLicenseV3(LicenseData license)
        {
            var result = false;

            try
            {
                var v3 = new V3LicenseService().Verify(license);

                result = v3.IfLeft((e) => throw e);
            }
            catch (Exception e)
            {
                _LoggerService.LogWarning(e);
            }

            return result;
        }

        private bool VerifyTimedLicense(LicenseData license)
        {
            var result = false;

            try
            {
                var timedLicense = new TimedLicenseService().Verify(license);

                result = timedLicense.IfLeft((e) => throw e);
            }
            catch (Exception e)
            {
                _LoggerService.LogWarning(e);
            }

            return result;
        }

        private bool VerifyTrialLicense(LicenseData license)
        {
            var result = false;

            try
            {
                var trialLicense = new TrialExtensionService();

                var resTrialLicense = trialLicense.Verify(license);

                // A valid trial key also writes a new trial expiry of TrialLength seconds, or 14
                // days when that is 0. The Either from InstallTrial is ignored, so result stays
                // true even if that write failed, and only HitError shows the failure.
                resTrialLicense.Match(
                        Right: (isValid) =>
                        {
                            if (isValid)
                            {
                                InstallTrial(trialLicense.TrialLength);
                                result = true;
                                return;
                            }

                            result = false;
                        },
                        Left: (e) => throw e
                    );
            }
            catch (Exception e)
            {
                _LoggerService.LogWarning(e);
            }

            return result;
        }

        /// <summary>
        /// Trials are read from the registry only, and a read that throws becomes None and flags
        /// HitError.
        /// </summary>
        public Option<TrialExpiryData> ReadStoredTrial()
        {
            try
            {
                return _registryLicenseStorageRepository.ReadTrial();
            }
            catch (Exception e)
            {
                _LoggerService.LogDebug(e);
                HasHitError(true);
                return None;
            }
        }

        public Either<string, Unit> InstallTrial(int timeSeconds = 0)
        {
            // Example: timeSeconds 3600 sets the expiry one hour after the local now, while 0
            // gives fourteen days.
            var trialTo = timeSeconds == 0 ? DateTime.Now.AddDays(14) : DateTime.Now.AddSeconds(timeSeconds);

            // HitError is overwritten with this write's outcome, so a success here clears an
            // earlier failure.
            HasHitError(!_registryLicenseStorageRepository.WriteTrial(ApplicationTrialExpiryCon.WordOnly(trialTo)));

            return !HitError ? (Either<string, Unit>)Unit.Default : Left("Failed to write the trial data");
        }

        public Either<string, Unit> InstallPowerPointTrial(int timeSeconds = 0)
        {
            var trialTo = timeSeconds == 0 ? DateTime.Now.AddDays(14) : DateTime.Now.AddSeconds(timeSeconds);

            // Unlike InstallTrial, this goes through UpdateTrial with a PowerPoint-only expiry
            // rather than WriteTrial with a Word-only one.
            HasHitError(!_registryLicenseStorageRepository.UpdateTrial(ApplicationTrialExpiryCon.PowerPointOnly(trialTo)));

            return !HitError ? (Either<string, Unit>)Unit.Default : Left("Failed to write the trial data");
        }

        public void DeleteTrial()
        {
            _registryLicenseStorageRepository.DeleteTrial();
        }

        /// <summary>
        /// Name is left unset, and the read-back checks in this class require a non-empty Name, so
        /// a caller who stores the result must fill it in.
        /// </summary>
        public LicenseData GenerateLicense(string email, LicenseType licenseType, LicenseVersion licenseVersion = LicenseVersion.V3, Dictionary<string, string> properties = null)
        {
            var data = new LicenseData
            {
                Email = email,
                LicenseType = licenseType,
                LicenseVersion = licenseVersion,
                LicenseProperties = properties
            };

            var service = GetLicenseService(licenseVersion);

            data.Key = service.GenerateKey(data);

            return data;
        }

        /// <summary>
        /// Invalid and any other value not listed fall through to the V3 service.
        /// </summary>
        private ILicenseService GetLicenseService(LicenseVersion licenseVersion)
        {
            switch (licenseVersion)
            {
                case LicenseVersion.V1:
                    return new V1LicenseService();
                case LicenseVersion.V2:
                    return new V2LicenseService();
                case LicenseVersion.Timed:
                    return new TimedLicenseService();
                case LicenseVersion.Trial:
                    return new TrialExtensionService();
                default:
                    return new V3LicenseService();
            }
        }

        /// <summary>
        /// A count of zero or less yields an empty list. Every item shares the same properties
        /// dictionary and gets no LicenseVersion, and a new service instance is created for each
        /// item. Nothing here assigns Key, so each item carries only what GenerateBulkKey sets on
        /// it.
        /// </summary>
        public IEnumerable<LicenseData> GenerateLicenses(
            int count,
            string email = "",
            LicenseType licenseType = LicenseType.Default,
            LicenseVersion licenseVersion = LicenseVersion.V3,
            Dictionary<string, string> properties = null)
        {
            var data = new List<LicenseData>();
            for (var i = 0; i < count; i++)
            {
                var item = new LicenseData
                {
                    Email = email,
                    LicenseType = licenseType,
                    LicenseProperties = properties
                };

                GetLicenseService(licenseVersion).GenerateBulkKey(item);

                data.Add(item);
            }

            return data;
        }
    }
}
