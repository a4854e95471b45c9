/*
 * Scheduled-task operations. Enable, disable, run and clear are POSTs with wrapped bodies. Viewing
 * history and a removal call are GETs, and saving takes a JSON data string. Every call names its
 * task through resource, category and application names.
 */
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Gallerel.MonitoringAgent.WindowsServer.Contracts
{
    [ServiceContract]
    public interface IActionsWindowsScheduledTasks
    {
        /// <summary>
        /// WrappedRequest puts the three names into one body object keyed by parameter name, e.g.
        /// {"resourceName":"a","categoryName":"b","applicationName":"c"}. Request and response
        /// formats are left to the endpoint defaults.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection WindowsScheduledTask_Enable(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection WindowsScheduledTask_Disable(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection WindowsScheduledTask_Run(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection WindowsScheduledTask_Clear(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Every filter arrives as query-string text except page, which is an int. The dates, event
        /// id and level flags are strings in this signature, so turning them into typed values is
        /// up to the implementing method.
        /// </summary>
        [OperationContract]
        [WebGet]
        ApiCollection WindowsScheduledTask_ViewHistory(string resourceName,
            string categoryName, string applicationName, int page, string filterLogText, string filterProviderName, string eventId, string dateTimeFrom, string dateTimeTo, string levelInformation, string levelWarning, string levelError, string levelCritical);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection WindowsScheduledTask_Save(string resourceName, string categoryName, string applicationName, string data);

        [OperationContract]
        [WebGet]
        ApiCollection WindowsScheduledTask_RemoveSpecific(string resourceName, string categoryName, string applicationName);
    }
}
