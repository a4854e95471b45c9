/*
 * Edit modal for a monitoring agent with the ng-model it binds to.
 */
using Gallerel.WebClientCore.Models.Modals.Contracts;

namespace Gallerel.WebClientCore.Models.Modals
{
    public class MonitoringAgentModal : EditModal
    {
        /// <summary>
        /// Property NgModel.
        /// </summary>
        public string NgModel { get; set; }
    }
}
