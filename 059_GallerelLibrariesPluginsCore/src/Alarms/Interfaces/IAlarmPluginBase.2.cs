using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using System;

namespace Gallerel.Libraries.Plugins.Core.Alarms.Interfaces;

/// <summary>
/// Core Alarm Plugin interface containing shared properties and methods for all alarm plugin types.
/// Provides foundational plugin metadata and configuration management capabilities.
/// </summary>
public interface IAlarmPluginBase
{
    /// <summary>
    /// Gets or sets the unique database identifier for this plugin configuration instance.
    /// Used internally for database operations and plugin management within the alarm system.
    /// </summary>
    int AlarmPluginId { get; set; }

    /// <summary>
    /// Gets the unique Globally Unique Identifier (GUID) for this plugin implementation.
    /// This GUID identifies the plugin type and must remain constant across all plugin versions.
    /// </summary>
    Guid PluginGUID { get; }

    /// <summary>
    /// Gets the version number of this plugin implementation using semantic versioning format.
    /// Used for plugin management and compatibility checking within the Gallerel alarm system.
    /// </summary>
    string Version { get; }

    /// <summary>
    /// Gets the display name of the plugin as shown in the Gallerel management interface.
    /// This name is visible to users when configuring alarm endpoints.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Gets the detailed description explaining the plugin's functionality and use cases.
    /// Shown in Gallerel management interface to help users understand the plugin's purpose.
    /// </summary>
    string Description { get; }

    /// <summary>
    /// Gets the current configuration settings as a JSON string stored in the database.
    /// Contains all plugin-specific configuration values like URLs, credentials, and preferences.
    /// </summary>
    string Settings { get; }

    /// <summary>
    /// Gets the JSON Schema definition that validates the plugin's settings structure.
    /// Used by Gallerel management interface to auto-generate configuration forms with proper validation.
    /// </summary>
    string SettingsSchema { get; }

    /// <summary>
    /// Gets a value indicating whether this plugin supports custom stylesheets for message formatting.
    /// When true, the plugin can use stylesheet formatting for different content types (e.g., Slack blocks).
    /// </summary>
    bool UsingStylesheet { get; }

    /// <summary>
    /// Gets the stylesheet configuration for custom message formatting when UsingStylesheet is true.
    /// Allows creating rich formatted notifications like Slack Block Kit or custom HTML templates.
    /// </summary>
    LightStylesheet Stylesheet { get; }

    /// <summary>
    /// Updates the plugin's configuration settings with new values and returns the updated settings.
    /// Used by the management interface when users modify alarm endpoint configuration.
    /// </summary>
    /// <param name="settings">New settings to update as a JSON string</param>
    /// <returns>The complete updated settings object as a JSON string after processing</returns>
    string UpdateSettings(string settings);
}
