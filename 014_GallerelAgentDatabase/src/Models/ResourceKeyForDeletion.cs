namespace Gallerel.Agent.Database.Models;

/// <summary>
/// Identifies a reported resource for deletion tracking.
/// </summary>
public record ResourceKeyForDeletion(string ResourceName, string CategoryType, string ApplicationName);
