namespace Gallerel.Core.McpServer.Common;

/// <summary>The signed-in caller of the current request; "mcp-server" when nobody is signed in.</summary>
public sealed class ActingUserAccessor(IHttpContextAccessor httpContextAccessor) : IActingUserAccessor
{
    public string ActingUser => httpContextAccessor.HttpContext?.User.Identity?.Name is { Length: > 0 } name ? name : "mcp-server";
}
