/*
 * Repository item modal for picking a service, whose filters can be disabled.
 */
using Gallerel.WebClientCore.Models.Modals.Contracts;

namespace Gallerel.WebClientCore.Models.Modals
{
    public class SelectServiceModal : EditRepositoryItemModal, IRepositoryItemViewModel
    {
        /// <summary>
        /// Disables the filters in the modal.
        /// </summary>
        public bool FiltersDisabled { get; set; }
    }
}
