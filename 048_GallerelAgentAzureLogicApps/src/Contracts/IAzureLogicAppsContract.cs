/*
 * Declares a WCF service contract whose operations are exposed over HTTP. Each operation
 * identifies its target by resourceName, categoryName and applicationName, and returns an
 * ApiCollection. Operations that only read or display data are GET requests, so their arguments
 * come from the query string. Actions that change state are POST requests with WrappedRequest
 * bodies, so callers send one object whose members are named after the method parameters. Extra
 * payloads such as data or identifier arrive as plain strings, and this contract places no
 * structure on them.
 */
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

using System.ServiceModel;
using System.ServiceModel.Web;

using WebGetAttribute = System.ServiceModel.Web.WebGetAttribute;

namespace Gallerel.Agent.AzureLogicApps.Contracts
{
    [ServiceContract]
    public interface IAzureLogicAppsContract : IMonitorAgentService, IBaseContract
    {
        /// <summary>
        /// Details, Edit and Statistics all take the same three keys, so one address triple is
        /// enough to reach every view of an application.
        /// </summary>
        [OperationContract]
        [WebGet]
        ApiCollection Details(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebGet]
        ApiCollection Edit(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebGet]
        ApiCollection Statistics(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Save is the only operation that sets JSON explicitly for both request and response; the
        /// other POST operations use the endpoint's default message format.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection Save(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// All filters travel as query-string values, so the date range and status ids are untyped
        /// strings here, and page selects a slice of the history.
        /// </summary>
        [OperationContract]
        [WebGet]
        ApiCollection WorkflowRunsHistory(string resourceName, string categoryName, string applicationName, int page,
            string dateTimeFrom, string dateTimeTo, string statusCodeIds);

        /// <summary>
        /// Unlike ClearWorkflowRuns below, this takes no data argument, so its scope is set by the
        /// three keys alone.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection
            ClearAllFailedWorkflowRuns(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection ClearWorkflowRuns(string resourceName, string categoryName, string applicationName, string data);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection IgnoreEvaluation(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection EnableLogicApp(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection DisableLogicApp(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection Inactivate(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// The page argument pages through the failed runs, just as it does in WorkflowRunsHistory.
        /// </summary>
        [OperationContract]
        [WebGet]
        ApiCollection ListFailedWorkflowRuns(string resourceName, string categoryName, string applicationName,
            int page);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection
            ResubmitWorkflowRuns(string resourceName, string categoryName, string applicationName, string data);

        [OperationContract]
        [WebGet]
        ApiCollection RunWithPayloadModal(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection Run(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// This is a GET that also takes an identifier, which goes beyond the application triple to
        /// pick the portal target.
        /// </summary>
        [OperationContract]
        [WebGet]
        ApiCollection GoToAzurePortal(string resourceName, string categoryName, string applicationName,
            string identifier);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection UpdateWorkFlowRunDetails(string resourceName, string categoryName, string applicationName,
            string data);

        [OperationContract]
        [WebGet]
        ApiCollection DiagnosticsSettings(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Creating and deleting diagnostics settings both take a data string; reading them with
        /// DiagnosticsSettings needs only the keys.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection CreateDiagnosticsSettings(string resourceName, string categoryName, string applicationName,
            string data);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection DeleteDiagnosticsSettings(string resourceName, string categoryName, string applicationName,
            string data);

    }
}
