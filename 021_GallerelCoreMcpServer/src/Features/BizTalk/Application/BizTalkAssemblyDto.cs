namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Represents a deployed BizTalk assembly as returned by the MCP tools.
/// </summary>
public record BizTalkAssemblyDto(
  string Name,
  string? Version,
  string? Culture,
  string? PublicKeyToken,
  string? DisplayName,
  string ApplicationName);
