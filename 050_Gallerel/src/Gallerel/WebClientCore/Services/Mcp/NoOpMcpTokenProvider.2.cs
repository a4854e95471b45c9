namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// The token provider used when there is no token to provide. Always returns null.
/// </summary>
public sealed class NoOpMcpTokenProvider : IMcpTokenProvider
{
    /// <summary>
    /// A completed task is returned, so callers awaiting it never block.
    /// </summary>
    public Task<string?> GetAccessTokenAsync(string scope, CancellationToken ct = default)
        => Task.FromResult<string?>(null);
}
