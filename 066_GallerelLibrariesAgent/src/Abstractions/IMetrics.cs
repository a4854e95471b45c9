using Gallerel.Libraries.Agent.Dtos.ApiCollection;

namespace Gallerel.Libraries.Agent.Abstractions;

/// <summary>
/// Represents a IMetricsService
/// </summary>
public interface IMetrics
{
    /// <summary>
    /// Gets the metrics.
    /// </summary>
    /// <returns></returns>
    ApiCollectionDto Metrics(string filter = "");
    /// <summary>
    /// Unlike Metrics, these two take no default argument values.
    /// </summary>
    ApiCollectionDto Metrics_Graph(string resourceName, string categoryName, string applicationName);

    ApiCollectionDto Graph(string graphActionJson);
}
