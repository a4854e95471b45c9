/*
 * Models the older settings file so it can be read with System.Text.Json and mapped onto the new
 * schema. Lists and several values are nullable, so a key missing from the file comes back as null
 * instead of the new model's defaults. Secrets arrive as LegacyProtectedString and enum-like
 * values as plain ints.
 */
using System.Text.Json;

namespace Gallerel.Agent.FileFolder.Settings.LegacySettings;

/// <summary>
/// The classic agent's monolithic Settings.json (version 2.3), as ConvertToNewSchema reads it.
/// Enum values are kept as their numbers, which the new enums share.
/// </summary>
public sealed class LegacySettingsModel
{
    public string Environment { get; set; } = string.Empty;
    public bool Debug { get; set; }
    public string Version { get; set; } = string.Empty;
    public string CultureInfo { get; set; } = string.Empty;
    /// <summary>
    /// Applications and Categories reuse the new ApplicationConfig and CategoryConfig types
    /// directly.
    /// </summary>
    public List<ApplicationConfig>? Applications { get; set; }
    public List<CategoryConfig>? Categories { get; set; }
    public List<LegacySmbFolder>? Folders { get; set; }
    /// <summary>
    /// FTPLocations, SSHLocations and NFSLocations differ in letter case from the new model's
    /// names.
    /// </summary>
    public List<LegacyFtpLocation>? FTPLocations { get; set; }
    public List<LegacySshLocation>? SSHLocations { get; set; }
    public List<LegacyNfsLocation>? NFSLocations { get; set; }
}

public abstract class LegacyLocation
{
    /// <summary>
    /// Nullable, so a legacy location without an id reads as null, whereas the new model generates
    /// a Guid.
    /// </summary>
    public Guid? ConfigurationId { get; set; }
    /// <summary>
    /// Defaults to false when the key is missing, whereas the new model defaults to true. Likewise,
    /// the size limits, counts and time spans here default to 0 or empty instead of the new model's
    /// values.
    /// </summary>
    public bool Enabled { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public int ApplicationId { get; set; }
    public string Folder { get; set; } = string.Empty;
    public bool IncludeChildFolders { get; set; }
    public bool IsDFSShare { get; set; }
    public string? DFSRoot { get; set; }
    public string Filter { get; set; } = string.Empty;
    public bool FilterSizeEnabled { get; set; }
    public long FilterSizeMax { get; set; }
    public long FilterSizeMin { get; set; }
    public List<LegacyExcludeChildFolder>? ExcludeChildFolders { get; set; }
    public List<LegacyExcludeChildFolderRegEx>? ExcludeChildFoldersByRegEx { get; set; }
    public bool SchedulingEnabled { get; set; }
    /// <summary>
    /// Kept as raw JSON elements, leaving the shape of each interval to whatever reads them.
    /// </summary>
    public List<JsonElement>? SchedulingIntervals { get; set; }
    public string ErrorTimeSpan { get; set; } = string.Empty;
    public string WarningTimeSpan { get; set; } = string.Empty;
    public bool CountEvaluationEnabled { get; set; }
    public int ErrorCount { get; set; }
    public int WarningCount { get; set; }
    public string? SuccessMessage { get; set; }
    public string? WarningMessage { get; set; }
    public string? ErrorMessage { get; set; }
    public int? IntervalInSeconds { get; set; }
}

public sealed class LegacySmbFolder : LegacyLocation
{
    /// <summary>
    /// Among legacy locations only SMB folders carry a CategoryId, and only SMB and NFS carry
    /// TimeEvaluationType.
    /// </summary>
    public int CategoryId { get; set; }
    public bool ReturnAllFileNames { get; set; }
    public int TimeEvaluationType { get; set; }
    public LegacyImpersonation? Impersonation { get; set; }
    public LegacyImpersonation? NetworkCredential { get; set; }
}

public sealed class LegacyFtpLocation : LegacyLocation
{
    public string Host { get; set; } = string.Empty;
    public int Port { get; set; }
    public string Username { get; set; } = string.Empty;
    /// <summary>
    /// Password is a LegacyProtectedString, while PassPhrase and PrivateKey are plain strings.
    /// </summary>
    public LegacyProtectedString? Password { get; set; }
    public int EncryptionMode { get; set; }
    public int ConnectionMode { get; set; }
}

public sealed class LegacySshLocation : LegacyLocation
{
    public string Host { get; set; } = string.Empty;
    public int Port { get; set; }
    public string Username { get; set; } = string.Empty;
    public LegacyProtectedString? Password { get; set; }
    public string PassPhrase { get; set; } = string.Empty;
    public string PrivateKey { get; set; } = string.Empty;
    public bool UsePrivateKeyEnabled { get; set; }
    public bool UseUsernamePasswordEnabled { get; set; }
    public int ProxyType { get; set; }
    public string ProxyHost { get; set; } = string.Empty;
    public int ProxyPort { get; set; }
    public string ProxyUsername { get; set; } = string.Empty;
    public LegacyProtectedString? ProxyPassword { get; set; }
}

public sealed class LegacyNfsLocation : LegacyLocation
{
    public string Host { get; set; } = string.Empty;
    public int TimeEvaluationType { get; set; }
    public bool UsePrivilegedPorts { get; set; }
    public bool UseIdEnabled { get; set; }
    public int GroupId { get; set; }
    public int UserId { get; set; }
    public int Version { get; set; }
    public int Encoding { get; set; }
    public LegacyImpersonation? Impersonation { get; set; }
}

/// <summary>
/// Shared by SMB (Impersonation and NetworkCredential) and NFS; only its password is a protected
/// string.
/// </summary>
public sealed class LegacyImpersonation
{
    public bool Enabled { get; set; }
    public string DomainUser { get; set; } = string.Empty;
    public LegacyProtectedString? Password { get; set; }
}

public sealed class LegacyExcludeChildFolder
{
    public string Name { get; set; } = string.Empty;
}

/// <summary>
/// Carries an IgnoreCase flag like the new regex entries, but the legacy model has no include list.
/// </summary>
public sealed class LegacyExcludeChildFolderRegEx
{
    public string Expression { get; set; } = string.Empty;
    public bool IgnoreCase { get; set; }
}

/// <summary>
/// A legacy secret: plain text, or DPAPI ciphertext when IsEncrypted.
/// </summary>
public sealed class LegacyProtectedString
{
    /// <summary>
    /// Value may be null. IsEncrypted defaults to false, so a secret without the flag is read as
    /// plain text.
    /// </summary>
    public string? Value { get; set; }
    public bool IsEncrypted { get; set; }
}
