namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Represents a BizTalk orchestration as returned by the MCP tools.
/// </summary>
/// <param name="Name">Short orchestration name.</param>
/// <param name="FullName">Fully qualified orchestration name.</param>
/// <param name="Status">Binding status of the orchestration.</param>
/// <param name="Host">Host the orchestration is bound to.</param>
/// <param name="AssemblyName">Assembly containing the orchestration.</param>
/// <param name="ApplicationName">BizTalk application the orchestration belongs to.</param>
public record BizTalkOrchestrationDto(
  string Name,
  string FullName,
  string Status,
  string Host,
  string AssemblyName,
  string ApplicationName);
