using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Gallerel.Agent.Azure.WebJobs.Contracts
{
    /// <summary>
    /// Defines the <see cref="IActionsWebJobsContract" />.
    /// </summary>
    [ServiceContract]
    public interface IActionsWebJobsContract
    {
        /// <summary>
        /// Starts the web job.
        /// </summary>
        /// <param name="resourceName">The resource name.</param>
        /// <param name="categoryName">The category name.</param>
        /// <param name="applicationName">The application name.</param>
        /// <returns>An API collection for the Collection+JSON format.</returns>
        [OperationContract, WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection StartWebJob(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Stops the web job.
        /// </summary>
        /// <param name="resourceName">The resource name.</param>
        /// <param name="categoryName">The category name.</param>
        /// <param name="applicationName">The application name.</param>
        /// <returns>An API collection for the Collection+JSON format.</returns>
        [OperationContract, WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection StopWebJob(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Runs the web job.
        /// </summary>
        /// <param name="resourceName">The resource name.</param>
        /// <param name="categoryName">The category name.</param>
        /// <param name="applicationName">The application name.</param>
        /// <returns>An API collection for the Collection+JSON format.</returns>
        [OperationContract, WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection RunWebJob(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Downloads the web job output.
        /// </summary>
        /// <param name="resourceName">The resource name.</param>
        /// <param name="categoryName">The category name.</param>
        /// <param name="applicationName">The application name.</param>
        /// <param name="identifier">The identifier.</param>
        /// <returns>An API collection for the Collection+JSON format.</returns>
        [OperationContract, WebGet]
        ApiCollection DownloadWebJobOutput(string resourceName, string categoryName, string applicationName, string identifier);

        /// <summary>
        /// Downloads all the web job output.
        /// </summary>
        /// <param name="resourceName">The resource name.</param>
        /// <param name="categoryName">The category name.</param>
        /// <param name="applicationName">The application name.</param>
        /// <returns>An API collection for the Collection+JSON format.</returns>
        [OperationContract, WebGet]
        ApiCollection DownloadAllWebJobOutput(string resourceName, string categoryName, string applicationName);
    }
}
