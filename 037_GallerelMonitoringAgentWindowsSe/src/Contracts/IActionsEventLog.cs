/*
 * Declares the WCF web contract for event log actions: a wrapped-body POST that clears a log and a
 * paged, filtered GET listing. Both are addressed by resource, category and application name and
 * return an ApiCollection.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.MonitoringAgent.WindowsServer.Models;

namespace Gallerel.MonitoringAgent.WindowsServer.Contracts
{
    [ServiceContract]
    public interface IActionsEventLog
    {
        [OperationContract]
        [WebInvoke(Method = Constants.HttpMethodPost, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection EventLog_Clear(
            string resourceName, string categoryName, string applicationName
        );

        /// <summary>
        /// Only page is typed as int; the event id, the date bounds and the four level switches all
        /// arrive as strings from the query.
        /// </summary>
        [OperationContract]
        [WebGet]
        ApiCollection EventLog_List
        (
            string resourceName, string categoryName, string applicationName, int page, string filterLogText, string serverName,
            string filterProviderName, string EventId, string dateTimeFrom, string dateTimeTo, string levelInformation,
            string levelWarning, string levelError, string levelCritical);
    }
}
