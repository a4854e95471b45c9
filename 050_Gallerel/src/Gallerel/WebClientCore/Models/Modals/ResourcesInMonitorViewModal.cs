/*
 * Standard edit modal for resources in a monitor view, with the permission object.
 */
using Microsoft.AspNetCore.Html;
using Gallerel.WebClientCore.Models.Modals.Contracts;

namespace Gallerel.WebClientCore.Models.Modals
{
    public class ResourcesInMonitorViewModal : StandardEditModal
    {
        public PermittedCreateOrModify PermittedCreateOrModify { get; set; }
    }
}
