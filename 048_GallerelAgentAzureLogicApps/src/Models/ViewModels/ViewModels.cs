/*
 * Display models for pages that show workflows and their diagnostic settings. Their read-only
 * properties turn flags into tooltip text and icon markup. The icon properties return raw HTML
 * strings of CSS-classed i elements, so the page has to emit them unencoded to show icons.
 * DiagnosticSettingsDeleteModel carries only a diagnostic setting's id and name in lowercase JSON
 * fields.
 */
using System;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels;

public class DateTimeCreatedChangedViewModel
{
    public string Name { get; set; }

    public string LinkToAzurePortal { get; set; }

    public string Description { get; set; }

    public string WebSiteName { get; set; }

    public string Created { get; set; }

    public string Changed { get; set; }

    public string DiagnosticsIcon { get; set; }
    public string DiagnosticsTitleText { get; set; }
    public string EventHubNames { get; set; }
    public bool EventHubNameFound { get; set; }

    /// <summary>
    /// The missing-hub text is returned whenever EventHubNameFound is false, even when there are no
    /// hub names, whereas the icon below shows nothing in that case.
    /// </summary>
    public string EventHubNameNotFoundTitleText
    {
        get
        {
            if (!this.EventHubNameFound)
            {
                return "One Event Hub configuration is missing for one of the Event Hubs in the comma-separated list. The configuration is probably invalid for the Logging to be operational. Please review the diagnostic settings in Azure and the Agent Logging configuration for this Subscription";
            }
            return "An Event Hub configuration exists for this Event Hub";
        }
    }

    public string EventHubNameNotFoundIcon
    {
        get
        {
            // No hub names means no icon. Otherwise it shows a green check when the hub was found
            // and a warning triangle when it was not.
            if (string.IsNullOrWhiteSpace(this.EventHubNames))
            {
                return string.Empty;
            }

            if (this.EventHubNameFound)
            {
                return @"<i class=""fal fa-fw fa-check-circle text-success""> </i>";
            }
            return @"<i class=""fal fa-fw fa-exclamation-triangle text-warning""> </i>";
        }
    }

    public string MonitoringIcon { get; set; }
    /// <summary>
    /// The setter is internal, so only code in this assembly can assign it.
    /// </summary>
    public object MonitoringTitle { get; internal set; }
}

public class DiagnosticsConfiguration
{
    public bool Enabled { get; set; }
    public string EventHubName { get; set; }

    public string StorageContainerName { get; set; }
    public string WebProxy { get; set; }
    public bool IsValid { get; set; }

    /// <summary>
    /// Three states: not enabled gives a question icon whatever IsValid holds; enabled and valid
    /// gives a check; enabled and invalid gives a red cross.
    /// </summary>
    public string IsValidIcon
    {
        get
        {
            if (!this.Enabled)
            {
                return @"<i class=""fal fa-fw fa-question-circle text-warning""> </i>";
            }

            if (this.IsValid)
            {
                return @"<i class=""fal fa-fw fa-check-circle text-success""> </i>";
            }
            return @"<i class=""fal fa-fw fa-times-circle text-danger""></i>";
        }
    }

    /// <summary>
    /// Follows the same order as IsValidIcon, so the tooltip always matches the icon shown.
    /// </summary>
    public string IsValidTitleText
    {
        get
        {
            if (!this.Enabled)
            {
                return "This configuration is not yet known to be operational, or not operational";
            }

            if (this.IsValid)
            {
                return "This configuration seems to be operational";
            }
            return "There is a problem with this configuration, please review the diagnostics file for additional information";
        }
    }

    public string IsEnabledTitleText
    {
        get
        {
            if (this.Enabled)
            {
                return "This configuration is enabled.";
            }
            return "This configuration is not enabled.";
        }
    }

    public string IsEnabledIcon
    {
        get
        {
            if (this.Enabled)
            {
                return @"<i class=""fal fa-fw fa-toggle-on text-success""> </i>";
            }
            return @"<i class=""fal fa-fw fa-toggle-off text-danger""></i>";
        }
    }
}

public class DiagnosticSettingsDeleteModel
{
    /// <summary>
    /// The lowercase names set the JSON property names System.Text.Json uses when reading or
    /// writing this model.
    /// </summary>
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }
}
