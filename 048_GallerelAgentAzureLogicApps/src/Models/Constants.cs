/*
 * Shared string and number constants for workflow log processing: operation names, statuses, date
 * formats, paging size and JSON request bodies for diagnostic settings.
 */
namespace Gallerel.Agent.AzureLogicApps.Models;

public static class Constants
{
	/// <summary>
	/// Starts with a space so that it can be appended directly to another message.
	/// </summary>
	public const string REVIEW_DIAGNOSTICS_MSG = " Please review the diagnostics file for additional information";

	public static class WorkflowCategories
	{
		public const string WorkflowRuntime = "WorkflowRuntime";
	}

	//workflowTriggerStarted, workflowTriggerCompleted, workflowRunCompleted, WorkflowRunStarted, WorkflowActionStarted, WorkflowActionCompleted
	public static class WorkflowOperations
	{
		public const string WorkflowTriggerStarted = "workflowTriggerStarted";
		public const string WorkflowTriggerCompleted = "workflowTriggerCompleted";
		public const string WorkflowRunCompleted = "workflowRunCompleted";
		public const string WorkflowRunStarted = "WorkflowRunStarted";
		public const string WorkflowActionStarted = "WorkflowActionStarted";
		public const string WorkflowActionCompleted = "WorkflowActionCompleted";
	}

	public static class WorkflowStatuses
	{
		public const string Running = "Running";
		public const string Skipped = "Skipped";
	}

	/// <summary>
	/// Four-digit year, 24-hour clock and three fractional digits, with no zone or offset.
	/// </summary>
	public const string DATEFORMAT = "yyyy-MM-dd HH:mm:ss.fff";

	/// <summary>
	/// Seven fractional digits and a literal T, with K at the end writing the offset, which is Z
	/// for UTC values, +hh:mm for local ones and nothing for an unspecified kind.
	/// </summary>
	public const string DATEFORMATWITHZONE = "yyyy-MM-ddTHH:mm:ss.fffffff%K";

	public const string WORKFLOW_KIND_STATELESS = "Stateless";

	/// <summary>
	/// Page size of 20 items.
	/// </summary>
	public const int NUMBEROFITEMSPERPAGE = 20;

	public const int EVENTHUBRECORDS = 1000;

	/// <summary>
	/// JSON template for a single diagnostic setting: metrics are disabled, WorkflowRuntime logs
	/// are enabled, and the event hub rule id and hub name are empty strings in the template. Line
	/// breaks are written as \r\n.
	/// </summary>
	public const string DiagnosticsSettingsRequestBody = "{\r\n\"id\": \"\",\r\n\"type\": \"Microsoft.Insights/diagnosticSettings\",\r\n\"name\": \"\",\r\n\"location\": \"\",\r\n\"kind\": null,\r\n    \"tags\": null,\r\n    \"properties\": {\r\n        \"storageAccountId\": null,\r\n        \"serviceBusRuleId\": null,\r\n        \"workspaceId\": null,\r\n        \"eventHubAuthorizationRuleId\": \"\",\r\n        \"eventHubName\": \"\",\r\n        \"metrics\": [\r\n            {\r\n                \"category\": \"AllMetrics\",\r\n                \"enabled\": false,\r\n                \"retentionPolicy\": {\r\n                    \"enabled\": false,\r\n                    \"days\": 0\r\n                }\r\n            }\r\n        ],\r\n        \"logs\": [\r\n            {\r\n                \"category\": \"WorkflowRuntime\",\r\n                \"categoryGroup\": null,\r\n                \"enabled\": true,\r\n                \"retentionPolicy\": {\r\n                    \"enabled\": false,\r\n                    \"days\": 0\r\n                }\r\n            }\r\n        ],\r\n        \"logAnalyticsDestinationType\": null\r\n    },\r\n    \"identity\": null\r\n}";

	/// <summary>
	/// The same setting wrapped in a "value" array, the shape of a list response, with location
	/// null rather than an empty string.
	/// </summary>
	public const string DiagnosticsSettingsConsumptionRequestBody = "{\r\n  \"value\": [\r\n    {\r\n      \"id\": \"\",\r\n      \"type\": \"Microsoft.Insights/diagnosticSettings\",\r\n      \"name\": \"\",\r\n      \"location\": null,\r\n      \"kind\": null,\r\n      \"tags\": null,\r\n      \"properties\": {\r\n        \"storageAccountId\": null,\r\n        \"serviceBusRuleId\": null,\r\n        \"workspaceId\": null,\r\n        \"eventHubAuthorizationRuleId\": \"\",\r\n        \"eventHubName\": \"\",\r\n        \"metrics\": [\r\n          {\r\n            \"category\": \"AllMetrics\",\r\n            \"enabled\": false,\r\n            \"retentionPolicy\": {\r\n              \"enabled\": false,\r\n              \"days\": 0\r\n            }\r\n          }\r\n        ],\r\n        \"logs\": [\r\n          {\r\n            \"category\": \"WorkflowRuntime\",\r\n            \"categoryGroup\": null,\r\n            \"enabled\": true,\r\n            \"retentionPolicy\": {\r\n              \"enabled\": false,\r\n              \"days\": 0\r\n            }\r\n          }\r\n        ],\r\n        \"logAnalyticsDestinationType\": null\r\n      },\r\n      \"identity\": null\r\n    }\r\n  ]}";
}
