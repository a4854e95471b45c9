namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Represents a BizTalk schema as returned by the MCP tools.
/// </summary>
/// <param name="Name">Short schema name.</param>
/// <param name="FullName">Fully qualified schema name.</param>
/// <param name="SchemaType">Schema kind.</param>
/// <param name="AssemblyName">Assembly containing the schema.</param>
/// <param name="ApplicationName">BizTalk application the schema belongs to.</param>
/// <param name="MessageType">Message type of the schema, if any; otherwise <see langword="null"/>.</param>
public record BizTalkSchemaDto(
  string Name,
  string FullName,
  string SchemaType,
  string AssemblyName,
  string ApplicationName,
  string? MessageType = null);
