/*
 * Edit modal for repository items. It carries the permission object and a choice between
 * save-and-close and save-and-add-more.
 */
using Gallerel.WebClientCore.Models.Modals.Contracts;

namespace Gallerel.WebClientCore.Models.Modals
{
    public class EditRepositoryItemModal : EditModal, IRepositoryItemViewModel
    {
        /// <summary>
        /// Does no setup beyond the base constructor.
        /// </summary>
        public EditRepositoryItemModal() : base()
        {
        }

        /// <summary>
        /// Action can only be taken if true.
        /// </summary>
        public PermittedCreateOrModify PermittedCreateOrModify { get; set; }

        /// <summary>
        /// true|false if one should use Save and Close or Save and Add More...
        /// </summary>
        public bool UseSaveAndClose { get; set; }
    }
}
