/*
 * Adds the JS manager and the Angular controller name to the base modal.
 */
namespace Gallerel.WebClientCore.Models.Modals.Contracts
{
    public abstract class EditModal : BaseModal, IEditModal
    {
        public string JSManager { get; set; }

        public string NgController { get; set; }
    }
}
