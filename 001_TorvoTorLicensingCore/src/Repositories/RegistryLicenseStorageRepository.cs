/*
 * Keeps licence values (Name, Email, Key) and trial expiry values in the Windows registry, turning
 * registry failures into empty results or false instead of exceptions. A licence read stops at the
 * first location with a non-empty Key. A licence write goes machine-wide only when a licence key
 * already lives there; otherwise it goes per-user. Trial writes and updates read the existing
 * trial, merge the new expiry date into it with With, and write through
 * TrialExpiryRepositoryHelper. The static Impl methods take their readers and writers as
 * delegates, so their branching runs without touching the registry.
 */
using System;
using TorvoTor.Licensing.Core.Helpers;
using TorvoTor.Licensing.DataTypes;
using TorvoTor.Licensing.DataTypes.Helpers;
using TorvoTor.Logging;
using LanguageExt;
using Microsoft.Win32;
using static LanguageExt.Prelude;

namespace TorvoTor.Licensing.Core.Repositories
{
  /// <summary>
  /// Stores licence and trial values under Software\TorvoTor\&lt;product&gt;, looking in the
  /// machine-wide hive before the per-user one and in the 32-bit view before the 64-bit view.
  /// </summary>
  public class RegistryLicenseStorageRepository : ILicenseStorageRepository
  {
    private readonly ILoggerService _logger;
    private readonly string _registryPath;

    public RegistryLicenseStorageRepository(ILoggerService logger, string productName)
    {
      _logger = logger ?? throw new ArgumentNullException(nameof(logger));
      // The path is relative; it is later opened under whichever hive and view a method picks, so
      // every location shares the same subkey name.
      _registryPath = $@"Software\{"TorvoTor"}\{productName ?? "Unknown"}";
    }

    /// <summary>
    /// Each access calls CreateSubKey, which creates the key if absent and returns a new writable
    /// handle in the process's default view; it throws when the process lacks write rights there.
    /// </summary>
    public RegistryKey LocalMachineRegistryKey => Registry.LocalMachine.CreateSubKey(_registryPath);

    public RegistryKey CurrentUserRegistryKey => Registry.CurrentUser.CreateSubKey(_registryPath);
    /// <summary>
    /// A location counts as found only by its Key, so a stored Name or Email alone does not stop
    /// the search. Only the presence of the key is logged, never its value.
    /// </summary>
    public LicenseData ReadLicense()
    {
      var licenceData = ReadLicenseCheckRestrictedRegView();

      if (string.IsNullOrEmpty(licenceData.Key))
      {
        licenceData = ReadLicenseCheckReadOnlyRegView();
      }

      _logger.LogInfo($"Reading name {licenceData.Name} from {_registryPath}");
      _logger.LogInfo($"Reading email {licenceData.Email} from {_registryPath}");
      _logger.LogInfo($"Reading key {(string.IsNullOrEmpty(licenceData.Key) ? "(none)" : "(set)")} from {_registryPath}");

      return licenceData;
    }

    private LicenseData ReadLicenseCheckRestrictedRegView()
    {
      var licenceData = ReadLicense(RegistryHive.LocalMachine, RegistryView.Registry32);

      if (string.IsNullOrEmpty(licenceData.Key))
      {
        licenceData = ReadLicense(RegistryHive.LocalMachine, RegistryView.Registry64);
      }

      return licenceData;
    }

    private LicenseData ReadLicenseCheckReadOnlyRegView()
    {
      var licenceData = ReadLicense(RegistryHive.CurrentUser, RegistryView.Registry32);

      if (string.IsNullOrEmpty(licenceData.Key))
      {
        licenceData = ReadLicense(RegistryHive.CurrentUser, RegistryView.Registry64);
      }

      return licenceData;
    }

    /// <summary>
    /// Opening the hive through an explicit view makes both 32-bit and 64-bit locations reachable
    /// whatever the process bitness. Any exception, such as denied access, yields an empty
    /// LicenseData so the caller moves on to the next location.
    /// </summary>
    private LicenseData ReadLicense(RegistryHive registryHive, RegistryView registryView)
    {
      try
      {
        using (RegistryKey baseKey = RegistryKey.OpenBaseKey(registryHive, registryView))
        using (var key = baseKey.OpenSubKey(_registryPath))
        {
          return ReadLicense(key);
        }
      }
      catch
      {
        return new LicenseData();
      }
    }

    /// <summary>
    /// Missing values come back as empty strings because Convert.ToString(null) returns
    /// string.Empty; a null key (subkey absent) gives a default LicenseData.
    /// </summary>
    private static LicenseData ReadLicense(RegistryKey key)
    {
      if (key == null)
      {
        return new LicenseData();
      }

      return new LicenseData
      {
        Name = Convert.ToString(key.GetValue(nameof(LicenseData.Name))),
        Email = Convert.ToString(key.GetValue(nameof(LicenseData.Email))),
        Key = Convert.ToString(key.GetValue(nameof(LicenseData.Key)))
      };
    }

    /// <summary>
    /// The hive returned alongside the trial is dropped here; UpdateTrial uses it. A result equal
    /// to TrialExpiryData.Empty maps to None, which includes the case where every read failed.
    /// </summary>
    public Option<TrialExpiryData> ReadTrial()
    {
      var (trial, _) = ReadTrialCheckRestrictedRegView();

      if (trial == TrialExpiryData.Empty) return None;

      return Some(trial);
    }

    /// <summary>
    /// The choice rests on the Word trial only. If neither machine-wide view has one, the per-user
    /// result is returned tagged CurrentUser, even when it is empty too, so an update then targets
    /// the per-user hive. Example: the HKLM 64-bit view holds a Word date, so the result is (that
    /// data, LocalMachine).
    /// </summary>
    private (TrialExpiryData TrialExpiryData, RegistryHive RegistryHive) ReadTrialCheckRestrictedRegView()
    {
      var registryHive = RegistryHive.LocalMachine;
      var trialExpiryData = ReadTrialCheckRestrictedRegView32();

      if (trialExpiryData.IsWordTrialMissing())
      {
        registryHive = RegistryHive.CurrentUser;
        trialExpiryData = ReadTrialCheckRestrictedRegView64();
      }

      return (trialExpiryData, registryHive);
    }

    private TrialExpiryData ReadTrialCheckRestrictedRegView32()
    {
      var trialExpiryData = ReadTrial(RegistryHive.LocalMachine, RegistryView.Registry32);

      if (trialExpiryData.IsWordTrialMissing())
      {
        trialExpiryData = ReadTrial(RegistryHive.LocalMachine, RegistryView.Registry64);
      }

      return trialExpiryData;
    }

    private TrialExpiryData ReadTrialCheckRestrictedRegView64()
    {
      var trialExpiryData = ReadTrial(RegistryHive.CurrentUser, RegistryView.Registry32);

      if (trialExpiryData.IsWordTrialMissing())
      {
        trialExpiryData = ReadTrial(RegistryHive.CurrentUser, RegistryView.Registry64);
      }

      return trialExpiryData;
    }

    /// <summary>
    /// The helper gets local functions over the open key rather than the key itself. Both close
    /// over key, which is null when the subkey is absent, and KeyDoesNotExist lets the helper
    /// detect that. Exceptions, including any raised inside the helper, become
    /// TrialExpiryData.Empty.
    /// </summary>
    private TrialExpiryData ReadTrial(RegistryHive registryHive, RegistryView registryView)
    {
      try
      {
        using (var baseKey = RegistryKey.OpenBaseKey(registryHive, registryView))
        using (var key = baseKey.OpenSubKey(_registryPath))
        {
          object ReadValueOrThrow(string valueName) => key.GetValue(valueName);
          bool KeyDoesNotExist() => key == null;

          return TrialExpiryRepositoryHelper.Read(_logger, ReadValueOrThrow, KeyDoesNotExist);
        }
      }
      catch
      {
        return TrialExpiryData.Empty;
      }
    }

    /// <summary>
    /// HKLM is read only to choose the target. Writing there happens just when a non-empty Key
    /// already exists machine-wide, so an existing machine licence is replaced in place; otherwise,
    /// or if that write fails, the licence goes to the per-user hive. Incomplete input returns
    /// false before anything is written.
    /// </summary>
    public bool WriteLicense(LicenseData licenseData)
    {
      var licenseInstalled = false;

      var licenseOnLocalMachine = ReadLicenseCheckRestrictedRegView();

      if (AnyPropertiesMissing(licenseData)) return false;

      if (!string.IsNullOrEmpty(licenseOnLocalMachine.Key))
      {
        licenseInstalled = WriteLicense(Registry.LocalMachine, licenseData);
      }

      if (!licenseInstalled)
      {
        licenseInstalled = WriteLicense(Registry.CurrentUser, licenseData);
      }

      return licenseInstalled;
    }

    /// <summary>
    /// CreateSubKey opens or creates the path with write access. Failures such as missing rights
    /// are logged at debug level and reported as false, so WriteLicense can fall back to the next
    /// root.
    /// </summary>
    private bool WriteLicense(RegistryKey rootKey, LicenseData licenseData)
    {
      try
      {
        var key = rootKey.CreateSubKey(_registryPath);

        if (key == null)
        {
          return false;
        }

        key.SetValue(nameof(LicenseData.Name), licenseData.Name);
        key.SetValue(nameof(LicenseData.Email), licenseData.Email);
        key.SetValue(nameof(LicenseData.Key), licenseData.Key);
        return true;
      }
      catch (Exception x)
      {
        _logger.LogDebug("Could not write the license to the registry");
        _logger.LogDebug(x);
        return false;
      }
    }

    /// <summary>
    /// Only null counts as missing; empty strings pass and are stored as empty values.
    /// </summary>
    private static bool AnyPropertiesMissing(LicenseData licenceData)
    {
      return licenceData == null || 
              licenceData.Name == null ||
              licenceData.Email == null || 
              licenceData.Key == null;
    }

    /// <summary>
    /// The machine-wide reader passed here checks only the two HKLM views, not the per-user hive.
    /// </summary>
    public bool WriteTrial(ApplicationTrialExpiry applicationTrialExpiry)
    {
      return WriteTrialImpl(WriteTrialToLocalMachineRegistry, WriteTrialToCurrentUserRegistry, ReadTrialCheckRestrictedRegView32, applicationTrialExpiry);
    }

    /// <summary>
    /// Only WordOnly is handled; any other ApplicationTrialExpiry returns false without writing,
    /// and a DateTime.MinValue date also returns false. Example: HKLM has no Word trial, so the
    /// date is merged into what was read and written there. If HKLM already has one, or the HKLM
    /// write fails, the same merge goes to the per-user writer. The per-user data is built from the
    /// HKLM read, so other fields found machine-wide carry over.
    /// </summary>
    public static bool WriteTrialImpl(Func<TrialExpiryData, bool> localMachineWriteTrialValues, Func<TrialExpiryData, bool> currentUserWriteTrialValues, Func<TrialExpiryData> readTrialFromLocalMachineRegistry, ApplicationTrialExpiry applicationTrialExpiry)
    {
      if (applicationTrialExpiry is WordOnly wordOnly)
      {
        var wordTrialExpiryDate = wordOnly.WordTrialExpiryDate;

        var written = false;

        var data = readTrialFromLocalMachineRegistry();

        if (data.IsWordTrialMissing() && wordTrialExpiryDate != DateTime.MinValue)
        {
          data = data.With(wordTrialExpiryDate);
          written = localMachineWriteTrialValues(data);
        }

        if (!written && wordTrialExpiryDate != DateTime.MinValue)
        {
          data = data.With(wordTrialExpiryDate);
          written = currentUserWriteTrialValues(data);
        }

        return written;
      }

      return false;
    }

    /// <summary>
    /// The reader probes all four locations and reports the hive where the trial was found, so the
    /// update lands where a later read looks first.
    /// </summary>
    public bool UpdateTrial(ApplicationTrialExpiry applicationTrialExpiry)
    {
      return UpdateTrialImpl(WriteTrialToLocalMachineRegistry2, WriteTrialToCurrentUserRegistry2, ReadTrialCheckRestrictedRegView, applicationTrialExpiry);
    }

    /// <summary>
    /// The writer is chosen from the hive before the request subtype is examined, so a hive other
    /// than the two handled throws NotImplementedException even for a request that would otherwise
    /// return false. Unrecognised subtypes return false.
    /// </summary>
    public static bool UpdateTrialImpl(Func<TrialExpiryData, bool> localMachineWriteTrialValues,
      Func<TrialExpiryData, bool> currentUserWriteTrialValues, Func<(TrialExpiryData trial, RegistryHive registryHive)> readTrialFromAllLocations, ApplicationTrialExpiry applicationTrialExpiry)
    {
      var (data, registryHive) = readTrialFromAllLocations();

      Func<TrialExpiryData, bool> writeTrialValuesFunc = registryHive switch
      {
        RegistryHive.CurrentUser => currentUserWriteTrialValues,
        RegistryHive.LocalMachine => localMachineWriteTrialValues,
        _ => throw new NotImplementedException()
      };

      return applicationTrialExpiry switch
      {
        WordOnly wordOnly => UpdateWord(writeTrialValuesFunc, data, wordOnly),
        PowerPointOnly powerPointOnly => UpdatePowerPoint(writeTrialValuesFunc, data, powerPointOnly),
        WordAndPowerPoint wordAndPowerPoint => UpdateBoth(writeTrialValuesFunc, data, wordAndPowerPoint),
        _ => false
      };


    }

    /// <summary>
    /// With replaces only the Word date; the other fields read from the registry are kept.
    /// </summary>
    private static bool UpdateWord(Func<TrialExpiryData, bool> writeTrialValuesFunc, TrialExpiryData data, WordOnly wordOnly)
    {
      if (wordOnly.WordTrialExpiryDate != DateTime.MinValue)
      {
        data = data.With(wordOnly.WordTrialExpiryDate);
        return writeTrialValuesFunc(data);
      }

      return false;
    }
    
    /// <summary>
    /// The named argument sets only the PowerPoint date, leaving the Word date as it was read.
    /// </summary>
    private static bool UpdatePowerPoint(Func<TrialExpiryData, bool> writeTrialValuesFunc, TrialExpiryData data, PowerPointOnly powerPointOnly)
    {
      if (powerPointOnly.PowerPointTrialExpiryDate != DateTime.MinValue)
      {
        data = data.With(powerPointTrialExpiry: powerPointOnly.PowerPointTrialExpiryDate);
        return writeTrialValuesFunc(data);
      }
      return false;      
    }

    /// <summary>
    /// Both dates must be real: if either is DateTime.MinValue nothing is written, even when the
    /// other is valid.
    /// </summary>
    private static bool UpdateBoth(Func<TrialExpiryData, bool> writeTrialValuesFunc, TrialExpiryData data, WordAndPowerPoint wordAndPowerPoint)
    {
      if (wordAndPowerPoint.WordTrialExpiryDate != DateTime.MinValue && wordAndPowerPoint.PowerPointTrialExpiryDate != DateTime.MinValue)
      {
        data = data.With(wordAndPowerPoint.WordTrialExpiryDate, wordAndPowerPoint.PowerPointTrialExpiryDate);
        return writeTrialValuesFunc(data);
      }
      return false;
    }

    /// <summary>
    /// Each hive runs in its own try block, so a failure in the per-user hive does not stop the
    /// machine-wide delete.
    /// </summary>
    public void DeleteLicense()
    {
      DeleteLicense(Registry.CurrentUser);
      DeleteLicense(Registry.LocalMachine);
    }

    /// <summary>
    /// OpenSubKey opens read-only and never creates, so it only tests whether the key exists.
    /// CreateSubKey then reopens the existing key writable, which DeleteValue needs. An exception
    /// from any step is logged at debug level and ends work on this hive.
    /// </summary>
    private void DeleteLicense(RegistryKey rootKey)
    {
      try
      {
        var key = rootKey.OpenSubKey(_registryPath);

        if (key == null)
        {
          //there's no license here, nothing to do
          return;
        }

        key = rootKey.CreateSubKey(_registryPath);
        if (key != null)
        {
          key.DeleteValue(nameof(LicenseData.Name));
          key.DeleteValue(nameof(LicenseData.Email));
          key.DeleteValue(nameof(LicenseData.Key));
        }
      }
      catch (Exception x)
      {
        _logger.LogDebug(x);
      }
    }

    /// <summary>
    /// Only the trial values are removed; the subkey itself and any licence values stay.
    /// </summary>
    public void DeleteTrial()
    {
      DeleteTrial(Registry.LocalMachine);
      DeleteTrial(Registry.CurrentUser);
    }

    /// <summary>
    /// Uses the same read-only existence check and writable reopen as the licence delete. The Word
    /// value name comes from WordTrialExpiry.RegistryKeyName, while PowerPoint uses the property
    /// name.
    /// </summary>
    private void DeleteTrial(RegistryKey rootKey)
    {
      try
      {
        var key = rootKey.OpenSubKey(_registryPath);

        if (key == null)
        {
          //there's no trial here, nothing to do
          return;
        }

        key = rootKey.CreateSubKey(_registryPath);

        if (key != null)
        {
          key.DeleteValue(WordTrialExpiry.RegistryKeyName);
          key.DeleteValue(nameof(ApplicationTrialExpiry.PowerPointTrialExpiryDate));
        }
      }
      catch (Exception x)
      {
        _logger.LogDebug(x);
      }
    }

    /// <summary>
    /// Every SetValue and KeyDoesNotExist call reads LocalMachineRegistryKey again, so each one
    /// calls CreateSubKey afresh. KeyDoesNotExist is therefore true only if CreateSubKey returns
    /// null; a missing key is created rather than reported. Writes use the default view, whereas
    /// reads probe both views.
    /// </summary>
    private bool WriteTrialToLocalMachineRegistry(TrialExpiryData data)
    {
      return
        TrialExpiryRepositoryHelper.Write(_logger, SetValue, KeyDoesNotExist, data);

      void SetValue(string key, object value)
      {
        LocalMachineRegistryKey.SetValue(key, value);
      }

      bool KeyDoesNotExist()
      {
        return LocalMachineRegistryKey == null;
      }
    }

    /// <summary>
    /// Per-user counterpart that WriteTrial uses as its fallback, with the same fresh handle on
    /// each call.
    /// </summary>
    private bool WriteTrialToCurrentUserRegistry(TrialExpiryData data)
    {
      return
        TrialExpiryRepositoryHelper.Write(_logger, (key, value) =>
        {
          CurrentUserRegistryKey.SetValue(key, value);
        }, () => CurrentUserRegistryKey == null, data);
    }

    /// <summary>
    /// Used by UpdateTrial for a trial found machine-wide; it writes the same way as
    /// WriteTrialToLocalMachineRegistry.
    /// </summary>
    private bool WriteTrialToLocalMachineRegistry2(TrialExpiryData data)
    {
      return
        TrialExpiryRepositoryHelper.Write(_logger, (key, value) =>
        {
          LocalMachineRegistryKey.SetValue(key, value);
        }, () => LocalMachineRegistryKey == null, data);
    }
    
    /// <summary>
    /// Used by UpdateTrial when the trial was read from the per-user hive, or was tagged
    /// CurrentUser because no machine-wide Word trial existed.
    /// </summary>
    private bool WriteTrialToCurrentUserRegistry2(TrialExpiryData data)
    {
      return
        TrialExpiryRepositoryHelper.Write(_logger, (key, value) =>
        {
          CurrentUserRegistryKey.SetValue(key, value);
        }, () => CurrentUserRegistryKey == null, data);
    }
  }
}
