using System.Net;
using System.ServiceModel;
using LazyCache;
using Gallerel.Agent.Azure.Contracts;
using Gallerel.Agent.Azure.Models;
using Gallerel.Agent.Azure.WebJobs.Contracts;
using Gallerel.Libraries.Api.Exceptions;
using Gallerel.Libraries.Service;

namespace Gallerel.Agent.Azure
{
    /// <summary>
    /// Implements the service api.
    /// </summary>
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Multiple)]
    public partial class ServiceApi : MonitoringAgentServiceApiBase, IAzureContract, IActionsWebJobsContract
    {
        /// <summary>
        ///  A <see cref="IAppCache"/>.
        /// </summary>
        private readonly IAppCache _cache;

        /// <summary>
        /// The cache key configuration
        /// </summary>
        private readonly string _cacheKeyConfiguration;
        /// <summary>
        /// The cache key source
        /// </summary>
        private readonly string _cacheKeySource;
        /// <summary>
        /// The cache key azure subscriptions
        /// </summary>
        private readonly string _cacheKeyAzureSubscriptions;

        /// <summary>
        /// Service that have all Azure Service Sources
        /// </summary>
        private readonly SourceManager _sourceManager;

        /// <summary>
        /// Service Settings as defined in the configuration file.
        /// </summary>
        private readonly ExtendedServiceSettings _settings;

        /// <summary>
        /// Determines whether [is not found exception] [the specified ex].
        /// </summary>
        /// <param name="ex">The ex.</param>
        /// <returns><c>true</c> if [is not found exception] [the specified ex]; otherwise, <c>false</c>.</returns>
        private static bool IsNotFoundException(ApiResponseException ex)
        {
            // Only an HTTP 404 status counts as not found; any other failure status, such as 403
            // or 500, returns false so the caller handles it as a real error. The check reads
            // ex.Response directly, so an exception thrown without a response would fail here
            // instead of returning false.
            return ex.Response.StatusCode == HttpStatusCode.NotFound;
        }
    }
}
