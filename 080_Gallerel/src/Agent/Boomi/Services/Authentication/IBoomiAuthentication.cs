namespace Gallerel.Agent.Boomi.Services.Authentication;

/// <summary>
/// Supplies the credentials of the Basic Authorization header sent to the Boomi platform API.
/// </summary>
public interface IBoomiAuthentication
{
    string CreateAuthorizationHeader();
}
