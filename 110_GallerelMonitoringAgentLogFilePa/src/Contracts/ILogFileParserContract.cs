/*
 * Declares the web service operations for log file parsing, exposed over WCF with REST-style
 * bindings. Every operation is addressed by resource, category and application names and answers
 * with an ApiCollection. Reads use GET; Save, Delete and ClearErrors use POST with an extra data
 * string.
 */
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Gallerel.MonitoringAgent.LogFileParser.Contracts
{
    [ServiceContract]
    public interface ILogFileParserContract : IMonitorAgentService
    {
        [OperationContract]
        [WebGet]
        ApiCollection Edit(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// WrappedRequest makes the POST body carry all four parameters as named members, not just
        /// data on its own.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection Save(string resourceName, string categoryName, string applicationName, string data);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection Delete(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// With WebGet, page arrives as a URI query value and must parse as an int.
        /// </summary>
        [OperationContract]
        [WebGet]
        ApiCollection ShowErrorReport(string resourceName, string categoryName, string applicationName, int page);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection ClearErrors(string resourceName, string categoryName, string applicationName, string data);

        [OperationContract]
        [WebGet]
        ApiCollection ShowLogFiles(string resourceName, string categoryName, string applicationName, int page);

        /// <summary>
        /// Unlike the POST operations, identifier is passed in the URI.
        /// </summary>
        [OperationContract]
        [WebGet]
        ApiCollection DownloadLogFile(string resourceName, string categoryName, string applicationName, string identifier);

        [OperationContract]
        [WebGet]
        ApiCollection DownloadAllLogFiles(string resourceName, string categoryName, string applicationName, string identifier);
    }
}
