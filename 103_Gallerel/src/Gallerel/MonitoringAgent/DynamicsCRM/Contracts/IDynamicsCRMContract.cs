using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Contracts
{
    /// <summary>
    /// Web service of the Dynamics CRM agent: the base routes, Source and the configuration
    /// routes, plus the history of a workflow or processing step and the users of an instance.
    /// </summary>
    [ServiceContract]
    public interface IDynamicsCRMContract : IMonitorAgentService
    {
        [OperationContract]
        [WebGet]
        ApiCollection WorkflowHistory(string resourceName, string categoryName, string applicationName, int page);

        [OperationContract]
        [WebGet]
        ApiCollection ExportWorkflowHistory(string resourceName, string categoryName, string applicationName, string delimiter);

        [OperationContract]
        [WebGet]
        ApiCollection InactiveUsers(string resourceName, string categoryName, string applicationName, int page);

        [OperationContract]
        [WebGet]
        ApiCollection ExportInactiveUsers(string resourceName, string categoryName, string applicationName, string delimiter);

        [OperationContract]
        [WebGet]
        ApiCollection UserLogins(string resourceName, string categoryName, string applicationName);
    }
}
