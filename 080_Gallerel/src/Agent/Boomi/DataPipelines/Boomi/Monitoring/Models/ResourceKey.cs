namespace Gallerel.Agent.Boomi.DataPipelines.Boomi.Monitoring.Models;

/// <summary>
/// Identifies one resource of a processor: its name, the application it is reported under and its category.
/// </summary>
public record ResourceKey(string Name, string Application, int CategoryId);
