/*
 * Defines the WCF web service contract of the BizTalk agent, through which callers view and act on
 * BizTalk resources and message instances. Every operation returns an ApiCollection and takes
 * resourceName, categoryName and applicationName first to name its target. WebGet operations are
 * HTTP GETs, and WCF binds their arguments from the query string by parameter name. WebInvoke
 * operations are POSTs that declare either JSON request and response formats or a wrapped request
 * body. Several actions come in families that share one signature, such as the FromApplication set
 * and the WithComment pairs, so a client can build those calls the same way.
 */
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Contracts.ServiceContracts.MonitorAgent;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Gallerel.MonitoringAgent.BizTalk.Contracts
{
    /// <summary>
    /// ServiceContract with no arguments leaves the contract name at its default, the interface
    /// name, and clients see that name in the service metadata.
    /// </summary>
    [ServiceContract()]
    public interface IBizTalkContract : IMonitorAgentService_Metrics_DynamicValues, IBaseContract, IMonitorAgentService, IMetrics, IDynamicValues
    {
        /// <summary>
        /// This GET still takes a data string, and because that string travels in the query string
        /// the caller has to URL-encode it.
        /// </summary>
        [OperationContract()]
        [WebGet()]
        ApiCollection ExpandSuspendedInstanceDetails(string resourceName, string categoryName, string applicationName, string data);

        [OperationContract()]
        [WebGet()]
        ApiCollection GroupHostInstancesAudit(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// WCF binds page from the query string and converts it to int, so a non-numeric value is
        /// rejected before the implementation runs.
        /// </summary>
        [OperationContract()]
        [WebGet()]
        ApiCollection ManageInstances(string resourceName, string categoryName, string applicationName, int page);

        /// <summary>
        /// Both date bounds, reasonsIds and the other filters all arrive as strings, so the
        /// implementation decides how to parse them and what list format reasonsIds uses.
        /// </summary>
        [OperationContract()]
        [WebGet()]
        ApiCollection SuspendedInstances(string resourceName, string categoryName, string applicationName, int page, string dateTimeFrom,
            string dateTimeTo, string errorDescription, string reasonsIds, string activityIdentity, string filterApplicationName);

        /// <summary>
        /// The download comes back as an ApiCollection like every other result, not as a raw
        /// stream, and identifier is its only argument beyond the target triple.
        /// </summary>
        [OperationContract()]
        [WebGet()]
        ApiCollection CSV_Download(string resourceName, string categoryName, string applicationName, string identifier);

        /// <summary>
        /// Uses the same ten parameter names as SuspendedInstances, so one filter query string can
        /// be sent to either operation.
        /// </summary>
        [OperationContract()]
        [WebGet()]
        ApiCollection SuspendedInstancesHistory(string resourceName, string categoryName, string applicationName, int page, string dateTimeFrom,
            string dateTimeTo, string errorDescription, string reasonsIds, string activityIdentity, string filterApplicationName);

        /// <summary>
        /// Paged by the same int page argument as ManageInstances.
        /// </summary>
        [OperationContract()]
        [WebGet()]
        ApiCollection BizTalkOverView(string resourceName, string categoryName, string applicationName, int page);

        /// <summary>
        /// BodyStyle is not set, so the endpoint's web behavior default decides how the five
        /// parameters map onto the JSON body. Start, Restart and the other JSON POSTs depend on the
        /// same setting.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection Stop(string resourceName, string categoryName, string applicationName, string userIdentity, string data);

        /// <summary>
        /// WrappedRequest makes the POST body an object with one member per parameter name, while
        /// the response stays unwrapped.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection Unenlist(string resourceName, string categoryName, string applicationName, string userIdentity);

        /// <summary>
        /// Has the same signature and body style as Unenlist, so a client can build both request
        /// bodies the same way.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection Enlist(string resourceName, string categoryName, string applicationName, string userIdentity);

        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection Start(string resourceName, string categoryName, string applicationName, string userIdentity, string data);

        /// <summary>
        /// Start, Stop and Restart share one signature and the same JSON formats, and differ only
        /// in operation name.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection Restart(string resourceName, string categoryName, string applicationName, string userIdentity, string data);

        [OperationContract()]
        [WebGet()]
        ApiCollection Details(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Enable and Disable use the wrapped body and take no data, unlike their FromApplication
        /// counterparts.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection Enable(string resourceName, string categoryName, string applicationName, string userIdentity);

        /// <summary>
        /// Five more FromApplication operations follow with this exact signature and the same JSON
        /// formats. Each adds a data string that Enable, Disable, Enlist and Unenlist lack.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection EnableFromApplication(string resourceName, string categoryName, string applicationName, string userIdentity, string data);

        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection StartFromApplication(string resourceName, string categoryName, string applicationName, string userIdentity, string data);

        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection StopFromApplication(string resourceName, string categoryName, string applicationName, string userIdentity, string data);

        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection DisableFromApplication(string resourceName, string categoryName, string applicationName, string userIdentity, string data);

        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection EnlistFromApplication(string resourceName, string categoryName, string applicationName, string userIdentity, string data);

        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection UnenlistFromApplication(string resourceName, string categoryName, string applicationName, string userIdentity, string data);

        /// <summary>
        /// A POST with JSON formats but no userIdentity, unlike the FromApplication operations
        /// before it.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection ViewSchema(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// The GET counterpart to ViewSchema: it takes identifier in the query string instead of a
        /// posted data string.
        /// </summary>
        [OperationContract()]
        [WebGet()]
        ApiCollection DownloadSchema(string resourceName, string categoryName, string applicationName, string identifier);

        [OperationContract()]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection Disable(string resourceName, string categoryName, string applicationName, string userIdentity);

        [OperationContract()]
        [WebGet()]
        ApiCollection List(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Terminate, resume, suppress, unsuppress and remove-blocking-message each come as a plain
        /// and a WithComment operation with identical parameters. Any comment therefore has no
        /// argument of its own and must be carried inside data.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection TerminateInstances(string resourceName, string categoryName, string applicationName, string userIdentity, string data);

        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection TerminateInstancesWithComment(string resourceName, string categoryName, string applicationName, string userIdentity, string data);

        /// <summary>
        /// Suspend is the one instance action here with no WithComment variant.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SuspendInstances(string resourceName, string categoryName, string applicationName, string userIdentity, string data);

        /// <summary>
        /// The All operations take no data, so the target triple alone fixes which instances they
        /// act on, and they use the wrapped request body.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection SuspendAllInstances(string resourceName, string categoryName, string applicationName, string userIdentity);

        [OperationContract()]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection TerminateAllInstances(string resourceName, string categoryName, string applicationName, string userIdentity);

        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection ResumeInstances(string resourceName, string categoryName, string applicationName, string userIdentity, string data);

        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection ResumeInstancesWithComment(string resourceName, string categoryName, string applicationName, string userIdentity, string data);

        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SuppressInstancesWithComment(string resourceName, string categoryName, string applicationName, string userIdentity, string data);

        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection UnsuppressInstancesWithComment(string resourceName, string categoryName, string applicationName, string userIdentity, string data);

        /// <summary>
        /// Has the same signature and JSON formats as the WithComment actions.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection AddComment(string resourceName, string categoryName, string applicationName, string userIdentity, string data);

        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SuppressInstances(string resourceName, string categoryName, string applicationName, string userIdentity, string data);

        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection UnsuppressInstances(string resourceName, string categoryName, string applicationName, string userIdentity, string data);

        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection RemoveBlockingMessage(string resourceName, string categoryName, string applicationName, string userIdentity, string data);

        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection RemoveBlockingMessageWithComment(string resourceName, string categoryName, string applicationName, string userIdentity, string data);

        [OperationContract()]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection ResumeAllInstances(string resourceName, string categoryName, string applicationName, string userIdentity);

        /// <summary>
        /// Takes identifier like CSV_Download and DownloadSchema, and likewise answers with an
        /// ApiCollection.
        /// </summary>
        [OperationContract()]
        [WebGet()]
        ApiCollection Download(string resourceName, string categoryName, string applicationName, string identifier);

        /// <summary>
        /// The only POST here that takes data with a wrapped request, so data is sent as a named
        /// member of the body alongside userIdentity.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection RemoveOrphanedInstances(string resourceName, string categoryName, string applicationName, string userIdentity, string data);

        /// <summary>
        /// A wrapped request with no data, so the target triple and userIdentity are all it
        /// receives.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection RepairRefCountsForAllMessages(string resourceName, string categoryName, string applicationName, string userIdentity);

        [OperationContract()]
        [WebGet()]
        ApiCollection Tracking(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// SaveThresholds, SaveSqlAgentJobs, SaveSuspendedInstances, SaveActiveInstances and
        /// SaveInstances take no userIdentity, while SaveTracking, SaveDescription and
        /// SaveBizTalkTracking do.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SaveThresholds(string resourceName, string categoryName, string applicationName, string data);

        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SaveSqlAgentJobs(string resourceName, string categoryName, string applicationName, string data);

        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SaveTracking(string resourceName, string categoryName, string applicationName, string userIdentity, string data);

        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SaveDescription(string resourceName, string categoryName, string applicationName, string userIdentity, string data);

        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SaveSuspendedInstances(string resourceName, string categoryName, string applicationName, string data);

        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SaveActiveInstances(string resourceName, string categoryName, string applicationName, string data);

        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SaveInstances(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Has the same signature as SaveTracking, so one request body shape fits both.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SaveBizTalkTracking(string resourceName, string categoryName, string applicationName, string userIdentity, string data);

        /// <summary>
        /// The image is delivered inside an ApiCollection, like every other result of this
        /// contract.
        /// </summary>
        [OperationContract()]
        [WebGet()]
        ApiCollection GetOrchestrationImage(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// The only GET operation that takes userIdentity, so that value appears in the request
        /// URL.
        /// </summary>
        [OperationContract()]
        [WebGet()]
        ApiCollection Edit(string resourceName, string categoryName, string applicationName, string userIdentity);

        [OperationContract()]
        [WebGet()]
        ApiCollection BizTalkGroupInformation(string resourceName, string categoryName, string applicationName);

        [OperationContract()]
        [WebGet()]
        ApiCollection InstanceInformationOverview(string resourceName, string categoryName, string applicationName);
    }
}
