/*
 * Defines small records that the assistant's services pass around. They cover the calling user
 * with its HTTP context and optional session tokens, the resolved AI configuration, a
 * settings-save outcome, and whether the request signs in through the identity provider. An
 * exception signals that the gateway rejected the session as expired.
 */
using System.Runtime.CompilerServices;
using System.Security.Claims;

using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.AI;

using Gallerel.AiGateway;
using Gallerel.Libraries.Model.Config.SystemParameters;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>The calling Blazor user and (OAuth only) the session's own credentials.</summary>
public sealed record AssistantCaller(
    ClaimsPrincipal User, HttpContext HttpContext, AssistantSessionTokens? Tokens = null);

/// <summary>Resolved admin AI connection: keys decrypted (empty when absent/unreadable).</summary>
public sealed record AiChatSettings(AiConfig Config);

/// <summary>Outcome of an admin save (forwarded from the gateway verbatim on failure).</summary>
public sealed record AiSaveResult(bool Saved, string Message);

/// <summary>Whether the current inbound request authenticates via the interactive IdP.</summary>
public sealed record AssistantAuthMode(bool UsesIdentityProvider);

/// <summary>Thrown when the stream proxy received an HTTP 401 from the gateway.</summary>
public sealed class AssistantSessionExpiredException : Exception
{
    /// <summary>
    /// Carries only a fixed, user-facing message; no status code or inner exception is attached.
    /// </summary>
    public AssistantSessionExpiredException() : base("Your sign-in has expired; reload the page to continue.")
    {
    }
}
