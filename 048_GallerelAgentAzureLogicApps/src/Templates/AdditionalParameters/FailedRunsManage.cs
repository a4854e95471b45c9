/*
 * Holds a page number that ASP.NET Core binds from the query string, staying 0 when absent.
 */
using Microsoft.AspNetCore.Mvc;
using Gallerel.Agent.Core;

namespace Gallerel.Agent.AzureLogicApps.Templates.AdditionalParameters
{
    [AdditionalParameters("Failed Runs_Manage")]
    public class FailedRunsManage
    {
        [FromQuery]
        public int page { get; set; }
    }
}
