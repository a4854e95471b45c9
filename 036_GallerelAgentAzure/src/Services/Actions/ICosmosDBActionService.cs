/*
 * Declares the Cosmos DB operations that sit behind the actions. Every member identifies its
 * target by resourceName and applicationName. Read screens come back as untyped view models
 * (Task<object>), changes return a CosmosDBActionResult, and running a saved query returns a
 * CosmosDBQueryResult. Every member takes an optional CancellationToken.
 */
using Gallerel.Agent.Azure.Models.Actions;

namespace Gallerel.Agent.Azure.Services.Actions;

/// <summary>
/// The Cosmos DB actions the actions controller calls.
/// </summary>
public interface ICosmosDBActionService
{
    Task<object> GetDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);
    Task<object> GetEditViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);
    Task<object> GetCreateContainerViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);
    Task<object> GetThroughputViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);
    Task<object> GetKeysViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);
    Task<object> GetQueryViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);
    /// <summary>
    /// queryName is required, but containerName may be left null.
    /// </summary>
    Task<CosmosDBQueryResult> ExecuteSavedQueryAsync(string resourceName, string applicationName, string queryName, string? containerName = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// page defaults to 1 when the caller omits it.
    /// </summary>
    Task<object> GetContainerDetailsViewModelAsync(string resourceName, string applicationName, int page = 1, CancellationToken cancellationToken = default);
    Task<object> GetContainerPostViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);
    Task<object> GetScriptDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);
    Task<object> GetScriptEditViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);
    /// <summary>
    /// The thresholds arrive as nullable strings, not numbers, so no parsing happens at this
    /// boundary and validating them is left to the implementation.
    /// </summary>
    Task<CosmosDBActionResult> SaveScriptAsync(string resourceName, string applicationName, string containerName, string evaluation, string? warningThreshold, string? errorThreshold, CancellationToken cancellationToken = default);
    Task<CosmosDBActionResult> SaveDescriptionAsync(string resourceName, string applicationName, string? description, CancellationToken cancellationToken = default);
    Task<CosmosDBActionResult> PostDocumentAsync(string resourceName, string applicationName, string? documentJson, CancellationToken cancellationToken = default);
    /// <summary>
    /// partitionKeyPath, throughput and autoscaleMaxThroughput are all optional. The signature does
    /// not say which combination is valid, so callers must follow the implementation.
    /// </summary>
    Task<CosmosDBActionResult> CreateContainerAsync(string resourceName, string applicationName, string containerName, string? partitionKeyPath, int? throughput, int? autoscaleMaxThroughput, CancellationToken cancellationToken = default);
    Task<CosmosDBActionResult> DeleteContainerAsync(string resourceName, string applicationName, string? containerName, CancellationToken cancellationToken = default);
    Task<CosmosDBActionResult> RegenerateKeyAsync(string resourceName, string applicationName, string keyKind, CancellationToken cancellationToken = default);
    /// <summary>
    /// containerName is optional here, unlike in CreateContainerAsync, where it is required.
    /// </summary>
    Task<CosmosDBActionResult> SaveThroughputAsync(string resourceName, string applicationName, string? containerName, int? throughput, int? autoscaleMaxThroughput, CancellationToken cancellationToken = default);
}
