namespace Gallerel.Core.McpServer.Tools;

/// <summary>Marks a tool (or every tool of a class) whose results <see cref="SecretRedaction"/> masks before they leave the server.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = false)]
public sealed class RedactsSecretsAttribute : Attribute
{
}
