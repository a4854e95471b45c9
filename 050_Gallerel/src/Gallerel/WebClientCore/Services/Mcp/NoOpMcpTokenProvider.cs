/*
 * Always yields a null token, so nothing built on it sets a bearer Authorization header.
 */
namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// No-op token provider for tests or unauthenticated scenarios.
/// </summary>
public sealed class NoOpMcpTokenProvider : IMcpTokenProvider
{
    public Task<string?> GetAccessTokenAsync(string scope, AssistantSessionTokens? session, CancellationToken ct = default) =>
        Task.FromResult<string?>(null);
}
