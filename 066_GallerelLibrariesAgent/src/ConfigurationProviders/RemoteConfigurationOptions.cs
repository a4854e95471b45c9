using Gallerel.Libraries.Agent.Authentication;

namespace Gallerel.Libraries.Agent.ConfigurationProviders;

/// <summary>
/// Options for the remote configuration URI.
/// </summary>
public sealed class RemoteConfigurationOptions
{
    /// <summary>
    /// Gets or sets the remote configuration service URI.
    /// </summary>
    public Uri ServiceUri { get; set; }

    /// <summary>
    /// Gets or sets the Node Unique Identifier.
    /// </summary>
    /// <value>
    /// The unique identifier of the node.
    /// </value>
    public Guid UniqueId { get; set; } = Guid.Empty;

    /// <summary>
    /// Gets or sets a value indicating whether the file is optional.
    /// </summary>
    /// <value>
    /// <c>true</c> if the file is optional; otherwise, <c>false</c>.
    /// </value>
    public bool Optional { get; set; }

    /// <summary>
    /// Gets or sets an optional file path where the configuration is cached on disk.
    /// </summary>
    public string CacheFilePath { get; set; }

    /// <summary>
    /// Gets or sets the time between remote configuration fetches. The default is 30 seconds.
    /// </summary>
    public TimeSpan? ReloadInterval { get; set; } = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Gets or sets the optional OAuth2 client credentials. Leave unset when the remote
    /// configuration endpoint does not require authentication.
    /// </summary>
    public ClientCredentialsRequest? ClientCredentials { get; set; }

    /// <summary>
    /// Gets or sets an optional callback to modify the outgoing <see cref="HttpRequestMessage"/> (for example, adding
    /// headers). Set to <see langword="null"/> to leave requests unmodified.
    /// </summary>
    public Action<HttpRequestMessage>? ConfigureRequest { get; set; }

    /// <summary>
    /// Gets or sets the per-attempt timeout applied to each HTTP attempt that fetches the configuration.
    /// The default is 10 seconds.
    /// </summary>
    public TimeSpan RequestTimeout { get; set; } = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Gets or sets the action that receives exception information whenever loading from the remote configuration fails.
    /// </summary>
    /// <seealso cref="RemoteConfigurationLoadExceptionContext" />
    public Action<RemoteConfigurationLoadExceptionContext>? OnLoadException { get; set; }

    /// <summary>
    /// Gets or sets the factory that creates a new <see cref="HttpMessageHandler"/> for each configuration provider.
    /// </summary>
    public Func<HttpMessageHandler>? HttpMessageHandlerFactory { get; set; }

    /// <summary>
    /// Gets or sets the number of retries for fetching the configuration. The default is 3.
    /// </summary>
    public int RetryCount { get; set; } = 3;
}
