/*
 * Page of Workflow items read from the JSON value array.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;

namespace Gallerel.Libraries.Azure.Models.LogicApps.Workflows.ApiResult
{
	internal class Workflows_ApiResult : ApiResultNextLink
	{
		/// <summary>
		/// The attribute lets Newtonsoft fill this internal property.
		/// </summary>
		[JsonProperty("value")]
		internal List<Workflow> Value { get; set; }
	}
}
