/*
 * Contract asking an agent for the dynamic values of one named resource.
 */
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Gallerel.Libraries.Contracts.ServiceContracts.MonitorAgent
{
    [ServiceContract]
    public interface IDynamicValues
    {
        /// <summary>
        /// A GET, so the names come from the query string.
        /// </summary>
        [OperationContract]
        [WebGet]
        ApiCollection DynamicValues(string resourceName, string categoryName, string applicationName);
    }
}
