using Gallerel.Agent.WebServices.Models.Metrics;
using Gallerel.Agent.WebServices.Settings;

namespace Gallerel.Agent.WebServices.Services
{
	/// <summary>
	/// Service interface for metrics management and persistence.
	/// </summary>
	public interface IMetricsService
	{
		/// <summary>
		/// Registers monitoring configuration for webservice URIs.
		/// Call this during service initialization.
		/// </summary>
		void RegisterMonitoringConfiguration(Monitoring monitoringConfig);

		/// <summary>
		/// Retrieves metrics for a given resource name and URI.
		/// </summary>
		ValueMetrics? GetMetrics(string resourceName, string? uri);

		/// <summary>
		/// Triggers an immediate flush of metrics to disk. Normally called by timer.
		/// </summary>
		Task SaveMetricsToFileAsync();
	}

}
