/*
 * Agent service contracts: the base operations plus Source and configuration export and import,
 * then two contracts adding metrics and dynamic values by interface inheritance.
 */
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Contracts.ServiceContracts.MonitorAgent;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Gallerel.Libraries.Contracts.ServiceContracts
{
    [ServiceContract]
    public interface IMonitorAgentService : IBaseContract
    {
        [OperationContract]
        [WebGet]
        Source Source();

        [OperationContract]
        [WebGet]
        ApiCollection ExportConfiguration();

        /// <summary>
        /// A PUT with one string parameter; under NewtonsoftJsonBehavior the body is read as one
        /// Json string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PUT")]
        ApiCollection ImportConfiguration(string settings);
    }

    [ServiceContract]
    public interface IMonitorAgentService_Metrics : IMonitorAgentService, IMetrics
    {
    }

    [ServiceContract]
    public interface IMonitorAgentService_Metrics_DynamicValues : IMonitorAgentService_Metrics, IDynamicValues
    {
    }
}
