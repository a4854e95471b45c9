/*
 * Edit modal with a save-and-close switch and an optional body partial view.
 */
using Gallerel.WebClientCore.Models.Modals.Contracts;

namespace Gallerel.WebClientCore.Models.Modals
{
    public class StandardEditModal : EditModal
    {
        public bool SaveAndClose { get; set; }

        /// <summary>
        /// Optional partial view name rendered inside the modal body.
        /// </summary>
        public string BodyPartial { get; set; }
    }
}
