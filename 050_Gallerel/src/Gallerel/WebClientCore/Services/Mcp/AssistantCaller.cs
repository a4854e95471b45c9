using System.Security.Claims;
using Microsoft.AspNetCore.Http;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>The signed-in user and their request, handed to every assistant call.</summary>
public sealed record AssistantCaller(ClaimsPrincipal User, HttpContext? HttpContext);
