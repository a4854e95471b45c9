/*
 * Returns access tokens as strings for two Azure APIs, each chosen by a key.
 */
namespace Gallerel.Agent.AzureLogicApps.Services.Abstraction
{
    public interface ITokenService
    {
        Task<string> GetTokenForAzureApi(string key);
        Task<string> GetTokenForAzureResourceApi(string key);
    }
}
