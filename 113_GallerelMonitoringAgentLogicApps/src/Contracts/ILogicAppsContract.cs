namespace Gallerel.MonitoringAgent.LogicApps.Contracts
{
    using System.ServiceModel;
    using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
    using Gallerel.Libraries.Contracts.ServiceContracts;
    using System.ServiceModel.Web;

    /// <summary>
    /// Interface ILogicAppsContract
    /// </summary>
    [ServiceContract]
    public interface ILogicAppsContract : IMonitorAgentService
    {
        /// <summary>
        /// Enables the logic app.
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        [OperationContract]
        ApiCollection EnableLogicApp(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Disable logic app.
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        [OperationContract]
        ApiCollection DisableLogicApp(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Clear logic app runs
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        [OperationContract]
        ApiCollection ClearLogicAppRuns(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Lookup Details, for example for displaying detailed information for a failed Run.
        /// </summary>
        [WebGet]
        [OperationContract]
        ApiCollection Details(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// List failed Logic App Runs
        /// </summary>
        [WebGet]
        [OperationContract]
        ApiCollection ListFailedLogicAppRuns(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Resubmits a logic app run.
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        [OperationContract]
        ApiCollection ResubmitLogicAppRun(string resourceName, string categoryName, string applicationName, string identifier);
    }
}
