namespace Gallerel.WebAPICore.Services.AiGateway;

/// <summary>
/// Carries the cancellation of the current gateway turn to the provider's HTTP handler, since the
/// chat client libraries do not always pass the caller's token down to the response stream.
/// </summary>
public static class ProviderCallCancellation
{
    private static readonly AsyncLocal<CancellationToken?> current = new();

    public static CancellationToken Current => current.Value ?? CancellationToken.None;

    /// <summary>Makes token the current turn's cancellation until the returned scope is disposed.</summary>
    public static IDisposable Begin(CancellationToken token)
    {
        var previous = current.Value;
        current.Value = token;
        return new Scope(previous);
    }

    private sealed class Scope(CancellationToken? previous) : IDisposable
    {
        public void Dispose() => current.Value = previous;
    }
}

/// <summary>
/// Cancels a provider request, and aborts the response stream it returned, when the gateway turn
/// is cancelled.
/// </summary>
public sealed class ProviderStreamCancellationHandler : DelegatingHandler
{
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var turn = ProviderCallCancellation.Current;
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, turn);
        var response = await base.SendAsync(request, linked.Token);
        if (turn.CanBeCanceled)
        {
            turn.Register(response.Dispose);
        }

        return response;
    }
}
