using Microsoft.AspNetCore.Authorization;

namespace Gallerel.Core.McpServer.Authorization;

/// <summary>Authorization requirement that the caller is an allowed user.</summary>
public sealed class AllowedUserRequirement : IAuthorizationRequirement
{
}
