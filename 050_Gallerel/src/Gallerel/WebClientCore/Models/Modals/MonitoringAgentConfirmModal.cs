/*
 * Confirm modal for monitor agents with the bound model and the expressions run on yes and no.
 */
using Gallerel.WebClientCore.Models.Modals.Contracts;

namespace Gallerel.WebClientCore.Models.Modals
{
    public class MonitoringAgentConfirmModal : BaseModal
    {
        public string NgModel { get; set; }

        public string YesClick { get; set; }

        public string NoClick { get; set; }
    }
}
