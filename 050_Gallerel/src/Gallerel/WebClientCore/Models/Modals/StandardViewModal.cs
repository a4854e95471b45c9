/*
 * Edit modal used for viewing, which adds nothing to EditModal.
 */
using Gallerel.WebClientCore.Models.Modals.Contracts;
using Gallerel.WebClientCore.Models;

namespace Gallerel.WebClientCore.Models.Modals
{
    public class StandardViewModal : EditModal
    {
        public StandardViewModal() : base()
        {
        }
    }
}
