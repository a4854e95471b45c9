namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Represents a BizTalk pipeline as returned by the MCP tools.
/// </summary>
public record BizTalkPipelineDto(
  string Name,
  string FullName,
  string PipelineType,
  string AssemblyName,
  string ApplicationName);
