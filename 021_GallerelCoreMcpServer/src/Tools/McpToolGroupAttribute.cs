namespace Gallerel.Core.McpServer.Tools;

/// <summary>Names the <see cref="ToolGroups"/> group every tool of the class belongs to.</summary>
/// <remarks>The SDK copies class attributes into each tool's metadata, where <see cref="ToolGroupRegistry"/> reads it.</remarks>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class McpToolGroupAttribute(string groupId) : Attribute
{
    public string GroupId { get; } = groupId;
}
