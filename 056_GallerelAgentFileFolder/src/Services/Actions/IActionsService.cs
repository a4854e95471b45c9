using Gallerel.Agent.FileFolder.Models.Legacy;
using Gallerel.Agent.FileFolder.Models.ViewModels;

namespace Gallerel.Agent.FileFolder.Services.Actions;

/// <summary>
/// Service for handling location-specific actions (file listing, edit view, etc.).
/// Transport-agnostic — resolves actions by resource and type handlers.
/// All data from Gallerel Server (AgentConfigValues). No JSON file reads.
/// </summary>
public interface IActionsService
{
    /// <summary>
    /// Gets the edit view (settings) model for a specific location resource.
    /// Returns EditViewModel which includes all location configuration fields and defaults.
    /// </summary>
    /// <param name="resourceName">Resource name.</param>
    /// <param name="categoryName">Category name.</param>
    /// <param name="applicationName">Application name.</param>
    /// <returns>Edit view model for the location resource.</returns>
    /// <exception cref="Exc">Thrown when resource not found or not configured.</exception>
    Task<FilesDetailsViewModel> GetEditViewModelAsync(string resourceName, string categoryName, string applicationName);

    /// <summary>
    /// Gets the list files view model for a location's resource (paginated).
    /// </summary>
    /// <param name="resourceName">Resource name.</param>
    /// <param name="categoryName">Category name.</param>
    /// <param name="applicationName">Application name.</param>
    /// <param name="page">Page number (1-indexed).</param>
    /// <param name="pageSize">Number of files per page.</param>
    /// <returns>List files view model with paginated files.</returns>
    /// <exception cref="Exc">Thrown when resource not found or not configured.</exception>
    Task<FilesDetailsViewModel> GetListFilesViewModelAsync(string resourceName, string categoryName, string applicationName, int page, int pageSize = 25);

    /// <summary>
    /// Gets a file for download by resource name, category, application, and file identifier.
    /// </summary>
    /// <param name="resourceName">Resource name.</param>
    /// <param name="categoryName">Category name.</param>
    /// <param name="applicationName">Application name.</param>
    /// <param name="identifier">Encoded file identifier.</param>
    /// <returns>Transfer object with file stream, or null when not found.</returns>
    /// <exception cref="Exc">Thrown when resource not found or not configured.</exception>
    Task<Transfer> GetFileForDownloadAsync(string resourceName, string categoryName, string applicationName, string identifier);

    /// <summary>
    /// Saves threshold settings for a location.
    /// </summary>
    /// <param name="resourceName">Resource name.</param>
    /// <param name="categoryName">Category name.</param>
    /// <param name="applicationName">Application name.</param>
    /// <param name="data">DTO containing the settings to update.</param>
    /// <returns>Result with success flag and messages.</returns>
    Task<ExecutedActionResultViewModel> SaveThresholdsAsync(
        string resourceName,
        string categoryName,
        string applicationName,
        SaveConfigurationDto data);
}
