using System;

namespace Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces;

/// <summary>
/// General interface for extracting field values from event messages using various extraction methods.
/// </summary>
public interface ISearchFieldExpressionTypeBase
{
    /// <summary>
    /// Gets the unique GUID identifier for this plugin implementation.
    /// </summary>
    Guid PluginGUID { get; }

    /// <summary>
    /// Gets the display name of this extraction method.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Gets a description of what this extraction method does and how to use it.
    /// </summary>
    string Description { get; }

    /// <summary>
    /// Gets or sets the database identifier for this search field expression type.
    /// </summary>
    int SearchFieldExpressionTypeId { get; set; }

    /// <summary>
    /// Gets the website URL for documentation or additional information about this extraction method.
    /// </summary>
    string WebSite { get; }

    /// <summary>
    /// Gets the JSON schema definition that describes the expected parameters for this extraction method.  Example could be {"ExpressionHelpLink": { "type": "string", "description": "A link to documentation or sample data." }}".
    /// Without any Expression settings for the extraction methods this can be be an "empty" string or an empty JSON object "{}" which is more correct.
    /// </summary>
    string SettingsSchema { get; }

    /// <summary>
    /// Gets the version number of this plugin implementation.
    /// </summary>
    string Version { get; }
}
