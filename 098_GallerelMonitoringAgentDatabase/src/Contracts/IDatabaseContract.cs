using System.ServiceModel;
using System.ServiceModel.Web;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.MonitoringAgent.Database.Contracts
{
  /// <summary>
  ///   <inheritdoc cref="IBaseContract" />
  /// </summary>
  [ServiceContract]
  public interface IDatabaseContract : IMonitorAgentService
  {
    #region Database specific covnentions

    /// <summary>
    ///   Execute command LIST with parameters
    ///   The operation is <see href="https://en.wikipedia.org/wiki/Idempotence">Idempotent</see>.
    ///   The results are cached for default 1 minutes (can be configured in agent).
    /// </summary>
    /// <param name="resourceName">The Resource.Name value. Always URL decoded.</param>
    /// <param name="categoryName">The Category.Name value.</param>
    /// <param name="applicationName">The Application.Name value.</param>
    /// <param name="data">The parameters as JSON.</param>
    /// <returns>Messages in <see cref="Collection_Json" /> format.</returns>
    [OperationContract]
    [WebGet]
    ApiCollection List(string resourceName, string categoryName, string applicationName, string data);

    /// <summary>
    ///   Execute command SELECT
    ///   The operation is <see href="https://en.wikipedia.org/wiki/Idempotence">Idempotent</see>.
    ///   The results are NOT cached.
    /// </summary>
    /// <param name="resourceName">The Resource.Name value. Always URL decoded.</param>
    /// <param name="categoryName">The Category.Name value.</param>
    /// <param name="applicationName">The Application.Name value.</param>
    /// <returns>Messages in <see cref="Collection_Json" /> format.</returns>
    [OperationContract]
    [WebGet]
    ApiCollection Select(string resourceName, string categoryName, string applicationName);

    /// <summary>
    ///   Execute command EDIT
    ///   The operation is <see href="https://en.wikipedia.org/wiki/Idempotence">Idempotent</see>.
    ///   The results are cached for default 1 minutes (can be configured in agent).
    /// </summary>
    /// <param name="resourceName">The Resource.Name value. Always URL decoded.</param>
    /// <param name="categoryName">The Category.Name value.</param>
    /// <param name="applicationName">The Application.Name value.</param>
    /// <returns>Messages in <see cref="Collection_Json" /> format.</returns>
    [OperationContract]
    [WebGet]
    ApiCollection Edit(string resourceName, string categoryName, string applicationName);

    /// <summary>
    ///   Execute command SAVE
    ///   The operation is considered NOT <see href="https://en.wikipedia.org/wiki/Idempotence">Idempotent</see>.
    ///   Set partial source settings.
    /// </summary>
    /// <param name="resourceName">The Resource.Name value. Always URL decoded.</param>
    /// <param name="categoryName">The Category.Name value.</param>
    /// <param name="applicationName">The Application.Name value.</param>
    /// <param name="data">The settings for SQL Server Instance.</param>
    /// <returns>Messages in <see cref="Collection_Json" /> format.</returns>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    ApiCollection Save(string resourceName, string categoryName, string applicationName, string data);

    /// <summary>
    ///   Shrink Database and List all files in database.
    ///   And remove not created directories.
    /// </summary>
    /// <param name="resourceName">The Resource.Name value. Always URL decoded.</param>
    /// <param name="categoryName">The Category.Name value.</param>
    /// <param name="applicationName">The Application.Name value.</param>
    /// <returns>Messages in <see cref="Collection_Json" /> format.</returns>
    [OperationContract]
    [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    ApiCollection Shrink(string resourceName, string categoryName, string applicationName);

    /// <summary>
    ///   Saves the description.
    ///   The operation is considered NOT Idempotent.
    ///   Attaches the parameters to the Reference Link.
    /// </summary>
    /// <param name="resourceName">The Resource.Name value. Always URL decoded.</param>
    /// <param name="categoryName">The Category.Name value.</param>
    /// <param name="applicationName">The Application.Name value.</param>
    /// <param name="data">Settings in Base64 encoded JSON format, found under 'Service Response'.</param>
    /// <returns>Messages in <see cref="Collection_Json" /> format.</returns>
    [OperationContract]
    [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json,
      ResponseFormat = WebMessageFormat.Json)]
    ApiCollection SaveDescription(string resourceName, string categoryName, string applicationName, string data);

    /// <summary>
    ///   The operation is <see href="https://en.wikipedia.org/wiki/Idempotence">Idempotent</see>.
    ///   Execute command LISTACTIONSCRIPTS.
    ///   Lists all available action scripts,
    ///   and properties exposed for each action.
    /// </summary>
    /// <param name="resourceName">The Resource.Name value. Always URL decoded.</param>
    /// <param name="categoryName">The Category.Name value.</param>
    /// <param name="applicationName">The Application.Name value.</param>
    /// <returns>Messages in <see cref="Collection_Json" /> format.</returns>
    [OperationContract]
    [WebGet]
    ApiCollection ListActionScripts(string resourceName, string categoryName, string applicationName);

    /// <summary>
    ///   Executes the action script.
    ///   The operation is considered NOT <see href="https://en.wikipedia.org/wiki/Idempotence">Idempotent</see>.
    ///   Starts the scriptblock.
    /// </summary>
    /// <param name="resourceName">The Resource.Name value. Always URL decoded.</param>
    /// <param name="categoryName">The Category.Name value.</param>
    /// <param name="applicationName">The Application.Name value.</param>
    /// <param name="data">Settings in Base64 encoded JSON format, found under 'Service Response'.</param>
    /// <returns>Messages in <see cref="Collection_Json" /> format.</returns>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    ApiCollection ExecuteActionScript(string resourceName, string categoryName, string applicationName, string data);

    /// <summary>
    ///   Execute command CLEAR
    ///   The operation is considered <see href="https://en.wikipedia.org/wiki/Idempotence">Idempotent</see>.
    ///   Clears all generated alarms from this category.
    ///   Archives Alarms currently generated and kept in system.
    /// </summary>
    /// <param name="resourceName">The Resource.Name value. Always URL decoded.</param>
    /// <param name="categoryName">The Category.Name value.</param>
    /// <param name="applicationName">The Application.Name value.</param>
    /// <returns>Messages in <see cref="Collection_Json" /> format.</returns>
    [OperationContract]
    [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    ApiCollection Clear(string resourceName, string categoryName, string applicationName);

    /// <summary>
    ///   Starts the SQL Server Agent Job.
    ///   The operation is considered NOT <see href="https://en.wikipedia.org/wiki/Idempotence">Idempotent</see>
    ///   .
    ///   Starts the job.
    /// </summary>
    /// <param name="resourceName">The Resource.Name value. Always URL decoded.</param>
    /// <param name="categoryName">The Category.Name value.</param>
    /// <param name="applicationName">The Application.Name value.</param>
    /// <param name="data">Start parameters found under 'Service Response'.</param>
    /// <returns>Messages in <see cref="Collection_Json" /> format.</returns>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    ApiCollection StartSqlJobAt(string resourceName, string categoryName, string applicationName, string data);

    /// <summary>
    ///   Starts the SQL Server Agent Job manually.
    ///   The operation is considered NOT <see href="https://en.wikipedia.org/wiki/Idempotence">Idempotent</see>
    ///   .
    ///   Starts the job.
    /// </summary>
    /// <param name="resourceName">The Resource.Name value. Always URL decoded.</param>
    /// <param name="categoryName">The Category.Name value.</param>
    /// <param name="applicationName">The Application.Name value.</param>
    /// <returns>Messages in <see cref="Collection_Json" /> format.</returns>
    [OperationContract]
    [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    ApiCollection Start(string resourceName, string categoryName, string applicationName);

    /// <summary>
    ///   Stops the Agent Job for 'SQL Jobs', 'SSIS Environment Packages'.
    ///   On 'SQL Instance' stops all Services on named instance.
    ///   Stops agent job(no parameter in jobId).
    ///   Executes command STOP.
    /// </summary>
    /// <param name="resourceName">The Resource.Name value. Always URL decoded.</param>
    /// <param name="categoryName">The Category.Name value.</param>
    /// <param name="applicationName">The Application.Name value.</param>
    /// <returns>Messages in <see cref="Collection_Json" /> format.</returns>
    [OperationContract]
    [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    ApiCollection Stop(string resourceName, string categoryName, string applicationName);

    /// <summary>
    ///   Enables SQL Agent Job.
    ///   The operation is considered NOT <see href="https://en.wikipedia.org/wiki/Idempotence">Idempotent</see>
    ///   ,
    ///   when returns that the job is already enabled.
    /// </summary>
    /// <param name="resourceName">The Resource.Name value. Always URL decoded.</param>
    /// <param name="categoryName">The Category.Name value.</param>
    /// <param name="applicationName">The Application.Name value.</param>
    /// <returns>Messages in <see cref="Collection_Json" /> format.</returns>
    [OperationContract]
    [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    ApiCollection Enable(string resourceName, string categoryName, string applicationName);

    /// <summary>
    ///   Disables SQL Agent Job.
    ///   The operation is considered NOT <see href="https://en.wikipedia.org/wiki/Idempotence">Idempotent</see>
    ///   ,
    ///   when returns that the job is already disabled.
    /// </summary>
    /// <param name="resourceName">The Resource.Name value. Always URL decoded.</param>
    /// <param name="categoryName">The Category.Name value.</param>
    /// <param name="applicationName">The Application.Name value.</param>
    /// <returns>Messages in <see cref="Collection_Json" /> format.</returns>
    [OperationContract]
    [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    ApiCollection Disable(string resourceName, string categoryName, string applicationName);

    /// <summary>
    /// Executes command VIEWEXECUTIONS.
    /// The operation is NOT <see href="https://en.wikipedia.org/wiki/Idempotence">Idempotent</see>.
    /// No results are cached.
    /// </summary>
    /// <remarks>
    /// ExecutionId is sent in Data from Service Request.
    /// No sortOrder is used and no constraints on selected rows are used in query against table [catalog].[executions].
    /// </remarks>
    /// <param name="resourceName">The Resource.Name value. Always URL decoded.</param>
    /// <param name="categoryName">The Category.Name value.</param>
    /// <param name="applicationName">The Application.Name value.</param>
    /// <param name="data">Additional information, sent as Base64 encoded JSON document.</param>
    /// <returns>Messages in <see cref="Collection_Json" /> format.</returns>
    [OperationContract]
    [WebGet]
    ApiCollection ViewSSISExecutions(string resourceName, string categoryName, string applicationName, string data);

    /// <summary>
    /// Fetches the most recent event messages for level 100 - Overview.
    /// The operation is NOT <see href="https://en.wikipedia.org/wiki/Idempotence">Idempotent</see>.
    /// No results are cached.
    /// </summary>
    /// <remarks>
    /// Data from Service Response will be Base64encoded to a format similar to this:
    ///  {
    ///  "Id": 4744372,
    ///  "ProjectName": "DEV-REGION2",
    ///  "PackageName": "SSISREST-DEV.dtsx",
    ///  "EventName": "PackageEnd",
    ///  "Message": "Finished Export CosmosDB (error: 0, warning: 0)",
    ///  "MessageTime": "2023-05-09T13:50:16.69",
    ///  "ExecutionPath": null,
    ///  "PackagePath": "\\ \\Finished Export CosmosDB",
    ///  "SubComponent": null,
    ///  "DataCode": 0,
    ///  "DataType": "DTS.MessageEventType",
    ///  "IconName": "PackageEnd",
    ///  "MessageType": {
    ///  "Value": 40,
    ///  "Description": "OnPostExecute"
    ///  },
    ///  "MessageSourceType": {
    ///  "Value": 30,
    ///  "Description": "TASK Package"
    ///  },
    ///  "StartTime": "2023-05-09T13:50:15.837",
    ///  "Status": "Success",
    ///  "EndTime": "2023-05-09T13:50:16.67"
    ///  }
    /// </remarks>
    /// <param name="resourceName">The Resource.Name value. Always URL decoded.</param>
    /// <param name="categoryName">The Category.Name value.</param>
    /// <param name="applicationName">The Application.Name value.</param>
    /// <param name="data">Additional information, sent as Base64 encoded JSON document.</param>
    /// <returns>Messages in <see cref="Collection_Json" /> format.</returns>
    [OperationContract]
    [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json,
      ResponseFormat = WebMessageFormat.Json)]
    ApiCollection GetSSISEventOverview(string resourceName, string categoryName, string applicationName, string data);

    /// <summary>
    /// Fetches the most recent event messages for level 200 - Event Messages.
    /// The operation is NOT <see href="https://en.wikipedia.org/wiki/Idempotence">Idempotent</see>.
    /// No results are cached.
    /// </summary>
    /// <remarks>
    /// Data from Service Response will be Base64encoded to a format similar to this:
    ///    [ {
    ///  "Id": 28719870,
    ///  "ProjectName": "DEV-REGION2",
    ///  "PackageName": "SSISREST-DEV.dtsx",
    ///  "EventName": "PackageEnd",
    ///  "Message": "Finished Export CosmosDB (error: 0, warning: 0)",
    ///  "MessageTime": "2023-05-09T13:50:16.69",
    ///  "ExecutionPath": null,
    ///  "PackagePath": "\\ \\Finished Export CosmosDB",
    ///  "SubComponent": null,
    ///  "DataCode": 0,
    ///  "DataType": "DTS.MessageEventType",
    ///  "IconName": "PackageEnd",
    ///  "MessageType": {
    ///      "Value": 40,
    ///      "Description": "OnPostExecute"
    ///  },
    ///  "MessageSourceType": {
    ///      "Value": 30,
    ///      "Description": "TASK Package",
    ///      "MessageTableType": {
    ///          "Value": 1,
    ///          "Description": "Any",
    ///          "EventMessageContextMessageTypeDescription": null
    ///      }
    ///  }
    ///    } ]
    /// </remarks>
    /// <param name="resourceName">The Resource.Name value. Always URL decoded.</param>
    /// <param name="categoryName">The Category.Name value.</param>
    /// <param name="applicationName">The Application.Name value.</param>
    /// <param name="data">Additional information, sent as Base64 encoded JSON document.</param>
    /// <returns>Messages in <see cref="Collection_Json" /> format.</returns>
    [OperationContract]
    [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json,
      ResponseFormat = WebMessageFormat.Json)]
    ApiCollection GetSSISEventMessages(string resourceName, string categoryName, string applicationName, string data);

    /// <summary>
    ///   Clears the SSIS Project(s) logs on SSIS Instance. Check both [catalog].[event_messages] and
    ///   [catalog].[operation_messages].
    ///   The operation is considered <see href="https://en.wikipedia.org/wiki/Idempotence">Idempotent</see>.
    /// </summary>
    /// <param name="resourceName">The Resource.Name value. Always URL decoded.</param>
    /// <param name="categoryName">The Category.Name value.</param>
    /// <param name="applicationName">The Application.Name value.</param>
    /// <returns>Messages in <see cref="Collection_Json" /> format.</returns>
    [OperationContract]
    [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    ApiCollection SSISProjectLog_Clear(string resourceName, string categoryName, string applicationName);

    /// <summary>
    ///   Clears SSIS Package Operations on SSIS Instance. Check both [catalog].[event_messages] and
    ///   [catalog].[operation_messages].
    ///   The operation is considered <see href="https://en.wikipedia.org/wiki/Idempotence">Idempotent</see>.
    /// </summary>
    /// <param name="resourceName">The Resource.Name value. Always URL decoded.</param>
    /// <param name="categoryName">The Category.Name value.</param>
    /// <param name="applicationName">The Application.Name value.</param>
    /// <returns>Messages in <see cref="Collection_Json" /> format.</returns>
    [OperationContract]
    [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    ApiCollection SSISPackageClear(string resourceName, string categoryName, string applicationName);

    /// <summary>
    ///   Retrieves SQL Server Log files from configured Log Folder.
    ///   The operation is considered <see href="https://en.wikipedia.org/wiki/Idempotence">Idempotent</see>.
    /// </summary>
    /// <param name="resourceName">The Resource.Name value. Always URL decoded.</param>
    /// <param name="categoryName">The Category.Name value.</param>
    /// <param name="applicationName">The Application.Name value.</param>
    /// <param name="page">Page number 0-n.</param>
    /// <returns>Messages in <see cref="Collection_Json" /> format.</returns>
    [OperationContract]
    [WebGet]
    ApiCollection ViewSqlServerLog(string resourceName, string categoryName, string applicationName, int page);

    /// <summary>
    ///   The operation is <see href="https://en.wikipedia.org/wiki/Idempotence">Idempotent</see>.
    ///   Execute command DETAILS.
    /// </summary>
    /// <param name="resourceName">The Resource.Name value. Always URL decoded.</param>
    /// <param name="categoryName">The Category.Name value.</param>
    /// <param name="applicationName">The Application.Name value.</param>
    /// <returns>Messages in <see cref="Collection_Json" /> format.</returns>
    [OperationContract]
    [WebGet]
    ApiCollection Details(string resourceName, string categoryName, string applicationName);

    /// <summary>
    /// Terminates a running package.
    ///
    /// This invokes the OLE DB Provider’s SSISDB internal stored procedure of [catalog].[stop_operation]
    /// https://learn.microsoft.com/en-us/sql/integration-services/system-stored-procedures/catalog-stop-operation-ssisdb-database
    ///
    /// Ref: https://blog.devart.com/managing-ssis-package-execution-with-stored-procedures.html
    /// </summary>
    /// <param name="resourceName">The Resource.Name value. Always URL decoded.</param>
    /// <param name="categoryName">The Category.Name value.</param>
    /// <param name="applicationName">The Application.Name value.</param>
    /// <param name="data">Additional information, sent as Base64 encoded JSON document.</param>
    /// <returns>Messages in <see cref="Collection_Json" /> format.</returns>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    ApiCollection Terminate(string resourceName, string categoryName, string applicationName, string data);
    #endregion
  }
}
