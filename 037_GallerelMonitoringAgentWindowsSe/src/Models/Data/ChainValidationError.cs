namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

/// <summary>
/// Represents a chain validation error with severity and details.
/// </summary>
public class ChainValidationError
{
    /// <summary>
    /// Gets or sets the error type (e.g., UntrustedRoot, PartialChain, ExpiredIntermediate).
    /// </summary>
    public string ErrorType { get; set; }
    
    /// <summary>
    /// Gets or sets the error message.
    /// </summary>
    public string ErrorMessage { get; set; }
    
    /// <summary>
    /// Gets or sets the affected certificate subject or identifier.
    /// </summary>
    public string AffectedCertificate { get; set; }
    
    /// <summary>
    /// Gets or sets the severity level (Critical, Warning, Info).
    /// </summary>
    public string Severity { get; set; }
    
    /// <summary>
    /// Gets the Bootstrap class for severity styling.
    /// </summary>
    public string SeverityClass => Severity switch
    {
        "Critical" => "danger",
        "Warning" => "warning",
        _ => "info"
    };
    
    /// <summary>
    /// Gets the Font Awesome icon class for severity.
    /// </summary>
    public string SeverityIcon => Severity switch
    {
        "Critical" => "far fa-times-circle",
        "Warning" => "far fa-exclamation-triangle",
        _ => "far fa-info-circle"
    };
    
    /// <summary>
    /// Gets or sets the actionable recommendation to fix the issue.
    /// </summary>
    public string Recommendation { get; set; }
}
