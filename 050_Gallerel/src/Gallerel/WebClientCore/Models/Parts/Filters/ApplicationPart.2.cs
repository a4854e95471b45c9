using Gallerel.WebClientCore.Models.Parts.Filters.Base;

namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    /// <summary>
    /// Application filter that can switch to listing MonitorAgent rows instead.
    /// </summary>
    public class ApplicationPart : SelectDirectorPart
    {
		/// <summary>When <c>true</c>, the filter populates its Select2 dropdown with MonitorAgent rows instead of Application rows, and emits <c>monitor-agent-filter</c> on the directive. Default <c>false</c> preserves existing Application filter behaviour on every call site.</summary>
		public bool ShowMonitorAgent { get; set; } = false;
	}
}
