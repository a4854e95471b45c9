namespace Gallerel.Agent.Database.ViewModels;

/// <summary>
/// Represents SQL Server configuration settings.
/// </summary>
public class Configuration
{
	/// <summary>
	/// Gets or sets the minimum server memory in megabytes (MB) (0-2147483647). The default is 0.
	/// </summary>
	public int MinServerMemoryMB { get; set; }

	/// <summary>
	/// Gets or sets the maximum server memory in megabytes (MB) (16-2147483647). The default is 2147483647.
	/// </summary>
	public int MaxServerMemoryMB { get; set; }

	/// <summary>
	/// Gets or sets the index creation memory (KB) (704-2147483647). The default (0) is self-configuring.
	/// </summary>
	public int IndexCreationKB { get; set; }

	/// <summary>
	/// Gets or sets the index memory per query in kilobytes (KB) (64-32767). The default is 1024 KB.
	/// </summary>
	public int IndexMemoryPerQueryKB { get; set; }

	/// <summary>
	/// Gets or sets the cost threshold for parallelism (0-32767). The default is 5.
	/// </summary>
	public int CostThresholdForParallelism { get; set; }

	/// <summary>
	/// Gets or sets the number of locks (5000-2147483647). The default (0) is self-configuring.
	/// </summary>
	public int Locks { get; set; }

	/// <summary>
	/// Gets or sets the max degree of parallelism (0-32767). The default is 0.
	/// </summary>
	public int MaxDegreeOfParallelism { get; set; }

	/// <summary>
	/// Gets or sets the number of query waits (1-2147483647). The default (0) is self-configuring
	/// </summary>
	public int QueryWaits { get; set; }

	/// <summary>
	/// Gets or sets the network packet size (512 - 32767). The default is 4096 bytes.
	/// </summary>
	public int NetworkPacketSizeB { get; set; }

	/// <summary>
	/// Gets or sets the remote login timeout (0-2147483647). The default is 20 seconds.
	/// </summary>
	public int RemoteLoginTimeoutS { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether triggers are allowed to fire other triggers.
	/// </summary>
	public bool AllowTriggersToFireOthers { get; set; }

	/// <summary>
	/// Gets or sets the blocked process threshold time (0-86400) in seconds. The default is 0.
	/// </summary>
	public int BlockedProcessThresholdS { get; set; }

	/// <summary>
	/// Gets or sets the cursor threshold. The default value is -1.
	/// </summary>
	public int CursorThreshold { get; set; }

	/// <summary>
	/// Gets or sets the default full-text language id.  The default is 1033 (English).
	/// </summary>
	public int DefaultFullTextLanguage { get; set; }

	/// <summary>
	/// Gets or sets the default language ID (0-33), see <see cref="DefaultLanguage"/> for the language names.
	/// </summary>
public int DefaultLanguageId { get; set; }

	/// <summary>
	/// Gets the default language name based on the DefaultLanguageId.
	/// </summary>
	public string DefaultLanguage
	{
		get
		{
			// Ids come from the insertion order, starting at 0, so inserting a name in the middle
			// shifts every later id; add new names only at the end.
			int id = 0;

			// Enter new lines in Dictionary.
			Dictionary<string, int> languages = new()
			{
				{"English", id++},
				{"German", id++},
				{"French", id++},
				{"Japanese", id++},
				{"Danish", id++},
				{"Spanish", id++},
				{"Italian", id++},
				{"Dutch", id++},
				{"Norwegian", id++},
				{"Portuguese", id++},
				{"Finnish", id++},
				{"Swedish", id++},
				{"Czech", id++},
				{"Hungarian", id++},
				{"Polish", id++},
				{"Romanian", id++},
				{"Croatian", id++},
				{"Slovak", id++},
				{"Slovenian", id++},
				{"Greek", id++},
				{"Bulgarian", id++},
				{"Russian", id++},
				{"Turkish", id++},
				{"British English", id++},
				{"Estonian", id++},
				{"Latvian", id++},
				{"Lithuanian", id++},
				{"Brazilian", id++},
				{"Traditional Chinese", id++},
				{"Korean", id++},
				{"Simplified Chinese", id++},
				{"Arabic", id++},
				{"Thai", id++},
				{"Bokmål", id++}
			};

			// A dictionary is rebuilt on every read, and the lookup goes from value to key by
			// scanning.
			var lang = languages.Where(l => l.Value == this.DefaultLanguageId).FirstOrDefault();

			// For an id with no entry, FirstOrDefault returns a default pair whose key is null, so
			// the property returns null.
			return lang.Key;
		}
	}

	/// <summary>
	/// Gets or sets the maximum text replication size (-1-2147483647) in bytes. The default is 65536 bytes
	/// </summary>
	public int MaxTextReplSizeB { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether the server should be optimized for ad hoc workloads.
	/// </summary>
	public bool OptimizeForAdHocWorkloads { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether the server should scan for startup procedures.
	/// </summary>
	public bool ScanForStartupProcs { get; set; }

	/// <summary>
	/// Gets or sets the two-digit year cutoff value. The default is 2049.
	/// </summary>
	public int TwoDigitYearCutoff { get; set; }

	/// <summary>
	/// Gets or sets the filestream access level value (0-2).
	/// </summary>
	public string FilestreamAccessLevel { get; set; }

	/// <summary>
	/// Gets or sets the filestream share name.
	/// </summary>
	public string FilestreamShareName { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether contained database authentication is enabled.
	/// </summary>
	public bool ContainedDatabaseAuthentication { get; set; }
}
