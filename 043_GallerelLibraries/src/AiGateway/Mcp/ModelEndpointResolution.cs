namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// What came out of working out where a model is served: the endpoint when there is one, and the reason
/// when there is not.
/// </summary>
/// <param name="Endpoint">The resolved endpoint, or null when it could not be resolved.</param>
/// <param name="Problem">Why the endpoint could not be resolved, or null when it was.</param>
public sealed record ModelEndpointResolution(ModelEndpoint? Endpoint, string? Problem);
