/*
 * Declares the WCF service contract for the Logic Apps agent, adding six operations to the
 * monitor-agent and base contracts. Each operation finds its target by resource, category and
 * application name, and ResubmitLogicAppRun also takes an identifier for the run. Operations that
 * change state are POST requests with their arguments wrapped in the body. Details and
 * ListFailedLogicAppRuns are GET requests, so their arguments travel in the query string.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Contracts.ServiceContracts;

namespace Gallerel.Agent.LogicApps.Contracts
{
    [ServiceContract]
    public interface ILogicAppsContract : IMonitorAgentService, IBaseContract
    {
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection EnableLogicApp(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection DisableLogicApp(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection ClearLogicAppRuns(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebGet]
        ApiCollection Details(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebGet]
        ApiCollection ListFailedLogicAppRuns(string resourceName, string categoryName, string applicationName);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection ResubmitLogicAppRun(string resourceName, string categoryName, string applicationName, string identifier);
    }
}
