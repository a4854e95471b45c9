/*
 * Checks a provided key against one key held in memory, fixed at construction.
 */
using System.Threading.Tasks;

namespace Gallerel.Agent.Core.Authentication.XApiKey
{
    public class InMemoryGetApiKeyQuery : IGetApiKeyQuery
    {
        private readonly bool _isSecured;
        private readonly string _apiKey;

        public InMemoryGetApiKeyQuery(bool isSecured, string apiKey)
        {
            _isSecured = isSecured;
            _apiKey = apiKey;
        }

        public Task<bool> Execute(string providedApiKey)
        {
            // When not secured, any key, null included, is accepted; otherwise only an exact,
            // case-sensitive match passes, e.g. "abc" against a stored "ABC" fails.
            var result = true;

            if (_isSecured)
            {
                result = providedApiKey == _apiKey;
            }

            return Task.FromResult(result);
        }

        public bool IsSecured()
        {
            return _isSecured;
        }
    }
}
