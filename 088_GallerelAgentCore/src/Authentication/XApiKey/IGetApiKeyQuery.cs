/*
 * Contract for checking whether requests need a key and whether a supplied key matches.
 */
using System.Threading.Tasks;

namespace Gallerel.Agent.Core.Authentication.XApiKey
{
    public interface IGetApiKeyQuery
    {
        bool IsSecured();
        Task<bool> Execute(string providedApiKey);
    }
}
