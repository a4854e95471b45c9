namespace Gallerel.Libraries.Agent;

/// <summary>
/// Defines all supported data pipeline types in the Gallerel system.
/// Each pipeline type corresponds to a specific processing workflow.
/// </summary>
public static class DataPipelineTypes
{
    // Observability Type
    public const string Monitoring = nameof(Monitoring);
    /// <summary>
    /// nameof makes the value equal to the identifier, so renaming the constant changes the string.
    /// </summary>
    public const string Logging = nameof(Logging);
}
