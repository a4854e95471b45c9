using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Interfaces;
using System.Text.Json;
using System.Text.Json.Serialization; // For System.Text.Json serialization
using System.Xml.Serialization;

namespace Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models;

/// <summary>
/// Defines the custom field processing state of a message.
/// </summary>
public enum ProcessingState
{
    /// <summary>The message has not been processed for custom fields yet</summary>
    Unprocessed = 0,
    /// <summary>The message has been successfully processed for all applicable custom fields</summary>
    Processed = 1,
    /// <summary>The message was processed but some custom fields could not be extracted due to compatibility issues</summary>
    CompletedWithWarnings = 2,
    /// <summary>The message processing failed entirely due to plugin errors or exceptions</summary>
    Failed = 3
}
