namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// One argument a prompt accepts, as reported by the server.
/// </summary>
public sealed record ListedPromptArgument(string Name, string? Description, bool Required);
