namespace Gallerel.Libraries.Agent.ConfigurationProviders;

/// <summary>
/// Exception context you can use to get information about exceptions when loading configuration from a web service.
/// </summary>
public sealed class RemoteConfigurationLoadExceptionContext
{
    /// <summary>
    /// Gets the exception that occurred while loading the configuration source.
    /// </summary>
    public required Exception Exception { get; init; }

    /// <summary>
    /// Gets a boolean value that determines if the <see cref="RemoteConfigurationProvider" /> is still initializing/loading.
    /// </summary>
    public required bool IsInitialLoad { get; init; }

    /// <summary>
    /// Gets or sets a value indicating whether the exception (<see cref="Exception"></see>) is ignored.
    /// </summary>
    public bool Ignore { get; set; }
}
