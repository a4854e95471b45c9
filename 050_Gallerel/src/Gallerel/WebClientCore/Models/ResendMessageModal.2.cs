/*
 * Edit modal for resending a message, with a repair permission flag.
 */
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Models.Modals.Contracts;
using Gallerel.WebClientCore.Models.Parts;

namespace Gallerel.WebClientCore.Models;

public class ResendMessageModal : EditModal
{
   public bool RepairPermission { get; set; }
}
