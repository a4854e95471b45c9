using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.FileFolder.Models.Settings
{
	/// <summary>
	/// Execlude child folder (Regular Expression)
	/// </summary>
	public class ExecludeChildFolderRegEx
	{
		/// <summary>
		/// Regular Expression or Text word
		/// </summary>
		public string Expression { get; set; }

		/// <summary>
		/// true; ignore case, false; case sensitive.
		/// </summary>
		public bool IgnoreCase { get; set; }

	}
}
