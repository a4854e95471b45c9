using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.CloudHub.Model;
using Newtonsoft.Json;

namespace Gallerel.Libraries.CloudHub.Managers
{
	/// <summary>
	/// Applications Manager
	/// </summary>
	public class ApplicationsManager : BaseManager
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ApplicationsManager"/> class.
		/// </summary>
		public ApplicationsManager(ref CloudHubConnectionManager cloudHubConnectionManager) : base(ref cloudHubConnectionManager)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ApplicationsManager"/> class.
		/// </summary>
		public ApplicationsManager(ref CloudHubConnectionManager cloudHubConnectionManager, ref HybridConnectionManager hybridConnectionManager) : base(ref cloudHubConnectionManager, ref hybridConnectionManager)
		{
		}

		/// <summary>
		/// Gets the applications.
		/// </summary>
		/// <param name="response">The response.</param>
		/// <returns></returns>
		public List<Application> GetApplications(out ApiResponse response)
		{
			string endpoint = $"applications";

			var requestResponse = cloudHubConnectionManager.GetRequest(endpoint);
			if (requestResponse.Exception == null)
			{
				response = null;
				var applications = JsonConvert.DeserializeObject<List<Application>>(requestResponse.Body);
				return applications;
			}
			
			response = requestResponse;
			return null;
		}

		/// <summary>
		/// Gets the applications hybrid.
		/// </summary>
		/// <param name="response">The response.</param>
		/// <returns></returns>
		public List<Application> GetApplicationsHybrid(out ApiResponse response)
		{
			string endpoint = $"applications";

			var requestResponse = hybridConnectionManager.GetRequest(endpoint);
			if (requestResponse.Exception == null)
			{
				response = null;
				var applications = JsonConvert.DeserializeObject<List<Application>>(requestResponse.Body);
				return applications;
			}

			response = requestResponse;
			return null;
		}

		/// <summary>
		/// Gets the application by name.
		/// </summary>
		/// <param name="applicationName">Name of the application.</param>
		/// <returns></returns>
		public Application GetApplicationByName(string applicationName, out ApiResponse response)
		{
			string endpoint = $"applications/{applicationName}";

			var requestResponse = cloudHubConnectionManager.GetRequest(endpoint);
			if (requestResponse.Exception == null)
			{
				response = null;
				var deployment = JsonConvert.DeserializeObject<Application>(requestResponse.Body);
				return deployment;
			}

			response = requestResponse;
			return null;
		}

		/// <summary>
		/// Gets the deployments by application name.
		/// </summary>
		/// <param name="applicationName">Name of the application.</param>
		/// <returns></returns>
		public List<Deployment> GetDeploymentsByApplicationName(string applicationName, int numberOfItems, int page, out ApiResponse response)
		{
			var limit = numberOfItems;
			// Pages count from 1; page 3 with 25 items gives offset 50, and page 0 gives a
			// negative offset.
			var offset = (page - 1) * numberOfItems; 

			string endpoint = $"applications/{applicationName}/deployments?limit={limit}&offset={offset}&orderByDate=DESC";

			var requestResponse = cloudHubConnectionManager.GetRequest(endpoint);
			if (requestResponse.Exception == null)
			{
				response = null;
				var result = JsonConvert.DeserializeObject<DeploymentsApiResult>(requestResponse.Body);
				// Only the data part of the paged result is returned; any paging totals in the
				// body are dropped.
				return result.data;
			}

			response = requestResponse;
			return null;
		}

		/// <summary>
		/// Gets the deployments by application name.
		/// </summary>
		/// <param name="applicationName">Name of the application.</param>
		/// <param name="response">The response.</param>
		/// <returns></returns>
		public List<Deployment> GetDeploymentsByApplicationName(string applicationName, out ApiResponse response)
		{
			// With no paging given, the newest 25 deployments are returned.
			return GetDeploymentsByApplicationName(applicationName, 25, 1, out response);
		}

		/// <summary>
		/// Gets the logs.
		/// </summary>
		/// <param name="applicationName">Name of the application.</param>
		/// <param name="deploymentId">The deployment identifier.</param>
		/// <param name="instanceId">The instance identifier.</param>
		/// <param name="startTime">The start time.</param>
		/// <param name="endTime">The end time.</param>
		/// <param name="filter">The filter.</param>
		/// <param name="limit">The limit.</param>
		/// <param name="maxMessageLength">Maximum length of the message.</param>
		/// <param name="descending">if set to <c>true</c> [descending].</param>
		/// <returns></returns>
		public List<LogEvent> GetLogs(string applicationName, string deploymentId, string instanceId, long startTime, long endTime, string filter, int limit, int maxMessageLength, bool descending)
		{
			// The search criteria go in the body; the filter is the text the messages must match.
			string endpoint = $"applications/{applicationName}/logs";
			var body = new LogRequestBody2 { DeploymentId = deploymentId, InstanceId = instanceId, StartTime = startTime, EndTime = endTime, Text = filter, Limit = limit, LimitMsgLen = maxMessageLength, Descending = descending };
			var res = cloudHubConnectionManager.PostRequest(endpoint, JsonConvert.SerializeObject(body));
			// A failed call or an empty body gives an empty list.
			if (res.Exception != null)
				return new List<LogEvent>();
			var converted = JsonConvert.DeserializeObject<List<LogEventApiResult>>(res.Body);
			if (converted == null)
				return new List<LogEvent>();
			var logEvents = converted.Select(l => l.ConvertToLogEvent()).ToList();

			return logEvents;
		}
	}
}
