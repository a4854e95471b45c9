using System;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>The user's forwarded Identity Provider token is gone; the next action needs a sign-in.</summary>
public sealed class AssistantSessionExpiredException : Exception
{
    /// <summary>Creates the exception.</summary>
    public AssistantSessionExpiredException()
        : base("Your sign-in has expired; reload the page to continue.")
    {
    }
}
