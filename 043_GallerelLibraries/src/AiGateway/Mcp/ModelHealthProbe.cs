namespace Gallerel.WebClientCore.Services.Mcp;

using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.AiGateway;

/// <summary>
/// Checks whether the configured language model is reachable from here.
/// </summary>
/// <remarks>
/// Sends the provider's management call — <c>GET /models</c> for the OpenAI family, <c>GET /api/tags</c>
/// for Ollama — over the named client <see cref="HttpClientName"/>, and gives up after <see cref="Timeout"/>.
/// </remarks>
public sealed class ModelHealthProbe(IHttpClientFactory httpClientFactory, ILogger<ModelHealthProbe> logger)
{
    private readonly IHttpClientFactory httpClientFactory = httpClientFactory;
    private readonly ILogger<ModelHealthProbe> logger = logger;

    /// <summary>
    /// The longest the site waits before deciding the model is unreachable.
    /// </summary>
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(3);

    /// <summary>Name of the client the probe is sent over.</summary>
    public const string HttpClientName = "ModelHealthProbeClient";

    /// <summary>
    /// Sends the provider's model-management call and reports what came back.
    /// </summary>
    public async Task<ModelHealth> ProbeAsync(AiConfig config, CancellationToken ct)
    {
        var resolution = ModelEndpoint.Resolve(config);
        if (resolution.Endpoint is null)
        {
            return ModelHealth.NotProbed(resolution.Problem ?? "The model endpoint could not be resolved.");
        }

        // The address is stated without path or query string, which might carry credentials of their own.
        var probe = resolution.Endpoint.ProbeAddress;
        var shown = $"{probe.Scheme}://{probe.Authority}";

        // Linked so that either the caller's token or the timeout ends the request.
        using var deadline = CancellationTokenSource.CreateLinkedTokenSource(ct);
        deadline.CancelAfter(Timeout);

        try
        {
            var client = this.httpClientFactory.CreateClient(HttpClientName);

            // Any answer counts as reachable; the status code is reported with it.
            using var request = new HttpRequestMessage(HttpMethod.Get, probe);
            // Headers-only completion lets the probe return without reading a body, which a model
            // list could make large.
            using var response = await client.SendAsync(
                request,
                HttpCompletionOption.ResponseHeadersRead,
                deadline.Token);

            // Any status, including 401 or 500, means something answered at that address.
            return new ModelHealth(ModelHealth.Reachable, $"The model endpoint {shown} answered (HTTP {(int)response.StatusCode}).");
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // The caller went away, so this page does not need an answer.
            throw;
        }
        catch (OperationCanceledException)
        {
            // A timeout reaches here only when the caller's own token was not cancelled, so the
            // deadline fired.
            this.logger.LogWarning("The model endpoint {Endpoint} did not answer the health probe within {Timeout}", shown, Timeout);
            return new ModelHealth(ModelHealth.Unreachable, $"The model endpoint {shown} did not answer within {Timeout.TotalSeconds:0} seconds.");
        }
        catch (Exception exception)
        {
            // Covers DNS, TLS and connection failures; the message is passed through so the
            // administrator sees the cause.
            this.logger.LogWarning(exception, "The model endpoint {Endpoint} is unreachable", shown);
            return new ModelHealth(ModelHealth.Unreachable, $"The model endpoint {shown} is unreachable: {exception.Message}");
        }
    }
}
