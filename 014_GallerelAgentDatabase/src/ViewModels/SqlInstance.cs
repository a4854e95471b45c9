namespace Gallerel.Agent.Database.ViewModels;

/// <summary>
/// SQL Instance.
/// </summary>
public class SqlInstanceViewModel : CheckedBase
{
	/// <summary>
	/// Gets or sets the Instance / Server Name.
	/// </summary>
	public string ServerName { get; set; }

	/// <summary>
	/// Gets or sets the Product, e.g. Microsoft SQL Server 2014.
	/// </summary>
	public string Product { get; set; }

	/// <summary>
	/// Gets or sets the OS Version.
	/// </summary>
	public string OperatingSystem { get; set; }

	/// <summary>
	/// Gets or sets the Platform value read from SERVERPROPERTY.
	/// </summary>
	public string Platform { get; set; }

	/// <summary>
	/// Gets or sets the Edition, e.g. Standard Edition (64-bit), Enterprise Edition (64-bit), Developer Edition (64-bit).
	/// </summary>
	public string Version { get; set; }

	/// <summary>
	/// Gets or sets the Product Level, e.g. Service Pack.
	/// </summary>
	public string ProductLevel { get; set; }

	/// <summary>
	/// Gets or sets the language.
	/// </summary>
	public string Language { get; set; }

	/// <summary>
	/// Gets or sets the Memory / Machine Memory.
	/// </summary>
	public string Memory { get; set; }

	/// <summary>
	/// Gets or sets the number of Processors / CPUs.
	/// </summary>
	public int Processors { get; set; }

	/// <summary>
	/// Gets or sets the Root Directory.
	/// </summary>
	public string RootDirectory { get; set; }

	/// <summary>
	/// Gets or sets the Server Collation, e.g. Latin1_General_CI_AS.
	/// </summary>
	public string ServerCollation { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether this is a clustered instance.
	/// </summary>
	public bool IsClustered { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether Always On Availability Groups is enabled.
	/// </summary>
	public bool IsHADREnabled { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether In-Memory OLTP (XTP) is supported.
	/// </summary>
	public bool IsXTPSupported { get; set; }

	/// <summary>
	/// Gets a value indicating whether the instance is clustered.
	/// </summary>
	public string IsClusteredChecked
	{
		// Each ...Checked property returns "checked" or an empty string, ready to be written
		// straight into an input element.
		get
		{
			return Checked(IsClustered);
		}
	}

	/// <summary>
	/// Gets a value indicating whether the HADR feature is enabled.
	/// </summary>
	public string IsHADREnabledChecked
	{
		get
		{
			return Checked(IsHADREnabled);
		}
	}

	/// <summary>
	/// Gets a value indicating whether XTP (Extreme Transaction Processing) is supported.
	/// </summary>
	public string IsXTPSupportedChecked
	{
		get
		{
			return Checked(IsXTPSupported);
		}
	}

	/// <summary>
	/// Gets or sets the configuration settings.
	/// </summary>
	public Configuration Configuration { get; set; }

	/// <summary>
	/// Gets or sets the security settings.
	/// </summary>
	public Security Security { get; set; }

	/// <summary>
	/// Gets or sets the database settings.
	/// </summary>
	public DatabaseSettings DatabaseSettings { get; set; }

	/// <summary>
	/// The nested settings objects are created up front, so views can read Configuration, Security
	/// and DatabaseSettings without null checks.
	/// </summary>
	public SqlInstanceViewModel()
	{
		Configuration = new Configuration();
		Security = new Security();
		DatabaseSettings = new DatabaseSettings();
	}
}

/// <summary>
/// Database Settings.
/// </summary>
public class DatabaseSettings : CheckedBase
{
	/// <summary>
	/// Gets or sets the fill factor.
	/// </summary>
	public int FillFactor { get; set; }

	/// <summary>
	/// Gets or sets the recovery interval value in minutes (0-32767).  The default is 0 (automatic configuration)
	/// </summary>
	public int RecoveryInterval { get; set; }

	/// <summary>
	/// Gets or sets the default Data Folder.
	/// </summary>
	public string DataFolder { get; set; }

	/// <summary>
	/// Gets or sets the default Log Folder.
	/// </summary>
	public string LogFolder { get; set; }

	/// <summary>
	/// Gets or sets the default Backup Folder.
	/// </summary>
	public string BackupFolder { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether backups should be compressed.
	/// </summary>
	public bool CompressBackup { get; set; }

	/// <summary>
	/// Gets a value indicating whether the CompressBackup is checked.
	/// </summary>
	public string CompressBackupChecked
	{
		get
		{
			return Checked(CompressBackup);
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether the wait is indefinite.
	/// </summary>
	public bool WaitIndefinitely { get; set; }

	/// <summary>
	/// Gets a value indicating whether the WaitIndefinitely radio button is checked.
	/// </summary>
	public string WaitIndefinitelyChecked
	{
		// WaitIndefinitely, TryOnce and TryFor are separate flags; nothing here keeps exactly one
		// of them set for the radio group.
		get
		{
			return Checked(WaitIndefinitely);
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether the operation should be tried once.
	/// </summary>
	public bool TryOnce { get; set; }

	/// <summary>
	/// Gets a value indicating whether the TryOnce radio button is checked.
	/// </summary>
	public string TryOnceChecked
	{
		get
		{
			return Checked(TryOnce);
		}
	}

	/// <summary>
	/// Gets or sets the number of minutes to continue trying the operation.
	/// </summary>
	public int TryForMinutes { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether the operation should be continued.
	/// </summary>
	public bool TryFor { get; set; }

	/// <summary>
	/// Gets a value indicating whether the TryFor radio button is checked.
	/// </summary>
	public string TryForChecked
	{
		get
		{
			return Checked(TryFor);
		}
	}

	/// <summary>
	/// Gets or sets the media retention value.
	/// </summary>
	public int MediaRetention { get; set; }
}

/// <summary>
/// Represents the security settings for a SQL instance.
/// </summary>
public class Security : CheckedBase
{
	/// <summary>
	/// Gets or sets a value indicating whether login auditing is disabled.
	/// </summary>
	public bool LoginAuditNone { get; set; }

	/// <summary>
	/// Gets a value indicating whether the LoginAuditNone is checked.
	/// </summary>
	public string LoginAuditNoneChecked
	{
		// The four login-audit flags are set independently; the view relies on the caller setting
		// only one of them.
		get
		{
			return Checked(LoginAuditNone);
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether only failed logins are audited.
	/// </summary>
	public bool LoginAuditFailedLoginsOnly { get; set; }

	/// <summary>
	/// Gets a value indicating whether the LoginAuditFailedLoginsOnly is checked.
	/// </summary>
	public string LoginAuditFailedLoginsOnlyChecked
	{
		get
		{
			return Checked(LoginAuditFailedLoginsOnly);
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether only successful logins are audited.
	/// </summary>
	public bool LoginAuditSuccessfulLoginsOnly { get; set; }

	/// <summary>
	/// Gets a value indicating whether the LoginAuditSuccessfulLoginsOnly is checked.
	/// </summary>
	public string LoginAuditSuccessfulLoginsOnlyChecked
	{
		get
		{
			return Checked(LoginAuditSuccessfulLoginsOnly);
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether both failed and successful logins are audited.
	/// </summary>
	public bool LoginAuditBothFailedAndSuccessfulLogins { get; set; }

	/// <summary>
	/// Gets a value indicating whether the LoginAuditBothFailedAndSuccessfulLogins is checked.
	/// </summary>
	public string LoginAuditBothFailedAndSuccessfulLoginsChecked
	{
		get
		{
			return Checked(LoginAuditBothFailedAndSuccessfulLogins);
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether common criteria compliance is enabled.
	/// </summary>
	public bool CommonCriteriaComplianceEnabled { get; set; }

	/// <summary>
	/// Gets a value indicating whether the CommonCriteriaComplianceEnabled is checked.
	/// </summary>
	public string CommonCriteriaComplianceEnabledChecked
	{
		get
		{
			return Checked(CommonCriteriaComplianceEnabled);
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether C2 audit mode is enabled.
	/// </summary>
	public bool C2AuditMode { get; set; }

	/// <summary>
	/// Gets a value indicating whether the C2AuditMode is checked.
	/// </summary>
	public string C2AuditModeChecked
	{
		get
		{
			return Checked(C2AuditMode);
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether cross database ownership chaining is enabled.
	/// </summary>
	public bool CrossDbOwnershipChaining { get; set; }

	/// <summary>
	/// Gets a value indicating whether the CrossDbOwnershipChaining is checked.
	/// </summary>
	public string CrossDbOwnershipChainingChecked
	{
		get
		{
			return Checked(CrossDbOwnershipChaining);
		}
	}

	/// <summary>
	/// Gets or sets the proxy Windows account.
	/// </summary>
	public string ProxyWindowsAccount { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether the proxy is enabled.
	/// </summary>
	public bool IsProxyEnabled { get; set; }

	/// <summary>
	/// Gets a value indicating whether the IsProxyEnabled is checked.
	/// </summary>
	public string IsProxyEnabledChecked
	{
		get
		{
			return Checked(IsProxyEnabled);
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether Windows authentication mode is enabled.
	/// </summary>
	public bool IsWindowsAuthenticationModeOnly { get; set; }

	/// <summary>
	/// Gets a value indicating whether the IsWindowsAuthenticationModeOnly is checked.
	/// </summary>
	public string IsWindowsAuthenticationModeOnlyChecked
	{
		get
		{
			return Checked(IsWindowsAuthenticationModeOnly);
		}
	}

	/// <summary>
	/// Gets a value indicating whether the IsSQLAndWindowsAuthenticationMode is checked.
	/// </summary>
	public string IsSQLAndWindowsAuthenticationModeChecked
	{
		// This is the opposite of IsWindowsAuthenticationModeOnly, so exactly one of the two
		// authentication radio buttons is always checked.
		get
		{
			return Checked(!IsWindowsAuthenticationModeOnly);
		}
	}
}
