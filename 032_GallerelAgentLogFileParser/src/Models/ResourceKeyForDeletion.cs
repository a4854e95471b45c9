namespace Gallerel.Agent.LogFileParser.Models;

/// <summary>
/// Identifies a monitored resource for deletion tracking; equal when name, category and application are equal.
/// </summary>
public record ResourceKeyForDeletion(string Name, string CategoryType, string ApplicationName);
