namespace Gallerel.Agent.FileFolder.Models
{
    /// <summary>
    /// Represents a unique identifier for a resource within the system
    /// </summary>
    public readonly record struct ResourceKey(
        string Name,
        int CategoryId,
        int ApplicationId);
}
