using System;
using TorvoTor.Licensing.Core;
using TorvoTor.Licensing.Core.Repositories;
using TorvoTor.Licensing.DataTypes;
using TorvoTor.Logging;

namespace LicensingExample
{
    /// <summary>
    /// Generates a V3 key for the email given, verifies it, installs it in the registry, reads it
    /// back, then installs a 14-day trial and reads that back.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: LicensingExample <email> [name]");
                return 1;
            }

            var logger = new ConsoleLogger();
            var registration = new Registration(logger,
                new RegistryLicenseStorageRepository(logger, "LicensingExample"),
                new FileLicenseStorageRepository(logger));

            var license = registration.GenerateLicense(args[0], LicenseType.Pro);
            license.Name = args.Length > 1 ? args[1] : args[0];
            Console.WriteLine($"Key: {license.Key}");

            // VerifyLicense answers true only for trial-extension and timed keys; for a V3 key it
            // leaves the version it recognised on the licence.
            var check = new LicenseData { Email = license.Email, Key = license.Key };
            registration.VerifyLicense(check);
            Console.WriteLine($"Verified as: {check.LicenseVersion}");

            registration.InstallLicense(license);
            var installed = registration.ReadInstalledLicense();
            Console.WriteLine($"Installed: {installed?.Name} <{installed?.Email}> {installed?.Key} ({registration.StoredLicenseSource})");

            registration.InstallTrial().Match(
                Right: _ => Console.WriteLine("Trial installed"),
                Left: error => Console.WriteLine(error));
            registration.ReadStoredTrial().Match(
                Some: trial => Console.WriteLine($"Trial ends: {trial.WordTrialExpiry}"),
                None: () => Console.WriteLine("No trial stored"));

            return registration.HitError ? 1 : 0;
        }

        private sealed class ConsoleLogger : ILoggerService
        {
            public void LogDebug(Exception exception) => Console.Error.WriteLine(exception.Message);
            public void LogDebug(string message) => Console.Error.WriteLine(message);
            public void LogInfo(string message) { }
            public void LogWarning(Exception exception) { }
            public void LogError(Exception exception) => Console.Error.WriteLine(exception.Message);
            public void LogCritical(Exception exception) => Console.Error.WriteLine(exception.Message);
        }
    }
}
