/*
 * Confirm modal for removing an event: its own modal id, the event's numeric id and the yes and no
 * click expressions.
 */
using Gallerel.WebClientCore.Models.Modals.Contracts;

namespace Gallerel.WebClientCore.Models.Modals
{
    public class RemoveEventModal : BaseModal
    {
        public string RemoveModalId { get; set; }

        public long GallerelId { get; set; }

        public string YesClick { get; set; }

        public string NoClick { get; set; }
    }
}
