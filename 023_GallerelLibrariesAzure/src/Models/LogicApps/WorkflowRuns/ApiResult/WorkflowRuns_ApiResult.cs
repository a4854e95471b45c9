/*
 * Page of WorkflowRun items read from the JSON value array.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;

namespace Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRuns.ApiResult
{
	internal class WorkflowRuns_ApiResult : ApiResultNextLink
	{
		/// <summary>
		/// The attribute lets Newtonsoft fill this internal property.
		/// </summary>
		[JsonProperty("value")]
		internal List<WorkflowRun> Value { get; set; }
	}
}
