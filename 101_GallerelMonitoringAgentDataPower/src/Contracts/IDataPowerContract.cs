using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Gallerel.MonitoringAgent.DataPower.Contracts
{
    /// <summary>
    /// Web service of the DataPower agent: the base routes, Source and the configuration routes,
    /// plus the notification list of a notification rule.
    /// </summary>
    [ServiceContract]
    public interface IDataPowerContract : IMonitorAgentService
    {
        [OperationContract]
        [WebGet]
        ApiCollection ListNotifications(string resourceName, string categoryName, string applicationName, int page);

        [OperationContract]
        [WebGet]
        ApiCollection Metrics(string filter = "");

        [OperationContract]
        [WebGet]
        ApiCollection DynamicValues(string resourceName, string categoryName, string applicationName);
    }
}
