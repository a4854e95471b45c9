/*
 * Holds a page number that ASP.NET Core binds from the query string, staying 0 when absent.
 */
using Microsoft.AspNetCore.Mvc;
using Gallerel.Agent.Core;

namespace Gallerel.Agent.AzureLogicApps.Templates.AdditionalParameters
{
    [AdditionalParameters("Failed Triggers_Manage")]
    public class FailedTriggersManage
    {
        [FromQuery]
        public int page { get; set; }
    }
}
