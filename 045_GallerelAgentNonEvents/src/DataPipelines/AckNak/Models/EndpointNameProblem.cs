namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;

/// <summary>
/// One 'Endpoint ID' value that could not be mapped to an Endpoint ID, for the collector to report in the monitored resource log text.
/// </summary>
/// <param name="Name">The original 'Endpoint ID' name from the Log View configuration.</param>
public sealed record EndpointNameProblem(string Name);
