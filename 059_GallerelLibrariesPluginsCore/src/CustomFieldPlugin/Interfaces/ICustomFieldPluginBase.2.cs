using Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces;

/// <summary>
/// Base interface defining the core properties and methods required for all CustomField plugin implementations.
/// Provides the foundation for plugin identification, configuration, and basic operations across all CustomField plugin types.
/// </summary>
public interface ICustomFieldPluginBase
{
    /// <summary>
    /// Gets or sets the unique database identifier for this CustomField type instance.
    /// Used internally by Gallerel to reference this CustomField type in CustomField configurations.
    /// </summary>
    int CustomFieldTypeId { get; set; }

    /// <summary>
    /// Gets the unique Globally Unique Identifier (GUID) for this plugin implementation.
    /// This GUID identifies the plugin type and must remain constant across all plugin versions.
    /// Used by Gallerel to match CustomField configurations with the correct plugin implementation.
    /// </summary>
    Guid PluginGUID { get; }

    /// <summary>
    /// Gets the display name of the plugin as shown in the Gallerel management interface.
    /// This name is visible to administrators when configuring CustomField data extraction.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Gets the detailed description explaining the plugin's functionality and use cases.
    /// Shown in the Gallerel management interface to help administrators understand 
    /// what type of CustomField the plugin can contains.
    /// </summary>
    string Description { get; }

    /// <summary>
    /// Gets the plugin's website containing documentation, source code, or additional information.
    /// Often links to GitHub repository containing the plugin's source code and documentation.
    /// </summary>
    string WebSite { get; }

    /// <summary>
    /// Gets the current configuration settings for this plugin as a JSON string.
    /// Settings are stored in the database and contain plugin-specific configuration
    /// like Rest API endpoint, authentication credentials, and formatting preferences.
    /// </summary>
    string Settings { get; }

    /// <summary>
    /// Gets the JSON Schema definition that validates the plugin's settings structure.
    /// This schema is used by the Gallerel management interface to:
    /// - Generate configuration forms with proper field types and validation
    /// - Validate user input before saving configuration values
    /// - Display help text and requirements for each configuration field
    /// </summary>
    string SettingsSchema { get; }

    /// <summary>
    /// Gets the version number of this plugin implementation using semantic versioning format.
    /// Important for tracking plugin updates and ensuring compatibility with Gallerel versions.
    /// </summary>
    string Version { get; }

    /// <summary>
    /// Updates the plugin's configuration settings with new values and returns the updated settings.
    /// This method is called when administrators modify plugin configuration through the management interface.
    /// The returned settings are persisted to the database using this plugin's unique GUID.
    /// </summary>
    /// <param name="settings">New settings to update as a JSON string, must conform to SettingsSchema</param>
    /// <returns>The complete updated settings object as a JSON string after processing and validation</returns>
    /// <exception cref="Exception">Thrown when settings are invalid or cannot be processed</exception>
    string UpdateSettings(string settings);

    /// <summary>
    /// Creates an initial collection of customized fields with default values populated from configuration.
    /// This method is called when a new resource or monitor view is created to pre-populate customized fields
    /// based on the plugin's configuration settings (API keys, server URLs, etc.).
    /// </summary>
    /// <param name="settings">Plugin configuration settings (e.g., JIRA server URL, authentication details)</param>
    /// <returns>List of customized fields with default values populated where applicable</returns>
    /// <exception cref="ArgumentException">Thrown when configuration settings are missing or invalid</exception>
    /// <exception cref="Exception">Thrown when default values cannot be generated or external API calls fail</exception>
    List<CustomValue> DefaultCustomValues(string settings);
}
