using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Gallerel.Libraries.Contracts.ServiceContracts
{
    /// <summary>
    /// Operations every classic service answers; each is served at its own name, e.g. GET /IsAlive.
    /// </summary>
    [ServiceContract]
    public interface IBaseContract
    {
        [OperationContract]
        [WebGet]
        bool IsAlive();

        [OperationContract]
        [WebGet]
        ApiCollection Information();

        [OperationContract]
        [WebGet]
        ApiCollection Actions(string filter = "");

        [OperationContract]
        [WebGet]
        ApiCollection Configuration();

        /// <summary>
        /// The body is the settings JSON sent as one JSON string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PUT")]
        ApiCollection SaveConfiguration(string configuration);

        [OperationContract]
        [WebGet]
        ApiCollection DiagnosticsDownload();
    }
}
