/*
 * Groups the query-string filters for the tagged template: a page number, plus date bounds, status
 * code ids and an identifier, all kept as raw strings.
 */
using Microsoft.AspNetCore.Mvc;
using Gallerel.Agent.Core;

namespace Gallerel.Agent.AzureLogicApps.Templates.AdditionalParameters
{
    [AdditionalParameters("Logic App_View Trigger History")]
    public class LogicAppViewTriggerHistory
    {
        [FromQuery]
        public int page { get; set; }

        [FromQuery]
        public string dateTimeTo { get; set;}

        [FromQuery]
        public string dateTimeFrom { get; set; }

        /// <summary>
        /// Bound as one unparsed string, null when the query omits it.
        /// </summary>
        [FromQuery]
        public string statusCodeIds { get; set; }

        [FromQuery]
        public string identifier { get; set; }
    }
}
