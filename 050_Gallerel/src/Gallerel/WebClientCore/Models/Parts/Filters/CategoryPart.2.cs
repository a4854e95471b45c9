using Gallerel.WebClientCore.Models.Parts.Filters.Base;

namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    /// <summary>
    /// Category filter that can switch to listing MonitorAgent rows instead.
    /// </summary>
    public class CategoryPart : SelectDirectorPart
    {
		/// <summary>When <c>true</c>, the directive populates its Select2 dropdown with MonitorAgent rows (forwarding <c>monitor-agent-filter</c>) instead of Application/Workspace rows. Default <c>false</c> preserves existing Workspace category filter behaviour.</summary>
		public bool ShowMonitorAgent { get; set; } = false;
	}
}
