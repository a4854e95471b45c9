/*
 * Declares the WCF web endpoint for inspecting and managing a monitored message queue. Every
 * operation picks its target with the same resourceName, categoryName and applicationName
 * parameters and returns an ApiCollection. Reads such as Details, ListMessages and the download
 * calls are GET requests that take their arguments from the query string. Changes such as Enable,
 * Purge, Resubmit and the save calls are POST requests that carry their arguments in the body. The
 * interface holds no state and sets no call order.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.MonitoringAgent.MessageQueue.Contracts
{
	[ServiceContract]
	public interface IMessageQueueContract : IMonitorAgentService, IBaseContract
	{
		/// <summary>
		/// WrappedRequest makes the POST body an object whose members are named after the
		/// parameters. No format is set, so WCF's default message format applies to the request and
		/// the response.
		/// </summary>
		[OperationContract]
		[WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST")]
		ApiCollection Disable(string resourceName, string categoryName, string applicationName);

		/// <summary>
		/// WebGet without a UriTemplate binds each parameter from the query-string value of the
		/// same name, so a value that is absent arrives as null.
		/// </summary>
		[OperationContract]
		[WebGet]
		ApiCollection Details(string resourceName, string categoryName, string applicationName);

		/// <summary>
		/// These POST operations set JSON for both request and response and leave BodyStyle at its
		/// default. Their body layout therefore differs from that of the WrappedRequest operations
		/// such as Disable.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
		ApiCollection DeleteMessage(string resourceName, string categoryName, string applicationName, string data);

		[OperationContract]
		[WebGet]
		ApiCollection DownloadMessage(string resourceName, string categoryName, string applicationName, string identifier);

		[OperationContract]
		[WebGet]
		ApiCollection DownloadMessages(string resourceName, string categoryName, string applicationName, string identifier);

		[OperationContract]
		[WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST")]
		ApiCollection Enable(string resourceName, string categoryName, string applicationName);

		/// <summary>
		/// The C# default for tab only helps callers that compile against this interface; it puts
		/// no value on the wire.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
		ApiCollection DeleteMessages(string resourceName, string categoryName, string applicationName, string data, string tab = null);

		[OperationContract]
		[WebGet]
		ApiCollection Edit(string resourceName, string categoryName, string applicationName);

		/// <summary>
		/// page, numberOfItems, reload and startPeekFrom are converted from query-string text to
		/// int, bool and long. Text that does not convert fails the request before the operation
		/// runs.
		/// </summary>
		[OperationContract]
		[WebGet]
		ApiCollection ListMessages(string resourceName, string categoryName, string applicationName, string tab, int page, int numberOfItems, bool reload, long startPeekFrom);

		[OperationContract]
		[WebGet]
		ApiCollection ListMessagesDeadLetter(string resourceName, string categoryName, string applicationName);

		[OperationContract]
		[WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST")]
		ApiCollection Purge(string resourceName, string categoryName, string applicationName, bool isModal);

		[OperationContract]
		[WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST")]
		ApiCollection PurgeDeadLetter(string resourceName, string categoryName, string applicationName, bool isModal);

		[OperationContract]
		[WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
		ApiCollection PostMessage(string resourceName, string categoryName, string applicationName, string data);

		[OperationContract]
		[WebGet]
		ApiCollection RepairMessage(string resourceName, string categoryName, string applicationName, string identifier);

		[OperationContract]
		[WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
		ApiCollection Resubmit(string resourceName, string categoryName, string applicationName, string data);

		[OperationContract]
		[WebGet]
		ApiCollection ResubmitAllDeadLetterMessages(string resourceName, string categoryName, string applicationName);

		[OperationContract]
		[WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
		ApiCollection Save(string resourceName, string categoryName, string applicationName, string data);

		[OperationContract]
		[WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
		ApiCollection SaveMonitoredResourceGroups(string resourceName, string categoryName, string applicationName, string data);

		[OperationContract]
		[WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
		ApiCollection SaveSpecificQueue(string resourceName, string categoryName, string applicationName, string data);
	}
}
