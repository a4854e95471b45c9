/*
 * Configuration models for monitored locations. A shared base holds identity, folder, filters,
 * schedule and thresholds, and one subclass per protocol adds connection details. Secret
 * properties carry [Protect], and each subclass offers a CreateDefault starting point.
 */
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.FileFolder.Settings.Configurations;

/// <summary>
/// What every monitored location has: identity, folder, filters, schedule and thresholds.
/// </summary>
public abstract class BaseLocationConfiguration
{
    /// <summary>
    /// Every instance gets a new Guid, so a location read without a ConfigurationId receives a
    /// different id each time it is bound.
    /// </summary>
    public Guid ConfigurationId { get; set; } = Guid.NewGuid();
    public bool Enabled { get; set; } = true;
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public int ApplicationId { get; set; }
    public int CategoryId { get; set; }

    public string Folder { get; set; } = string.Empty;
    public bool IncludeChildFolders { get; set; }
    public bool IsDFSShare { get; set; }
    public string DFSRoot { get; set; } = string.Empty;

    public string Filter { get; set; } = string.Empty;
    public bool FilterSizeEnabled { get; set; }
    /// <summary>
    /// The maximum defaults to 1024 * 1024 = 1,048,576 and the minimum to 0.
    /// </summary>
    public long FilterSizeMax { get; set; } = 1024 * 1024;
    public long FilterSizeMin { get; set; }
    /// <summary>
    /// LocationsService compares ExcludeChildFolders names with the whole folder path, ignoring
    /// case, and skips include expressions that are blank.
    /// </summary>
    public List<ExcludeChildFolder> ExcludeChildFolders { get; set; } = [];
    public List<ExcludeChildFolderRegEx> ExcludeChildFoldersByRegEx { get; set; } = [];
    public List<IncludeChildFolderRegEx> IncludeChildFoldersByRegEx { get; set; } = [];

    public bool SchedulingEnabled { get; set; }
    public List<ScheduleInterval> SchedulingIntervals { get; set; } = [];

    /// <summary>
    /// Kept as text. ResourceFactory parses them with TimeSpan.TryParse and marks unparseable
    /// values as invalid instead of failing.
    /// </summary>
    public string ErrorTimeSpan { get; set; } = "00:20:00";
    public string WarningTimeSpan { get; set; } = "00:10:00";
    public bool CountEvaluationEnabled { get; set; }
    public int ErrorCount { get; set; } = 1000;
    public int WarningCount { get; set; } = 500;
    public string SuccessMessage { get; set; } = string.Empty;
    public string WarningMessage { get; set; } = string.Empty;
    public string ErrorMessage { get; set; } = string.Empty;

    public bool ReturnAllFileNames { get; set; }
    public int MaxFilesToList { get; set; } = 50;
    public TimeEvaluationType TimeEvaluationType { get; set; } = TimeEvaluationType.Created;

    /// <summary>
    /// Null uses the global Monitoring interval.
    /// </summary>
    public int? IntervalInSeconds { get; set; }
}

public class SmbFolderConfiguration : BaseLocationConfiguration
{
    public Impersonation Impersonation { get; set; } = new();
    public Impersonation NetworkCredential { get; set; } = new();

    /// <summary>
    /// The SMB default points at C:\temp and, unlike the other defaults, turns count evaluation on.
    /// </summary>
    public static SmbFolderConfiguration CreateDefault() => new() { Folder = @"C:\temp", CountEvaluationEnabled = true };
}

public class FtpLocationConfiguration : BaseLocationConfiguration
{
    public string Host { get; set; } = "localhost";
    public int Port { get; set; } = 21;
    public string Username { get; set; } = string.Empty;
    /// <summary>
    /// [Protect] marks the secrets: the FTP password, and the SSH password, passphrase, private key
    /// and proxy password.
    /// </summary>
    [Protect]
    public string Password { get; set; } = string.Empty;
    public FtpEncryptionMode EncryptionMode { get; set; }
    public FtpConnectionMode ConnectionMode { get; set; }

    public static FtpLocationConfiguration CreateDefault() => new() { Folder = "/" };
}

public class SshLocationConfiguration : BaseLocationConfiguration
{
    public string Host { get; set; } = "localhost";
    public int Port { get; set; } = 22;
    public string Username { get; set; } = string.Empty;
    [Protect]
    public string Password { get; set; } = string.Empty;
    [Protect]
    public string PassPhrase { get; set; } = string.Empty;
    [Protect]
    public string PrivateKey { get; set; } = string.Empty;
    public bool UsePrivateKeyEnabled { get; set; }
    /// <summary>
    /// Username and password authentication is on by default; private key authentication is off.
    /// </summary>
    public bool UseUsernamePasswordEnabled { get; set; } = true;
    public ProxyType ProxyType { get; set; }
    public string ProxyHost { get; set; } = string.Empty;
    public int ProxyPort { get; set; } = 8080;
    public string ProxyUsername { get; set; } = string.Empty;
    [Protect]
    public string? ProxyPassword { get; set; }

    public static SshLocationConfiguration CreateDefault() => new() { Folder = "/" };
}

public class NfsLocationConfiguration : BaseLocationConfiguration
{
    public string Host { get; set; } = "localhost";
    /// <summary>
    /// NFSv4 only; null uses 2049.
    /// </summary>
    public int? Port { get; set; }
    public bool UsePrivilegedPorts { get; set; } = true;
    public bool UseIdEnabled { get; set; }
    public int GroupId { get; set; }
    public int UserId { get; set; }
    public NfsVersion Version { get; set; } = NfsVersion.V3;
    public NfsEncoding Encoding { get; set; }
    public Impersonation Impersonation { get; set; } = new();

    public static NfsLocationConfiguration CreateDefault() => new() { Folder = "/" };
}
