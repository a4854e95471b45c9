/*
 * Declares the WebJob operations, which use two calling styles. Action methods address a job by
 * resource name, subscription, resource group and site name and return typed results. View-model
 * methods take only a resource name and an application name, and they return an untyped object for
 * rendering. The site-level start and stop methods take no job name. Every method ends with an
 * optional cancellation token, and the paged queries default to page 1 with 25 entries per page.
 */
using Gallerel.Agent.Azure.Models.Actions;

namespace Gallerel.Agent.Azure.Services.Actions;

/// <summary>
/// Service interface for Azure WebJob action operations with clean typed parameters
/// following ADR-005 pattern.
/// </summary>
public interface IWebJobActionService
{
    /// <summary>
    /// Unlike StartAsync, this takes an optional argument string; callers with nothing to pass may
    /// leave it null.
    /// </summary>
    Task<WebJobActionResult> RunAsync(
        string resourceName,
        string subscriptionId,
        string resourceGroupName,
        string siteName,
        string? arguments = null,
        CancellationToken cancellationToken = default);

    Task<WebJobActionResult> StartAsync(
        string resourceName,
        string subscriptionId,
        string resourceGroupName,
        string siteName,
        CancellationToken cancellationToken = default);

    Task<WebJobActionResult> StopAsync(
        string resourceName,
        string subscriptionId,
        string resourceGroupName,
        string siteName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// With the defaults this asks for the first page of 25 entries; if pages count from 1, page 3
    /// covers entries 51 through 75.
    /// </summary>
    Task<WebJobHistoryResult> GetHistoryAsync(
        string resourceName,
        string subscriptionId,
        string resourceGroupName,
        string siteName,
        int page = 1,
        int pageSize = 25,
        CancellationToken cancellationToken = default);

    Task<WebJobConsoleResult> GetConsoleOutputAsync(
        string resourceName,
        string subscriptionId,
        string resourceGroupName,
        string siteName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns object rather than a typed result, so callers must know the concrete view-model type
    /// before they can use it.
    /// </summary>
    Task<object> GetTriggeredDetailsViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default);

    Task<object> GetTriggeredEditViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default);

    Task<object> GetContinuousDetailsViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Both filters are optional strings and may be left null; this is the only details view model
    /// that takes extra filters.
    /// </summary>
    Task<object> GetWebSiteDetailsViewModelAsync(
        string resourceName,
        string applicationName,
        string? categoryName = null,
        string? lookBackInterval = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Fetches one output named by outputUrl, whereas DownloadAllOutputAsync takes no URL and
    /// covers every output.
    /// </summary>
    Task<WebJobOutputResult> DownloadOutputAsync(
        string resourceName,
        string subscriptionId,
        string resourceGroupName,
        string siteName,
        string outputUrl,
        CancellationToken cancellationToken = default);

    Task<WebJobOutputResult> DownloadAllOutputAsync(
        string resourceName,
        string subscriptionId,
        string resourceGroupName,
        string siteName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The thresholds arrive as optional strings, not TimeSpan or int values, so parsing and range
    /// checks fall to the implementation.
    /// </summary>
    Task<WebJobActionResult> SaveSpecificAsync(
        string resourceName,
        string subscriptionId,
        string resourceGroupName,
        string siteName,
        string? warningTimeSpan = null,
        string? errorTimeSpan = null,
        string? warningDuration = null,
        string? errorDuration = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets execution history for a triggered WebJob with pagination.
    /// </summary>
    Task<object> GetTriggeredHistoryViewModelAsync(
        string resourceName,
        string applicationName,
        int page = 1,
        int pageSize = 25,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Starts a WebSite resource by resource name identifiers.
    /// </summary>
    Task<WebJobActionResult> StartWebSiteAsync(
        string subscriptionId,
        string resourceGroupName,
        string siteName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Stops a WebSite resource by resource name identifiers.
    /// </summary>
    Task<WebJobActionResult> StopWebSiteAsync(
        string subscriptionId,
        string resourceGroupName,
        string siteName,
        CancellationToken cancellationToken = default);
}
