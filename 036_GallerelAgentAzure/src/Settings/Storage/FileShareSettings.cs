/*
 * Settings for one file share: a starting Folder, warning and error count limits and TimeSpans,
 * child-folder inclusion with a MaxDepth, and name and size filters. Unlike BlobContainerSettings,
 * it excludes folders through a single ExcludeFolderPattern string rather than a list of names.
 */
namespace Gallerel.Agent.Azure.Settings.Storage;

using System;

using Gallerel.Agent.Azure.Settings.Enums;

public class FileShareSettings
	{
		#region Properties

		public bool Enabled { get; set; } = true;
		
		public string DisplayName { get; set; } = string.Empty;
		public string Description { get; set; } = string.Empty;
		
		public string Name { get; set; } = string.Empty;
		
	public string Folder { get; set; } = string.Empty;
	
	public int CountWarningLimit { get; set; }
	public int CountErrorLimit { get; set; }
	public TimeSpan WarningTimeSpan { get; set; }
	public TimeSpan ErrorTimeSpan { get; set; }
	
	public bool IncludeChildFolders { get; set; }
	public int MaxDepth { get; set; }
	
	public string ExcludeFolderPattern { get; set; } = string.Empty;
	public bool FilterSizeEnabled { get; set; }
	public long FilterSizeMin { get; set; }
	public long FilterSizeMax { get; set; }
	public string Filter { get; set; } = string.Empty;
	public bool FilterEnabled { get; set; } = true;
	public TimeEvaluationType TimeEvaluationType { get; set; }

		#endregion
	}
