using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using TorvoTor.Licensing.Core.Licenses;
using TorvoTor.Licensing.Core.Repositories;
using TorvoTor.Licensing.DataTypes;
using Xunit;

namespace TorvoTor.Licensing.Core.Tests
{
    /// <summary>
    /// The jobs of Registration, run with the real repositories under a product name of the
    /// test's own, which Dispose removes from both hives.
    /// </summary>
    public class RegistrationTests : IDisposable
    {
        private readonly TestLogger logger = new TestLogger();
        private readonly string product = "LicensingTests-" + Guid.NewGuid().ToString("N");
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly Registration registration;

        public RegistrationTests()
        {
            registration = NewRegistration(folder);
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\TorvoTor\" + product, false);
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\TorvoTor\" + product, false);
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        private Registration NewRegistration(string iniPath)
        {
            return new Registration(logger, new RegistryLicenseStorageRepository(logger, product),
                new FileLicenseStorageRepository(logger, iniPath));
        }

        /// <summary>
        /// The MD5 keys of V1 and V2 exist only for emails whose hash text is long enough, so
        /// the test takes the first such email.
        /// </summary>
        internal static LicenseData GenerateForSomeEmail(Registration registration, LicenseVersion version)
        {
            for (var i = 0; ; i++)
            {
                try
                {
                    return registration.GenerateLicense($"user{i}@example.com", LicenseType.Pro, version);
                }
                catch (ArgumentOutOfRangeException)
                {
                }
            }
        }

        private static void AssertGroups(string key, int groups, int groupLength)
        {
            var parts = key.Split('-');
            Assert.Equal(groups, parts.Length);
            Assert.All(parts, part => Assert.Equal(groupLength, part.Length));
        }

        [Fact]
        public void GenerateLicense_GivesKeysInTheirGroupingThatTheirServiceVerifies()
        {
            var v3 = registration.GenerateLicense("jane@example.com", LicenseType.Pro);
            AssertGroups(v3.Key, 7, 4);
            Assert.True(new V3LicenseService().Verify(new LicenseData { Email = "JANE@example.com", Key = v3.Key.ToUpper() }).IfLeft(false));

            var standard = registration.GenerateLicense("jane@example.com", LicenseType.Standard);
            Assert.NotEqual(v3.Key, standard.Key);
            Assert.True(new V3LicenseService().Verify(new LicenseData { Email = "jane@example.com", Key = standard.Key }).IfLeft(false));

            foreach (var version in new[] { LicenseVersion.V1, LicenseVersion.V2 })
            {
                var md5 = GenerateForSomeEmail(registration, version);
                AssertGroups(md5.Key, 6, 4);
                ILicenseService service = version == LicenseVersion.V1 ? new V1LicenseService() : (ILicenseService)new V2LicenseService();
                Assert.True(service.Verify(new LicenseData { Email = md5.Email, Key = md5.Key }).IfLeft(false));
            }

            var timed = registration.GenerateLicense("jane@example.com", LicenseType.Pro, LicenseVersion.Timed,
                new TimedLicenseProperties { ["ProductLocks"] = "2" });
            AssertGroups(timed.Key, 7, 5);
            var timedCheck = new LicenseData { Key = timed.Key };
            Assert.True(new TimedLicenseService().Verify(timedCheck).IfLeft(false));
            Assert.Equal("2", timedCheck.LicenseProperties["ProductLocks"]);

            var trial = registration.GenerateLicense("", LicenseType.Trial, LicenseVersion.Trial,
                new ExpiryProperties { Expiry = DateTime.Today.AddDays(10) });
            AssertGroups(trial.Key, 11, 2);
            var trialCheck = new LicenseData { Key = trial.Key };
            Assert.True(new TrialExtensionService().Verify(trialCheck).IfLeft(false));
            Assert.Equal(DateTime.Today.AddDays(10), ((ExpiryProperties)trialCheck.LicenseProperties).Expiry);
        }

        [Fact]
        public void GenerateLicenses_GivesBulkKeysThatTheirServiceVerifies()
        {
            var v3 = registration.GenerateLicenses(5).ToList();
            Assert.Equal(5, v3.Count);
            Assert.All(v3, license =>
            {
                AssertGroups(license.Key, 6, 3);
                var check = new LicenseData { Key = license.Key };
                Assert.True(new V3LicenseService().Verify(check).IfLeft(false));
                Assert.Equal(LicenseType.Pro, check.LicenseType);
            });

            var v1 = registration.GenerateLicenses(3, licenseVersion: LicenseVersion.V1).ToList();
            Assert.All(v1, license =>
            {
                Assert.Matches("^([0-9a-f]{3}-){5}[0-9a-f]$", license.Key);
                var check = new LicenseData { Key = license.Key };
                Assert.True(new V1LicenseService().Verify(check).IfLeft(false));
                Assert.False(new V2LicenseService().Verify(new LicenseData { Key = license.Key }).IfLeft(true));
            });

            var trials = registration.GenerateLicenses(2, licenseType: LicenseType.Trial, licenseVersion: LicenseVersion.Trial,
                properties: new ExpiryProperties { Expiry = DateTime.Today.AddDays(20) });
            Assert.All(trials, license => Assert.True(new TrialExtensionService().Verify(new LicenseData { Key = license.Key }).IfLeft(false)));
        }

        [Fact]
        public void VerifyLicense_TellsEachKindOfKeyApart()
        {
            var trial = registration.GenerateLicense("", LicenseType.Trial, LicenseVersion.Trial,
                new ExpiryProperties { Expiry = DateTime.Today.AddDays(10) });
            Assert.True(registration.VerifyLicense(new LicenseData { Key = trial.Key }));
            var installed = registration.ReadStoredTrial().IfNone(() => throw new Exception("no trial"));
            Assert.InRange(installed.WordTrialExpiry, DateTime.Today.AddDays(10).AddMinutes(58), DateTime.Today.AddDays(10).AddHours(1).AddMinutes(1));

            var timed = registration.GenerateLicense("jane@example.com", LicenseType.Pro, LicenseVersion.Timed,
                new TimedLicenseProperties { ["ProductLocks"] = "2" });
            var timedCheck = new LicenseData { Email = "jane@example.com", Key = timed.Key };
            Assert.True(registration.VerifyLicense(timedCheck));
            Assert.Equal(LicenseVersion.Subscriptions, timedCheck.LicenseVersion);
            Assert.Equal(ProductLocks.PowerPoint, timedCheck.GetProductLocks());

            foreach (var version in new[] { LicenseVersion.V3, LicenseVersion.V2, LicenseVersion.V1 })
            {
                var license = GenerateForSomeEmail(registration, version);
                var check = new LicenseData { Email = license.Email, Key = license.Key };
                Assert.False(registration.VerifyLicense(check));
                Assert.Equal(version, check.LicenseVersion);
            }

            var wrong = new LicenseData { Email = "jane@example.com", Key = "abcd-efgh-ijkl-mnop-qrst-uvwx-yz01" };
            Assert.False(registration.VerifyLicense(wrong));
            Assert.Equal(LicenseVersion.Invalid, wrong.LicenseVersion);
        }

        [Fact]
        public void InstallLicense_IsReadBackFromTheRegistryAndDeleted()
        {
            var license = registration.GenerateLicense("jane@example.com", LicenseType.Pro);
            license.Name = "Jane Doe";
            registration.InstallLicense(license);
            Assert.False(registration.HitError);

            var installed = registration.ReadInstalledLicense();
            Assert.Equal(("Jane Doe", "jane@example.com", license.Key), (installed.Name, installed.Email, installed.Key));
            Assert.Equal(LicenseSource.LocalMachine, registration.StoredLicenseSource);

            var stored = registration.ReadStoredLicense();
            Assert.Equal(license.Key, stored.Key);
            Assert.Equal(LicenseSource.LocalMachine, registration.StoredLicenseSource);

            registration.DeleteStoredLicense();
            Assert.Null(registration.ReadInstalledLicense());
            Assert.Null(registration.ReadStoredLicense());

            registration.InstallLicense(new LicenseData { Email = "jane@example.com", Key = license.Key });
            Assert.True(registration.HitError);
        }

        [Fact]
        public void InstallLicenseAsIni_IsReadBackFromTheFileInTheLicenseesFolder()
        {
            var license = registration.GenerateLicense("jane@example.com", LicenseType.Pro);
            license.Name = "Jane Doe";
            NewRegistration(folder + Path.DirectorySeparatorChar).InstallLicenseAsIni(license);

            var reader = NewRegistration(Path.Combine(folder, "Jane Doe"));
            var stored = reader.ReadStoredLicense();

            Assert.Equal(("Jane Doe", "jane@example.com"), (stored.Name, stored.Email));
            Assert.Equal(license.Key.Replace("-", ""), stored.Key);
            Assert.Equal(LicenseSource.UserRoot, reader.StoredLicenseSource);
            Assert.False(reader.VerifyLicense(stored));
            Assert.Equal(LicenseVersion.V3, stored.LicenseVersion);
        }

        [Fact]
        public void Trials_AreInstalledReadAndDeleted()
        {
            Assert.True(registration.ReadStoredTrial().IsNone);

            Assert.True(registration.InstallTrial().IsRight);
            var word = registration.ReadStoredTrial().IfNone(() => throw new Exception("no trial"));
            Assert.InRange((word.WordTrialExpiry - DateTime.Now.AddDays(14)).TotalSeconds, -5, 1);
            Assert.True(word.PowerPointTrialExpiry.IsNone);

            Assert.True(registration.InstallPowerPointTrial(3600).IsRight);
            var both = registration.ReadStoredTrial().IfNone(() => throw new Exception("no trial"));
            Assert.Equal(word.WordTrialExpiry, both.WordTrialExpiry);
            var powerPoint = both.PowerPointTrialExpiry.IfNone(DateTime.MinValue);
            Assert.InRange((powerPoint - DateTime.Now.AddHours(1)).TotalSeconds, -5, 1);

            registration.DeleteTrial();
            Assert.True(registration.ReadStoredTrial().IsNone);
        }
    }
}
