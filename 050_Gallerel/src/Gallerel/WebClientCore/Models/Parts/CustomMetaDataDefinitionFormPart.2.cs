/*
 * Holds the settings for the custom metadata definition form markup.
 */
namespace Gallerel.WebClientCore.Models.Parts;

public class CustomMetaDataDefinitionFormPart
{
    /// <summary>
    /// The default interpolates the scope's $id, so each rendered form gets its own id.
    /// </summary>
    public string Id { get; set; } = "{{$id}}";
    public string? ManagerExpr { get; set; }
    public string CanManage { get; set; } = "true";
    public bool Inline { get; set; }
    public string? PermittedRepoBit { get; set; }
}
