namespace Gallerel.Core.McpServer.Tools;

/// <summary>
/// A curated tool group - one coherent slice of Gallerel that a host client
/// can reason about as a chunk. <c>Id</c> is the stable machine value written
/// into <c>Tool.Meta</c>; <c>Title</c> is the human label;
/// <c>Order</c> fixes the display sequence.
/// </summary>
public sealed record ToolGroup(string Id, string Title, int Order);
