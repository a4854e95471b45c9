namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>How the assistant is allowed to call Gallerel.WebAPI on behalf of a user.</summary>
/// <param name="UsesIdentityProvider">
/// <see langword="true"/> when the signed-in user's token is forwarded; <see langword="false"/> when the call runs
/// impersonated as the calling user's Windows identity.
/// </param>
public sealed record AssistantAuthMode(bool UsesIdentityProvider);
