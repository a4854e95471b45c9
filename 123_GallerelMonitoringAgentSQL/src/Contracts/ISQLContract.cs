/*
 * Declares the web endpoints of the SQL monitoring agent as a WCF contract that is reachable over
 * plain HTTP through the WebGet and WebInvoke bindings. Every operation names its target with
 * resourceName, categoryName and applicationName, and every operation answers with an
 * ApiCollection. GET operations load an item for editing, start a new one, show details, or page
 * through history and logs, and they read their arguments from the query string. POST operations
 * save settings or act on a job, and their arguments are wrapped in the request body.
 * Implementations must also satisfy IMonitorAgentService, which this contract extends.
 */
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.MonitoringAgent.SQL.Models.Settings;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Gallerel.MonitoringAgent.SQL.Contracts
{
    /// <summary>
    /// No Name or Namespace is set, so WCF publishes the contract under the interface name, and
    /// renaming the interface changes the contract that clients see.
    /// </summary>
    [ServiceContract]
    public interface ISQLContract : IMonitorAgentService // Do not inherit other inherited interfaces and methods
    {
        // IBaseContract

        // SQL Statements
        [WebGet]
        [OperationContract]
        ApiCollection EditStatement(
            string resourceName,
            string categoryName,
            string applicationName);

        /// <summary>
        /// WrappedRequest makes the POST body a single wrapper whose members are named after these
        /// parameters, so renaming a parameter breaks existing callers.
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        [OperationContract]
        ApiCollection SaveStatement(
            string resourceName,
            string categoryName,
            string applicationName, 
            string newDisplayName, 
            int newApplicationId, 
            int commandType,
            string description,
            string executeCommand);

        /// <summary>
        /// Takes the same three identifying arguments as EditStatement; the attributes are listed
        /// in a different order, which has no effect.
        /// </summary>
        [OperationContract]
        [WebGet]
        ApiCollection NewStatement(
            string resourceName,
            string categoryName,
            string applicationName);

        // SQL Size Checks
        [WebGet]
        [OperationContract]
        ApiCollection EditSizeCheck(
            string resourceName,
            string categoryName,
            string applicationName);

        /// <summary>
        /// The thresholds arrive as int, while ISizeBase declares the same sizes as long, so this
        /// operation cannot carry values above int.MaxValue.
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        [OperationContract]
        ApiCollection SaveSizeCheck(
            string resourceName,
            string categoryName,
            string applicationName, 
            int errorSizeMB, 
            int warningSizeMB,
            int transactionLogWarningSizeMB,
            int transactionLogErrorSizeMB,
            string description,
            int applicationId);

        // SQL Azure Size Checks
        [WebGet]
        [OperationContract]
        ApiCollection EditSizeCheckAzure(
            string resourceName,
            string categoryName,
            string applicationName);

        /// <summary>
        /// Unlike SaveSizeCheck, this has no transaction log limits and the two thresholds carry no
        /// MB suffix; sizeEvaluationType (Percent or Megabyte) is sent alongside them.
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        [OperationContract]
        ApiCollection SaveSizeCheckAzure(
            string resourceName, 
            string categoryName,
            string applicationName,
            int errorSize,
            int warningSize,
            SizeEvaluationType sizeEvaluationType,
            string description,
            int applicationId);

        [WebGet]
        [OperationContract]
        ApiCollection EditSqlJob(
            string resourceName,
            string categoryName,
            string applicationName);

        /// <summary>
        /// Both time spans are plain strings, so WCF does no format check on them and the
        /// implementing service must parse them; durationWarning and durationError are separate
        /// ints.
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        [OperationContract]
        ApiCollection SaveSqlJob(
            string resourceName,
            string categoryName,
            string applicationName,
            int applicationId,
            string description,
            string warningTimeSpan,
            string errorTimeSpan,
            int durationWarning,
            int durationError,
            bool expectedState);

        /// <summary>
        /// Requests and responses are JSON here, and data is bound as one string member of the JSON
        /// wrapper, so the implementing service has to parse any structure inside it.
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat=WebMessageFormat.Json, ResponseFormat=WebMessageFormat.Json)]
        [OperationContract]
        ApiCollection SavePartialInterval(
            string resourceName,
            string categoryName,
            string applicationName,
            string data);

        /// <summary>
        /// selectedStep arrives as a string, so the implementing service does any conversion to a
        /// step.
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        [OperationContract]
        ApiCollection StartSqlJobAtStep(
          string resourceName,
          string categoryName,
          string applicationName,
          string selectedStep);

        /// <summary>
        /// Start, stop, enable and disable take only the three identifying arguments and, like the
        /// save operations, are bound to POST rather than GET.
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        [OperationContract]
        ApiCollection StartSqlJob(
          string resourceName,
          string categoryName,
          string applicationName);

        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        [OperationContract]
        ApiCollection StopSqlJob(
          string resourceName,
          string categoryName,
          string applicationName);

        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        [OperationContract]
        ApiCollection EnableSqlJob(
          string resourceName,
          string categoryName,
          string applicationName);

        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        [OperationContract]
        ApiCollection DisableSqlJob(
          string resourceName,
          string categoryName,
          string applicationName);

        /// <summary>
        /// Bound to GET with no step argument, whereas StartSqlJobAtStep posts a selectedStep.
        /// </summary>
        [WebGet]
        [OperationContract]
        ApiCollection StartSqlJobSelectStep(
           string resourceName,
           string categoryName,
           string applicationName);

        /// <summary>
        /// page is read from the query string and converted to int by WCF, so a non-numeric value
        /// fails the request before the implementation runs; the same holds for the other paged
        /// views.
        /// </summary>
        [WebGet]
        [OperationContract]
        ApiCollection ViewSqlJobHistory(
          string resourceName,
          string categoryName,
          string applicationName,
          int page);

        [WebGet]
        [OperationContract]
        ApiCollection ViewSSISExecutions(
          string resourceName,
          string categoryName,
          string applicationName,
          int page);

        /// <summary>
        /// Like SavePartialInterval, this uses JSON in both directions and packs its extra
        /// arguments into the data string.
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat=WebMessageFormat.Json)]
        [OperationContract]
        ApiCollection GetSSISEventOverView(
          string resourceName,
          string categoryName,
          string applicationName,
          string data);

        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat=WebMessageFormat.Json)]
        [OperationContract]
        ApiCollection GetSSISEventMessages(
          string resourceName,
          string categoryName,
          string applicationName,
          string data);

        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        [OperationContract]
        ApiCollection SSISProjectLog_Clear(
          string resourceName,
          string categoryName,
          string applicationName);

        [WebGet]
        [OperationContract]
        ApiCollection EditPartialInterval(
          string resourceName,
          string categoryName,
          string applicationName,
          int page);

        [WebGet]
        [OperationContract]
        ApiCollection EditSqlBackup(
          string resourceName,
          string categoryName,
          string applicationName);

        /// <summary>
        /// Takes its warning and error time spans as strings, as SaveSqlJob does, but has no
        /// duration limits or expected state.
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        [OperationContract]
        ApiCollection SaveSqlBackup(
          string resourceName,
          string categoryName,
          string applicationName,
          int applicationId,
          string description,
          string warningTimeSpan,
          string errorTimeSpan);

        [WebGet]
        [OperationContract]
        ApiCollection ViewSqlServerLog(
          string resourceName,
          string categoryName,
          string applicationName,
          int page);

        [WebGet]
        [OperationContract]
        ApiCollection Details(
           string resourceName,
           string categoryName,
           string applicationName);
    }
}
