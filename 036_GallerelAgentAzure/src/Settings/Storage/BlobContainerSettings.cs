/*
 * Settings for one blob container in a storage account: warning and error count limits, warning
 * and error TimeSpan thresholds, a time evaluation type, child-folder inclusion with a list of
 * named exclusions, and name and size filters. A bare entry has Enabled and FilterEnabled on and
 * FilterSizeEnabled off, with zero size bounds.
 */
namespace Gallerel.Agent.Azure.Settings.Storage;

using System;
using System.Collections.Generic;

using Gallerel.Agent.Azure.Settings.Enums;

public class BlobContainerSettings
{
	#region Properties

	public bool Enabled { get; set; } = true;
	public string DisplayName { get; set; } = string.Empty;
	public string Description { get; set; } = string.Empty;
	public string Name { get; set; } = string.Empty;
	public string VirtualPath { get; set; } = string.Empty;
	public int CountWarningLimit { get; set; }
	public int CountErrorLimit { get; set; }
	public bool IncludeChildFolders { get; set; }
	public List<ExcludeChildFolder> ExcludeChildFolders { get; set; } = [];
	public bool FilterSizeEnabled { get; set; }
	public long FilterSizeMin { get; set; }
	public long FilterSizeMax { get; set; }
	public string Filter { get; set; } = string.Empty;
	public bool FilterEnabled { get; set; } = true;
	public TimeSpan WarningTimeSpan { get; set; }
	public TimeSpan ErrorTimeSpan { get; set; }
		public TimeEvaluationType TimeEvaluationType { get; set; }

		#endregion
	}
