namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels;

/// <summary>
/// Model for Diagnostic settings
/// </summary>
public class DiagnosticSettingsViewModel
{
    /// <summary>
    /// Name of Logic App
    /// </summary>
    public string LogicAppName { get; set; } = null!;

    /// <summary>
    /// The eventHub Auth Rule Id
    /// </summary>
    public string? EventHubAuthorizationRuleId { get; set; }

    /// <summary>
    /// Name of eventHub.
    /// </summary>
    public string? EventHubName { get; set; }

    /// <summary>
    /// LinkToAzurePortal
    /// </summary>
    public string LinkToAzurePortal { get; set; } = null!;

    /// <summary>
    /// Gets the unique identifier.
    /// </summary>
    /// <value>The unique identifier.</value>
    public string Id { get; internal set; } = null!;

    /// <summary>
    /// DiagnosticsName
    /// </summary>
    public string? DiagnosticsName { get; internal set; } = null!;

    /// <summary>
    /// The location
    /// </summary>
    public string? Location { get; internal set; }

    /// <summary>
    /// The Resource ID
    /// </summary>
    public string ResourceId { get; internal set; } = null!;

    /// <summary>
    /// TRUE if Azure diagnostics settings Log is set with correct settings, else FALSE.
    /// </summary>
    /// <value><c>true</c> if this instance is valid diagnostics settings log; otherwise, <c>false</c>.</value>
    public bool IsValidDiagnosticsSettingsLog { get; set; }

    /// <summary>
    /// TRUE if Logic App is Azure Logic Apps (Standard) type.
    /// </summary>
    public bool IsStandard { get; internal set; }
}
