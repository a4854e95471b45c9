using Microsoft.AspNetCore.Authorization;

namespace Gallerel.Core.McpServer.Authorization;

/// <summary>Requires the authenticated user to be on the configured allow-list.</summary>
public sealed class AllowedUserRequirement : IAuthorizationRequirement
{
}
