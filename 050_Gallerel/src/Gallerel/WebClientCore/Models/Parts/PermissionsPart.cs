/*
 * Holds a message view type and read-only flag.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Models.Parts;

public class PermissionsPart
{
    public MessageViewType ViewType { get; set; }
    public bool ReadOnly { get; set; }
}
