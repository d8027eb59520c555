using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LanguageExt;
using Microsoft.Win32;
using TorvoTor.Licensing.Core.Extensions;
using TorvoTor.Licensing.Core.Helpers;
using TorvoTor.Licensing.Core.Licenses;
using TorvoTor.Licensing.Core.Models;
using TorvoTor.Licensing.Core.Repositories;
using TorvoTor.Licensing.DataTypes;
using Xunit;
using static LanguageExt.Prelude;

namespace TorvoTor.Licensing.Core.Tests
{
    public class RulesTests
    {
        private readonly TestLogger logger = new TestLogger();

        private static bool Verifies(ILicenseService service, string email, string key)
        {
            return service.Verify(new LicenseData { Email = email, Key = key }).IfLeft(false);
        }

        [Fact]
        public void Keys_FailWhenTheirEmailLengthOrCharactersDiffer()
        {
            var service = new V3LicenseService();
            var key = service.GenerateKey(new LicenseData { Email = "jane@example.com", LicenseType = LicenseType.Pro });

            Assert.True(Verifies(service, "jane@example.com", key.Replace("-", "")));
            Assert.False(Verifies(service, "john@example.com", key));
            Assert.False(Verifies(service, "jane@example.com", key.Substring(0, key.Length - 1)));
            var flipped = (key[0] == 'a' ? "b" : "a") + key.Substring(1);
            Assert.False(Verifies(service, "jane@example.com", flipped));
            Assert.False(Verifies(service, "jane@example.com", ""));

            var bulk = service.GenerateBulkKey(new LicenseData());
            Assert.False(Verifies(service, "", (bulk[0] == 'f' ? "e" : "f") + bulk.Substring(1)));
        }

        [Fact]
        public void TrialExtensionKeys_HoldTheirExpiryWithinSixtyDays()
        {
            var service = new TrialExtensionService();
            string KeyFor(DateTime expiry) => service.GenerateKey(new LicenseData { LicenseProperties = new ExpiryProperties { Expiry = expiry } });

            var license = new LicenseData { Key = KeyFor(DateTime.Today.AddDays(30)) };
            Assert.True(service.Verify(license).IfLeft(false));
            Assert.Equal(LicenseVersion.TrialExtension, license.LicenseVersion);
            Assert.Equal(LicenseType.Trial, license.LicenseType);
            Assert.InRange(service.TrialLength, 29 * 86400, 31 * 86400);

            Assert.False(service.Verify(new LicenseData { Key = KeyFor(DateTime.Today.AddDays(61)) }).IfLeft(false));
            Assert.False(service.Verify(new LicenseData { Key = KeyFor(DateTime.Today.AddDays(-1)) }).IfLeft(false));
        }

        [Fact]
        public void TimedKeys_CarryTheirPropertiesAndRefuseOtherText()
        {
            var properties = new TimedLicenseProperties();
            Assert.True(properties.FromString("ProductLocks=2;Seats=5"));
            Assert.Equal("ProductLocks=2;Seats=5", properties.ToString());
            Assert.False(new TimedLicenseProperties().FromString("not properties"));
            Assert.False(new TimedLicenseProperties().FromString(""));

            var service = new TimedLicenseService();
            var key = service.GenerateKey(new LicenseData { LicenseProperties = new TimedLicenseProperties { ["ProductLocks"] = "2" } });
            var wrong = key.Substring(0, key.Length - 1) + (key[key.Length - 1] == '0' ? "1" : "0");
            Assert.False(service.Verify(new LicenseData { Key = wrong }).IfLeft(false));
            Assert.False(Verifies(service, "", "abcde-abcde"));
        }

        [Fact]
        public void DecodeDateTime_ReadsBritishThenAmericanDatesAndDropsAZone()
        {
            var expected = new DateTime(2026, 12, 18, 10, 30, 0);
            Assert.Equal(expected, DateTimeHelper.DecodeDateTime("18/12/2026 10:30:00"));
            Assert.Equal(expected, DateTimeHelper.DecodeDateTime("12/18/2026 10:30:00 AM"));
            Assert.Equal(expected, DateTimeHelper.DecodeDateTime("18/12/2026 10:30:00 XYZ"));
            Assert.Equal(DateTime.MinValue, DateTimeHelper.DecodeDateTime("no date"));
            Assert.Equal(DateTime.MinValue, DateTimeHelper.DecodeDateTime(""));
        }

        [Fact]
        public void IniFile_KeepsItsLayoutAndSplitsTheKeyIntoThreeParts()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            try
            {
                var key = "aaaa-bbbb-cccc-dddd-eeee-ffff-0000";
                Assert.True(new FileLicenseStorageRepository(logger, folder).WriteLicense(new LicenseData { Name = "Dan", Email = "dan@example.com", Key = key }));

                var lines = File.ReadAllLines(Path.Combine(folder, "Dan", "IE_License.ini"));
                Assert.Equal(new[] { "[License]", "E\"dan@example.com", "N\"Dan", "[Timestamp]", "Part2=\"ccccddddD", "Part1=\"aaaabbbbD",
                    "[Timestamp]", "Part3=\"eeeeffff0000D", "[Done]", "[Timestamp]", "[End]" }, lines.Take(11));

                var read = new FileLicenseStorageRepository(logger, Path.Combine(folder, "Dan")).ReadLicense();
                Assert.Equal(("Dan", "dan@example.com", key.Replace("-", "")), (read.Name, read.Email, read.Key));
                Assert.Null(new FileLicenseStorageRepository(logger, folder).ReadLicense().Key);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void WriteTrialImpl_WritesTheMachineHiveOnlyWithoutAWordTrialThere()
        {
            var date = new DateTime(2027, 1, 2, 3, 4, 5);
            var written = new List<string>();
            Func<TrialExpiryData, bool> Writer(string hive, bool result) => data =>
            {
                written.Add(hive + ":" + data.WordTrialExpiry.ToString("s"));
                return result;
            };

            Assert.True(RegistryLicenseStorageRepository.WriteTrialImpl(Writer("LM", true), Writer("CU", true), () => TrialExpiryData.Empty, new WordOnly(date)));
            Assert.Equal(new[] { "LM:2027-01-02T03:04:05" }, written);

            written.Clear();
            Assert.True(RegistryLicenseStorageRepository.WriteTrialImpl(Writer("LM", false), Writer("CU", true), () => TrialExpiryData.Empty, new WordOnly(date)));
            Assert.Equal(new[] { "LM:2027-01-02T03:04:05", "CU:2027-01-02T03:04:05" }, written);

            written.Clear();
            var existing = TrialExpiryData.New(date.AddDays(-5), None);
            Assert.True(RegistryLicenseStorageRepository.WriteTrialImpl(Writer("LM", true), Writer("CU", true), () => existing, new WordOnly(date)));
            Assert.Equal(new[] { "CU:2027-01-02T03:04:05" }, written);

            written.Clear();
            Assert.False(RegistryLicenseStorageRepository.WriteTrialImpl(Writer("LM", true), Writer("CU", true), () => TrialExpiryData.Empty, new WordOnly(DateTime.MinValue)));
            Assert.False(RegistryLicenseStorageRepository.WriteTrialImpl(Writer("LM", true), Writer("CU", true), () => TrialExpiryData.Empty, new PowerPointOnly(date)));
            Assert.Empty(written);
        }

        [Fact]
        public void UpdateTrialImpl_WritesBackToTheHiveThatWasRead()
        {
            var word = new DateTime(2027, 1, 2);
            var powerPoint = new DateTime(2027, 2, 3);
            var written = new List<(string Hive, TrialExpiryData Data)>();
            Func<TrialExpiryData, bool> Writer(string hive) => data =>
            {
                written.Add((hive, data));
                return true;
            };
            var existing = TrialExpiryData.New(word, None);

            Assert.True(RegistryLicenseStorageRepository.UpdateTrialImpl(Writer("LM"), Writer("CU"), () => (existing, RegistryHive.LocalMachine), new PowerPointOnly(powerPoint)));
            Assert.True(RegistryLicenseStorageRepository.UpdateTrialImpl(Writer("LM"), Writer("CU"), () => (existing, RegistryHive.CurrentUser), new WordOnly(word.AddDays(1))));
            Assert.True(RegistryLicenseStorageRepository.UpdateTrialImpl(Writer("LM"), Writer("CU"), () => (TrialExpiryData.Empty, RegistryHive.CurrentUser), new WordAndPowerPoint(word, powerPoint)));
            Assert.Equal(new[]
            {
                ("LM", TrialExpiryData.New(word, Some(powerPoint))),
                ("CU", TrialExpiryData.New(word.AddDays(1), None)),
                ("CU", TrialExpiryData.New(word, Some(powerPoint)))
            }, written);

            Assert.False(RegistryLicenseStorageRepository.UpdateTrialImpl(Writer("LM"), Writer("CU"), () => (existing, RegistryHive.CurrentUser), new WordAndPowerPoint(word, DateTime.MinValue)));
            Assert.False(RegistryLicenseStorageRepository.UpdateTrialImpl(Writer("LM"), Writer("CU"), () => (existing, RegistryHive.CurrentUser), new PowerPointOnly(DateTime.MinValue)));
            Assert.Throws<NotImplementedException>(() => RegistryLicenseStorageRepository.UpdateTrialImpl(Writer("LM"), Writer("CU"), () => (existing, RegistryHive.Users), new WordOnly(word)));
            Assert.Equal(3, written.Count);
        }

        [Fact]
        public void WriteLicense_UpdatesTheMachineHiveWhenALicenseIsAlreadyThere()
        {
            var product = "LicensingTests-" + Guid.NewGuid().ToString("N");
            var path = @"Software\TorvoTor\" + product;
            try
            {
                Registry.LocalMachine.CreateSubKey(path).SetValue("Key", "old");
                var repository = new RegistryLicenseStorageRepository(logger, product);
                Assert.True(repository.WriteLicense(new LicenseData { Name = "Jane", Email = "jane@example.com", Key = "new" }));

                Assert.Equal("new", Registry.LocalMachine.OpenSubKey(path).GetValue("Key"));
                Assert.Null(Registry.CurrentUser.OpenSubKey(path));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(path, false);
            }
        }

        [Fact]
        public void LicenseModel_TellsItsPowerPointLockAndTrial()
        {
            var model = new LicenseModel
            {
                CurrentLicense = new LicenseData { LicenseProperties = new Dictionary<string, string> { ["ProductLocks"] = "PowerPoint" } },
                Trial = TrialExpiryData.Empty
            };
            Assert.True(model.HasPowerPointProductLock());
            Assert.False(model.DoesNotHavePowerPointProductLock());
            Assert.True(model.IsPowerPointTrialNullOrEmpty());

            model.CurrentLicense = new LicenseData();
            model.Trial = TrialExpiryData.Empty.With(powerPointTrialExpiry: DateTime.Today);
            Assert.False(model.HasPowerPointProductLock());
            Assert.True(model.DoesNotHavePowerPointProductLock());
            Assert.False(model.IsPowerPointTrialNullOrEmpty());
            Assert.True(((ILicenseModel)null).IsPowerPointTrialNullOrEmpty());

            var license = new LicenseData { Name = "Jane", Email = "jane@example.com" };
            Assert.True(license.IsNameValid() && license.IsEmailValid());
            Assert.False(new LicenseData { Email = "jane@example" }.IsEmailValid());
            Assert.False(new LicenseData { Name = "" }.IsNameValid());

            Assert.Equal(2.5, new DateTime(2027, 1, 3, 12, 0, 0).DaysUntil(new DateTime(2027, 1, 1)));
            Assert.InRange(DateTime.Now.AddDays(3).DaysUntil(), 2.99, 3.0);
        }
    }
}
