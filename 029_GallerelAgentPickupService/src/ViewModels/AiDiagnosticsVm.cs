namespace Gallerel.Agent.PickupService.ViewModels;

/// <summary>
/// Defines the configuration view model for the AI diagnostics log source.
/// </summary>
public class AiDiagnosticsVm
{
    /// <summary>
    /// Gets or sets whether this log source is enabled.
    /// </summary>
    public string Enabled { get; set; }

    /// <summary>
    /// Gets or sets the AI provider.
    /// </summary>
    public string Provider { get; set; }

    /// <summary>
    /// Gets or sets the provider endpoint.
    /// </summary>
    public string Endpoint { get; set; }

    /// <summary>
    /// Gets or sets the deployment or model name of the AI.
    /// </summary>
    public string DeploymentOrModel { get; set; }

    /// <summary>
    /// Gets or sets the interval in seconds between runs.
    /// </summary>
    public int IntervalInSeconds { get; set; }

    /// <summary>
    /// Gets or sets the maximum tokens.
    /// </summary>
    public int MaxTokens { get; set; }

    /// <summary>
    /// Gets or sets the temperature.
    /// </summary>
    public float Temperature { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether all log files should be read.
    /// </summary>
    public string ReadAllLogFiles { get; set; }
}
