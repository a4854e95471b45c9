using Gallerel.Agent.NonEvents.Models.Settings.Interfaces;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// The answer to whether an Endpoint name exists in the database behind a view.
/// </summary>
public enum EndpointNameCheckOutcome
{
    /// <summary>The name is one of the database's Endpoints.</summary>
    Found,

    /// <summary>The whole Endpoint list was read and the name is not in it.</summary>
    NotFound,

    /// <summary>The list could not be read completely, so no answer can be given.</summary>
    Unavailable
}

/// <summary>
/// Looks Endpoint names up in the database behind a view.
/// </summary>
public interface IEndpointNameCheckService
{
    Task<EndpointNameCheckOutcome> CheckAsync(IBaseView view, string name, CancellationToken cancellationToken);

    /// <summary>Forgets the refused credentials and the throttled warnings of the day.</summary>
    void Reset();
}
