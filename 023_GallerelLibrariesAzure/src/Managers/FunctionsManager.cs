/*
 * Forwards an absolute URL as a GET through the connection manager kept by _BaseResourceManager
 * and returns the ApiResponse unchanged.
 */
using VALRITO.Libraries.Api;

namespace Gallerel.Libraries.Azure.Managers
{
    public partial class FunctionsManager : _BaseResourceManager, IFunctionsManager
    {
        public FunctionsManager(ref IAzureConnectionManager azureConnectionManager, string subscriptionId, string resourceGroup, string subscriptionName) : base(ref azureConnectionManager, subscriptionId, resourceGroup, subscriptionName) { }

        public ApiResponse GetRequest(string url)
        {
            return this._azureConnectionManager.GetRequest(url);
        }
    }
}
