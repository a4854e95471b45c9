/*
 * Holds the manager, form name and form mode for message type retention.
 */
using Gallerel.WebClientCore.Models.Parts.Base;

namespace Gallerel.WebClientCore.Models.Parts;

public class MessageTypeRetentionPart : BasePart
{
    public string JSManager { get; set; } = "";

    public string FormName { get; set; } = "";

    /// <summary>
    /// Defaults to "Single".
    /// </summary>
    public string Form { get; set; } = "Single";


    public PermittedCreateOrModify PermittedCreateOrModify { get; set; }
}
