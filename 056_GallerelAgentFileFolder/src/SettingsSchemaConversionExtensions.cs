using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.FileFolder.Settings;
using Gallerel.Agent.FileFolder.Settings.Configurations;
using Gallerel.Agent.FileFolder.Settings.LegacySettings;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.FileFolder;

/// <summary>
/// Converts a legacy <c>LegacySettingsModel</c> (the old <c>Settings.json</c> schema)
/// to the target schema version <c>3.0.1</c>.
/// </summary>
/// <remarks>
/// <para>
/// These methods do not touch the file system; reading, writing and backing up the file on disk
/// is left to the caller. This keeps the transformation logic easy to unit test.
/// </para>
/// </remarks>
public static class SettingsSchemaConversionExtensions
{
    // Encrypted values in legacy configurations are bound to the specific machine AND user. When a
    // migrated settings file is copied to another machine or a different Windows account, the
    // decryption of these old values can no longer succeed. Migration must NOT fail
    // or abort in that situation: the affected value is cleared, a warning is logged, and the rest of the
    // file is still migrated.
    // The constants below only exist so the warning messages refer to the setting by name.
    private static readonly string ImpersonationPasswordSettingName = "Impersonation.Password";
    private static readonly string NetworkCredentialPasswordSettingName = "NetworkCredential.Password";

    /// <summary>
    /// Maps a legacy model onto the new <see cref="SettingsRoot"/>, replacing any protected sections with
    /// plaintext.
    /// </summary>
    /// <remarks>
    /// Legacy passwords that can be decrypted are carried over verbatim. Password fields that could not be
    /// decrypted are cleared and a warning is logged.
    /// </remarks>
    /// <param name="oldModel">The legacy model deserialized from the old <c>Settings.json</c>.</param>
    /// <param name="settingsRoot">The new settings root to populate (expected to be a fresh default instance).</param>
    /// <param name="logger">
    /// Optional logger. When a legacy encrypted string cannot be decrypted (for example because the file
    /// was produced on another machine or by another user), the value is cleared, a warning is logged,
    /// and migration continues.
    /// </param>
    /// <returns><c>true</c> if the conversion was performed; <c>false</c> if the legacy model declared an unsupported
    /// <see cref="LegacySettingsModel.Version"/> and was therefore skipped.</returns>
    public static bool ConvertToNewSchema(this LegacySettingsModel oldModel, SettingsRoot settingsRoot, ILogger? logger = null)
    {
        // The check runs before anything is written, so a rejected version leaves settingsRoot
        // exactly as the caller passed it in. A null, empty or whitespace version is rejected the
        // same way as an unknown one.
        if (string.IsNullOrWhiteSpace(oldModel.Version)
            || !SettingsSchemaConversionVersions.AcceptedOldSettingsVersions.Contains(oldModel.Version))
        {
            Console.WriteLine($"Warning: Legacy Settings.json version '{oldModel.Version}' is not supported for migration. " +
                              $"Accepted versions: {string.Join(", ", SettingsSchemaConversionVersions.AcceptedOldSettingsVersions)}. Migration skipped.");
            return false;
        }

        // This is the caller's instance, not a copy, so every assignment below changes
        // settingsRoot in place; the method's result is only the success flag.
        var newSchema = settingsRoot;

        // Root level
        if (!string.IsNullOrWhiteSpace(oldModel.Environment))
        {
            // A blank legacy Environment keeps whatever default settingsRoot already holds.
            newSchema.Environment = oldModel.Environment;
        }

        // The legacy setting "Debug" (bool) maps to the minimum log level override for the Gallerel
        // namespace: Debug=true -> Debug log level; Debug=false -> Error log level.
        var gallerelLogLevel = oldModel.Debug ? "Debug" : "Error";
        // The indexer overwrites an existing "Gallerel" entry where Add would throw, so a default
        // override already in settingsRoot does not break the migration.
        newSchema.Serilog.LogLevel.MinimumLevel.Override["Gallerel"] = gallerelLogLevel;

        // Monitoring - Global settings
        // Note: CultureInfo is a property of MonitoringSettings in the new schema.
        if (!string.IsNullOrWhiteSpace(oldModel.CultureInfo))
        {
            // A blank legacy culture leaves the existing CultureInfo in place.
            newSchema.Settings.Monitoring.CultureInfo = oldModel.CultureInfo;
        }

        // Applications - types are compatible, just copy
        newSchema.Settings.Monitoring.Applications = oldModel.Applications?.Select(a => new ApplicationConfig
        {
            ApplicationId = a.ApplicationId,
            Name = a.Name,
            Description = a.Description
        }).ToList() ?? [];

        // Categories - types are compatible, just copy
        newSchema.Settings.Monitoring.Categories = oldModel.Categories?.Select(c => new CategoryConfig
        {
            CategoryId = c.CategoryId,
            Name = c.Name,
            Description = c.Description
        }).ToList() ?? [];

        // SMB Folders
        newSchema.Settings.Monitoring.Folders = oldModel.Folders?.Select(folder => MapSmbFolder(folder, logger)).ToList() ?? [];

        // FTP Locations
        newSchema.Settings.Monitoring.FtpLocations = oldModel.FTPLocations?.Select(ftp => MapFtpLocation(ftp, logger)).ToList() ?? [];

        // SSH Locations
        newSchema.Settings.Monitoring.SshLocations = oldModel.SSHLocations?.Select(ssh => MapSshLocation(ssh, logger)).ToList() ?? [];

        // NFS Locations
        newSchema.Settings.Monitoring.NfsLocations = oldModel.NFSLocations?.Select(nfs => MapNfsLocation(nfs, logger)).ToList() ?? [];

        // Set schema version
        newSchema.Version = "3.0.1";

        // Validate or fix up instead of throwing
        ValidateAndFixup(newSchema.Settings.Monitoring);

        // By this point every location has a distinct id, an interval of at least 60, and FTP and
        // SSH ports within 1..65535.
        return true;
    }

    /// <summary>
    /// Maps a Smb location to the new <see cref="SmbFolderConfiguration"/>.
    /// </summary>
    /// <param name="old">The old SMB folder.</param>
    /// <param name="logger">Optional logger for decryption warnings.</param>
    private static SmbFolderConfiguration MapSmbFolder(LegacySmbFolder old, ILogger? logger)
    {
        // The casts to TimeEvaluationType keep the numeric value unchanged, so the legacy and new
        // enum members must share the same numbers. A null ConfigurationId gets a fresh Guid on
        // every run, so migrating the same file twice yields different ids. Null message texts
        // become empty strings, and a null interval defaults to 60 seconds.
        return new SmbFolderConfiguration
        {
            ConfigurationId = old.ConfigurationId ?? Guid.NewGuid(),
            Enabled = old.Enabled,
            Name = old.Name,
            Description = old.Description,
            ApplicationId = old.ApplicationId,
            CategoryId = old.CategoryId,

            Folder = old.Folder,
            IncludeChildFolders = old.IncludeChildFolders,
            IsDFSShare = old.IsDFSShare,
            DFSRoot = old.DFSRoot ?? string.Empty,

            Filter = old.Filter,
            FilterSizeEnabled = old.FilterSizeEnabled,
            FilterSizeMax = old.FilterSizeMax,
            FilterSizeMin = old.FilterSizeMin,
            ExcludeChildFolders = MapExcludeChildFolders(old.ExcludeChildFolders),
            ExcludeChildFoldersByRegEx = MapExcludeChildFolderRegExes(old.ExcludeChildFoldersByRegEx),

            SchedulingEnabled = old.SchedulingEnabled,
            SchedulingIntervals = MapSchedulingIntervals(old.SchedulingIntervals),

            ErrorTimeSpan = old.ErrorTimeSpan,
            WarningTimeSpan = old.WarningTimeSpan,
            CountEvaluationEnabled = old.CountEvaluationEnabled,
            ErrorCount = old.ErrorCount,
            WarningCount = old.WarningCount,

            SuccessMessage = old.SuccessMessage ?? string.Empty,
            WarningMessage = old.WarningMessage ?? string.Empty,
            ErrorMessage = old.ErrorMessage ?? string.Empty,

            ReturnAllFileNames = old.ReturnAllFileNames,
            TimeEvaluationType = (TimeEvaluationType)old.TimeEvaluationType,

            Impersonation = MapImpersonation(old.Impersonation, old.Name, ImpersonationPasswordSettingName, logger),
            NetworkCredential = MapImpersonation(old.NetworkCredential, old.Name, NetworkCredentialPasswordSettingName, logger),

            IntervalInSeconds = old.IntervalInSeconds ?? 60
        };
    }

    /// <summary>
    /// Maps a Ftp location to the new <see cref="FtpLocationConfiguration"/>.
    /// </summary>
    /// <param name="old">The old Ftp location.</param>
    /// <param name="logger">Optional logger for decryption warnings.</param>
    private static FtpLocationConfiguration MapFtpLocation(LegacyFtpLocation old, ILogger? logger)
    {
        // The FTP Port is copied unchecked and is corrected in ValidateAndFixup. FTP locations
        // carry no CategoryId. The encryption and connection modes are cast numerically, so the
        // enum numbers must match.
        return new FtpLocationConfiguration
        {
            ConfigurationId = old.ConfigurationId ?? Guid.NewGuid(),
            Enabled = old.Enabled,
            Name = old.Name,
            Description = old.Description,
            ApplicationId = old.ApplicationId,

            Folder = old.Folder,
            IncludeChildFolders = old.IncludeChildFolders,
            IsDFSShare = old.IsDFSShare,
            DFSRoot = old.DFSRoot ?? string.Empty,

            Filter = old.Filter,
            FilterSizeEnabled = old.FilterSizeEnabled,
            FilterSizeMax = old.FilterSizeMax,
            FilterSizeMin = old.FilterSizeMin,
            ExcludeChildFolders = MapExcludeChildFolders(old.ExcludeChildFolders),
            ExcludeChildFoldersByRegEx = MapExcludeChildFolderRegExes(old.ExcludeChildFoldersByRegEx),

            SchedulingEnabled = old.SchedulingEnabled,
            SchedulingIntervals = MapSchedulingIntervals(old.SchedulingIntervals),

            ErrorTimeSpan = old.ErrorTimeSpan,
            WarningTimeSpan = old.WarningTimeSpan,
            CountEvaluationEnabled = old.CountEvaluationEnabled,
            ErrorCount = old.ErrorCount,
            WarningCount = old.WarningCount,

            SuccessMessage = old.SuccessMessage ?? string.Empty,
            WarningMessage = old.WarningMessage ?? string.Empty,
            ErrorMessage = old.ErrorMessage ?? string.Empty,

            Host = old.Host,
            Port = old.Port,
            Username = old.Username,
            Password = ConvertLegacyProtectedString(old.Password, "Password", old.Name, logger),
            EncryptionMode = (FtpEncryptionMode)old.EncryptionMode,
            ConnectionMode = (FtpConnectionMode)old.ConnectionMode,

            IntervalInSeconds = old.IntervalInSeconds ?? 60
        };
    }

    /// <summary>
    /// Maps a Ssh location to the new <see cref="SshLocationConfiguration"/>.
    /// </summary>
    /// <param name="old">SFTP: The old Ssh location.</param>
    /// <param name="logger">Optional logger for decryption warnings.</param>
    private static SshLocationConfiguration MapSshLocation(LegacySshLocation old, ILogger? logger)
    {
        // A null ProxyPassword stays null, while a null Password becomes an empty string.
        // PassPhrase and PrivateKey are copied as they are and never pass through
        // ConvertLegacyProtectedString.
        return new SshLocationConfiguration
        {
            ConfigurationId = old.ConfigurationId ?? Guid.NewGuid(),
            Enabled = old.Enabled,
            Name = old.Name,
            Description = old.Description,
            ApplicationId = old.ApplicationId,

            Folder = old.Folder,
            IncludeChildFolders = old.IncludeChildFolders,
            IsDFSShare = old.IsDFSShare,
            DFSRoot = old.DFSRoot ?? string.Empty,

            Filter = old.Filter,
            FilterSizeEnabled = old.FilterSizeEnabled,
            FilterSizeMax = old.FilterSizeMax,
            FilterSizeMin = old.FilterSizeMin,
            ExcludeChildFolders = MapExcludeChildFolders(old.ExcludeChildFolders),
            ExcludeChildFoldersByRegEx = MapExcludeChildFolderRegExes(old.ExcludeChildFoldersByRegEx),

            SchedulingEnabled = old.SchedulingEnabled,
            SchedulingIntervals = MapSchedulingIntervals(old.SchedulingIntervals),

            ErrorTimeSpan = old.ErrorTimeSpan,
            WarningTimeSpan = old.WarningTimeSpan,
            CountEvaluationEnabled = old.CountEvaluationEnabled,
            ErrorCount = old.ErrorCount,
            WarningCount = old.WarningCount,

            SuccessMessage = old.SuccessMessage ?? string.Empty,
            WarningMessage = old.WarningMessage ?? string.Empty,
            ErrorMessage = old.ErrorMessage ?? string.Empty,

            Host = old.Host,
            Port = old.Port,
            Username = old.Username,
            Password = ConvertLegacyProtectedString(old.Password, "Password", old.Name, logger),
            PassPhrase = old.PassPhrase,
            PrivateKey = old.PrivateKey,
            UsePrivateKeyEnabled = old.UsePrivateKeyEnabled,
            UseUsernamePasswordEnabled = old.UseUsernamePasswordEnabled,

            ProxyType = (ProxyType)old.ProxyType,
            ProxyHost = old.ProxyHost,
            ProxyPort = old.ProxyPort,
            ProxyUsername = old.ProxyUsername,
            ProxyPassword = old.ProxyPassword != null ? ConvertLegacyProtectedString(old.ProxyPassword, "ProxyPassword", old.Name, logger) : null,

            IntervalInSeconds = old.IntervalInSeconds ?? 60
        };
    }

    /// <summary>
    /// Maps a Nfs location to the new <see cref="NfsLocationConfiguration"/>.
    /// </summary>
    /// <param name="old">NFS: The old NFS location.</param>
    /// <param name="logger">Optional logger for decryption warnings.</param>
    private static NfsLocationConfiguration MapNfsLocation(LegacyNfsLocation old, ILogger? logger)
    {
        // The NFS version and encoding are cast numerically, so the legacy and new enum numbers
        // must match. Only Impersonation is mapped here; there is no NetworkCredential.
        return new NfsLocationConfiguration
        {
            ConfigurationId = old.ConfigurationId ?? Guid.NewGuid(),
            Enabled = old.Enabled,
            Name = old.Name,
            Description = old.Description,
            ApplicationId = old.ApplicationId,

            Folder = old.Folder,
            IncludeChildFolders = old.IncludeChildFolders,
            IsDFSShare = old.IsDFSShare,
            DFSRoot = old.DFSRoot ?? string.Empty,

            Filter = old.Filter,
            FilterSizeEnabled = old.FilterSizeEnabled,
            FilterSizeMax = old.FilterSizeMax,
            FilterSizeMin = old.FilterSizeMin,
            ExcludeChildFolders = MapExcludeChildFolders(old.ExcludeChildFolders),
            ExcludeChildFoldersByRegEx = MapExcludeChildFolderRegExes(old.ExcludeChildFoldersByRegEx),

            SchedulingEnabled = old.SchedulingEnabled,
            SchedulingIntervals = MapSchedulingIntervals(old.SchedulingIntervals),

            ErrorTimeSpan = old.ErrorTimeSpan,
            WarningTimeSpan = old.WarningTimeSpan,
            CountEvaluationEnabled = old.CountEvaluationEnabled,
            ErrorCount = old.ErrorCount,
            WarningCount = old.WarningCount,

            SuccessMessage = old.SuccessMessage ?? string.Empty,
            WarningMessage = old.WarningMessage ?? string.Empty,
            ErrorMessage = old.ErrorMessage ?? string.Empty,

            Host = old.Host,
            TimeEvaluationType = (TimeEvaluationType)old.TimeEvaluationType,

            UsePrivilegedPorts = old.UsePrivilegedPorts,
            UseIdEnabled = old.UseIdEnabled,
            GroupId = old.GroupId,
            UserId = old.UserId,
            Version = (NfsVersion)old.Version,
            Encoding = (NfsEncoding)old.Encoding,
            Impersonation = MapImpersonation(old.Impersonation, old.Name, ImpersonationPasswordSettingName, logger),

            IntervalInSeconds = old.IntervalInSeconds ?? 60,
            Port = null  // The legacy NFS location has no Port
        };
    }

    /// <summary>
    /// This always returns an object, never null. A missing legacy section becomes a disabled
    /// impersonation with an empty user and password. settingName is used only in the warning text.
    /// </summary>
    private static Impersonation MapImpersonation(LegacyImpersonation? legacy, string locationName, string settingName, ILogger? logger)
    {
        return new Impersonation
        {
            Enabled = legacy?.Enabled ?? false,
            DomainUser = legacy?.DomainUser ?? string.Empty,
            Password = legacy != null
                ? ConvertLegacyProtectedString(legacy.Password, settingName, locationName, logger) // Legacy password is a protected string with an IsEncrypted flag
                : string.Empty
        };
    }

    private static List<ExcludeChildFolder> MapExcludeChildFolders(List<LegacyExcludeChildFolder>? folders)
    {
        // A null legacy list maps to an empty list, so later code never sees null here.
        return folders?.Select(f => new ExcludeChildFolder { Name = f.Name }).ToList() ?? [];
    }

    private static List<ExcludeChildFolderRegEx> MapExcludeChildFolderRegExes(List<LegacyExcludeChildFolderRegEx>? regexes)
    {
        return regexes?.Select(r => new ExcludeChildFolderRegEx
        {
            Expression = r.Expression,
            IgnoreCase = r.IgnoreCase
        }).ToList() ?? [];
    }

    /// <summary>
    /// Deserializes each JsonElement in the list to a typed <see cref="ScheduleInterval"/>.
    /// Malformed elements are skipped rather than failing the whole migration.
    /// </summary>
    private static List<ScheduleInterval> MapSchedulingIntervals(List<JsonElement>? intervals)
    {
        // Null and empty inputs both return a new empty list, never null.
        if (intervals == null || intervals.Count == 0)
        {
            return new List<ScheduleInterval>();
        }

        var result = new List<ScheduleInterval>();
        foreach (var element in intervals)
        {
            try
            {
                // A JSON null element deserializes to null and is dropped without an error. Any
                // element that throws is dropped without a warning, so the result can be shorter
                // than the input.
                var interval = JsonSerializer.Deserialize<ScheduleInterval>(element);
                if (interval != null)
                {
                    result.Add(interval);
                }
            }
            catch (Exception)
            {
                // Malformed intervals should not fail the whole migration.
            }
        }
        return result;
    }

    /// <summary>
    /// Converts a legacy protected/encrypted string to plaintext for the new schema.
    /// </summary>
    /// <remarks>
    /// If the old string is encrypted and cannot be decrypted on the current machine/user,
    /// the value is returned as <see cref="string.Empty"/> and a warning is logged.
    /// This prevents migration failure.
    /// </remarks>
    /// <param name="protectedValue">The legacy protected string (may be null).</param>
    /// <param name="settingName">Name of the setting (e.g. "Password", "ProxyPassword").</param>
    /// <param name="locationName">Name of the location for warning messages.</param>
    /// <param name="logger">Optional logger for the warning.</param>
    /// <returns>Plaintext value, or empty string if missing or decryption failed.</returns>
    private static string ConvertLegacyProtectedString(LegacyProtectedString? protectedValue, string settingName, string locationName, ILogger? logger)
    {
        // A missing or empty value returns empty before IsEncrypted is read, so an empty value
        // flagged as encrypted never reaches the decryptor.
        if (protectedValue == null || string.IsNullOrEmpty(protectedValue.Value))
        {
            return string.Empty;
        }

        // If not encrypted, the value is already plaintext
        if (!protectedValue.IsEncrypted)
        {
            // Unencrypted legacy values are copied verbatim.
            return protectedValue.Value;
        }

        // Best effort: try to preserve the exact same plaintext if decryption works.
        // On any failure we clear the value instead of aborting migration:
        // the operator is expected to re-enter the credential manually.
        var decrypted = UpdateSettingsSchema.DecryptOldString(protectedValue.Value);
        // The shown code treats a null result as a failed decryption. A successful decryption is
        // returned as it is, even if the plaintext is empty.
        if (decrypted != null)
        {
            return decrypted;
        }

        // Without a logger the value is still cleared, but nothing records that it happened.
        if (logger != null)
        {
            logger.LogWarning(
                "Could not decrypt {SettingName} for location '{LocationName}' while importing the legacy settings file. " +
                "The value was protected by another user or on another machine, or it is corrupt. It has been cleared " +
                "and must be entered again.", settingName, locationName);
        }

        return string.Empty;
    }

    private static void ValidateAndFixup(MonitoringSettings monitoring)
    {
        // The global interval is never copied from the legacy model, so this checks the value
        // already present in settingsRoot.
        if (monitoring.IntervalInSeconds < 60)
        {
            Console.WriteLine($"Warning: Global Monitoring IntervalInSeconds {monitoring.IntervalInSeconds} is below 60. Setting to 60.");
            monitoring.IntervalInSeconds = 60;
        }

        // Locations are checked in the order SMB folders, FTP, SSH, NFS, so the first holder of an
        // id keeps it and every later duplicate gets a new one. For example, if an SMB folder and
        // an FTP location share one id, the SMB folder keeps it and the FTP location is
        // regenerated.
        var seenIds = new HashSet<Guid>();
        var allLocations = monitoring.Folders.Cast<BaseLocationConfiguration>()
            .Concat(monitoring.FtpLocations)
            .Concat(monitoring.SshLocations)
            .Concat(monitoring.NfsLocations);

        foreach (var location in allLocations)
        {
            // Ids are only compared here, after mapping. Ids that were null in the legacy file
            // were already replaced with fresh Guids during mapping, so they take part in this
            // check like any other id.
            if (!seenIds.Add(location.ConfigurationId))
            {
                Console.WriteLine($"Warning: Duplicate ConfigurationId '{location.ConfigurationId}' found for location '{location.Name}'. Regenerating.");
                location.ConfigurationId = Guid.NewGuid();
                // The new id is recorded too, so a later location that happens to carry the same
                // value is still treated as a duplicate.
                seenIds.Add(location.ConfigurationId);
            }

            // An empty name is only reported and not repaired, so a location can still be saved
            // without a name.
            if (string.IsNullOrWhiteSpace(location.Name))
            {
                Console.WriteLine($"Warning: Location with ConfigurationId '{location.ConfigurationId}' has an empty Name.");
            }
        }

        foreach (var ftp in monitoring.FtpLocations)
        {
            if (string.IsNullOrWhiteSpace(ftp.Host))
            {
                Console.WriteLine($"Warning: FTP location '{ftp.Name}' has an empty Host.");
            }
            // Only values outside the TCP port range 1..65535 are replaced; for example, 0 or
            // 70000 become 21.
            if (ftp.Port is < 1 or > 65535)
            {
                Console.WriteLine($"Warning: FTP location '{ftp.Name}' has invalid Port {ftp.Port}. Setting to default 21.");
                ftp.Port = 21;
            }
            // GetValueOrDefault turns null into 0, so a missing interval is also raised to 60. For
            // example, 30 becomes 60 and 120 is kept. Mapping already replaced null with 60, so in
            // practice this catches legacy values below 60.
            if (ftp.IntervalInSeconds.GetValueOrDefault() < 60)
            {
                Console.WriteLine($"Warning: FTP location '{ftp.Name}' has invalid IntervalInSeconds {ftp.IntervalInSeconds}. Setting to 60.");
                ftp.IntervalInSeconds = 60;
            }
        }

        foreach (var ssh in monitoring.SshLocations)
        {
            if (string.IsNullOrWhiteSpace(ssh.Host))
            {
                Console.WriteLine($"Warning: SSH location '{ssh.Name}' has an empty Host.");
            }
            // Same range rule as FTP, with 22 as the replacement.
            if (ssh.Port is < 1 or > 65535)
            {
                Console.WriteLine($"Warning: SSH location '{ssh.Name}' has invalid Port {ssh.Port}. Setting to default 22.");
                ssh.Port = 22;
            }
            if (ssh.IntervalInSeconds.GetValueOrDefault() < 60)
            {
                Console.WriteLine($"Warning: SSH location '{ssh.Name}' has invalid IntervalInSeconds {ssh.IntervalInSeconds}. Setting to 60.");
                ssh.IntervalInSeconds = 60;
            }
        }

        // NFS locations get no port check because mapping always sets their Port to null.
        foreach (var nfs in monitoring.NfsLocations)
        {
            if (nfs.IntervalInSeconds.GetValueOrDefault() < 60)
            {
                Console.WriteLine($"Warning: NFS location '{nfs.Name}' has invalid IntervalInSeconds {nfs.IntervalInSeconds}. Setting to 60.");
                nfs.IntervalInSeconds = 60;
            }
        }

        // SMB folders have no host or port, so only the interval is enforced.
        foreach (var smb in monitoring.Folders)
        {
            if (smb.IntervalInSeconds.GetValueOrDefault() < 60)
            {
                Console.WriteLine($"Warning: SMB location '{smb.Name}' has invalid IntervalInSeconds {smb.IntervalInSeconds}. Setting to 60.");
                smb.IntervalInSeconds = 60;
            }
        }
    }

}
