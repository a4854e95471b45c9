using Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models;
using System.Collections.Generic;

namespace Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces;

/// <summary>
/// Interface for implementing CustomFieldPlugins used for extracting data from source services and
/// inserting the data into Gallerel LogView and/or Monitor views for selected Resources.
/// </summary>
public interface ICustomFieldPluginRepository : ICustomFieldPluginBase
{
    /// <summary>
    /// Extracts values from the customized field plugin information using the specified artifact and settings
    /// to identify the data that should be added to the Monitor-/LogView.
    /// </summary>
    /// <param name="customValue">The customized field plugin information containing the value to process.</param>
    /// <param name="repositoryItem">The repository item containing the resource with the name to look up.</param>
    /// <param name="settings">Settings</param>
    /// <returns>A list of key, field pairs containing field data, empty or in some cases notification information.</returns>
    List<CustomValue> ExtractCustomValues(CustomValue customValue, IRepositoryItem repositoryItem, string settings);
}

/// <summary>
/// Represents an artifact that can be managed in the Gallerel Repository.
/// </summary>
public interface IRepositoryItem
{
    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>The name.</value>
    string Name { get; set; }

    /// <summary>
    /// Gets or sets the website.
    /// </summary>
    /// <value>The website.</value>
    string WebSite { get; set; }

    /// <summary>
    /// Gets or sets the Artifact Renaming when Deployed to Azure DevOps.
    /// </summary>
    /// <value>The artifact renaming in Azure DevOps.</value>
    string ArtifactRenaming { get; set; }

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    /// <value>The description.</value>
    string Description { get; set; }
}
