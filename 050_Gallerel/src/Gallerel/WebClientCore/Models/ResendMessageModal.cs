/*
 * An EditModal with a repair permission flag that is false unless set.
 */
using Gallerel.WebClientCore.Models.Modals.Contracts;

namespace Gallerel.WebClientCore.Models;

public class ResendMessageModal : EditModal
{
    public bool RepairPermission { get; set; } = false;
}
