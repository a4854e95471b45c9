namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Represents a BizTalk transformation map as returned by the MCP tools.
/// </summary>
/// <param name="Name">Short map name.</param>
/// <param name="FullName">Fully qualified map name.</param>
/// <param name="SourceSchema">Source schema type name.</param>
/// <param name="TargetSchema">Target schema type name.</param>
/// <param name="AssemblyName">Assembly containing the map.</param>
/// <param name="ApplicationName">BizTalk application the map belongs to.</param>
public record BizTalkMapDto(
  string Name,
  string FullName,
  string SourceSchema,
  string TargetSchema,
  string AssemblyName,
  string ApplicationName);
