namespace Gallerel.Agent.Database.DataPipelines;

/// <summary>
/// Names the message type a union type carries on the data pipelines, and the types it extends.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class MessageTypeAttribute(string name) : Attribute
{
    public string Name { get; } = name;

    public string? Description { get; set; }

    public string[] Extends { get; set; } = [];
}
