/*
 * One page of run results with its nextLink; each run can be mapped by ConvertToLogicAppRun.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Models.LogicApps
{
	internal class LogicAppRunsApiResult
    {
        public List<LogicAppRunApiResult> value { get; set; }
        public string nextLink { get; set; }
    }
}
