/*
 * Edit modal with the click expressions for confirm and cancel.
 */
using Gallerel.WebClientCore.Models.Modals.Contracts;

namespace Gallerel.WebClientCore.Models.Modals
{
    public class SearchFieldExpressionsModal : EditModal
    {
        public string ConfirmClick { get; set; }

        public string CancelClick { get; set; }
    }
}
