/*
 * Flat file-share settings with folder scope, size and name filters, and warning and error time
 * spans kept as unparsed strings.
 */
namespace Gallerel.Agent.Azure.Settings.OldSettingsModelSchemaBeforeDevKit
{
	public sealed class FileShareSettings80
	{
		public string Folder { get; set; } = string.Empty;

		public bool IncludeChildFolders { get; set; } = false;

		/// <summary>
		/// Unlike Folder, Name and the time spans, this has no initializer and stays null when
		/// unset, and Description and Filter behave the same way.
		/// </summary>
		public string ExcludeFolderPattern { get; set; }

		public int MaxDepth { get; set; }

		public string Description { get; set; }

		public bool Enabled { get; set; }

		public string Filter { get; set; }

		public bool FilterSizeEnabled { get; set; }

		public long FilterSizeMax { get; set; }

		public long FilterSizeMin { get; set; }

		public bool FilterEnabled { get; set; }

		public string DisplayName { get; set; } = string.Empty;

		public string Name { get; set; } = string.Empty;

		public string ErrorTimeSpan { get; set; } = string.Empty;

		public string WarningTimeSpan { get; set; } = string.Empty;

		public int TimeEvaluationType { get; set; }
	}
}
