/*
 * Holds the settings a yes/no confirmation dialog needs: the dialog's id, the text for the yes and
 * no click actions, and a value for disabling the yes button. It adds these to whatever BaseModal
 * supplies.
 */
using System.ComponentModel.DataAnnotations;
using Gallerel.WebClientCore.Models.Modals.Contracts;

namespace Gallerel.WebClientCore.Models
{
    public class ConfirmModal : BaseModal
    {
        // Modal and buttons

        public string ConfirmModalId { get; set; }


        public string YesClick { get; set; }

        public string NoClick { get; set; }

        public string YesDisabled { get; set; }
    }
}
