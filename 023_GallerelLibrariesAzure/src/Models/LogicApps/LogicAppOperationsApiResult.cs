/*
 * One page of action results, together with the nextLink returned with it.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Models.LogicApps
{
	[Serializable]
	internal class LogicAppOperationsApiResult
	{
		public List<LogicAppOperationApiResult> value { get; set; }
		public string nextLink { get; set; }
	}
}
