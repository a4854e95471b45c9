/*
 * Standard edit modal for log views with a switch to exclude the admin view.
 */
using Gallerel.WebClientCore.Models.Modals.Contracts;

namespace Gallerel.WebClientCore.Models.Modals
{
    public class LogViewEditModal : StandardEditModal
    {
        public bool ExcludeAdminView { get; set; }
    }
}
