/*
 * Settings for a name and description part. Tags are shown by default with the selectDirectorTags
 * manager, and the part also carries a display name, model binding, NInUse and optional
 * permissions.
 */
namespace Gallerel.WebClientCore.Models.Parts;

public class BaseNameDescriptionWebSitePart
{
    public bool ShowTags { get; set; } = true;

    public string TagsJSManager { get; set; } = "selectDirectorTags";

    public string? TagsAppendToParent { get; set; }

    public string DisplayName { get; set; }

    public string NgModel { get; set; }

    public string? NInUse { get; set; }

    public PermittedCreateOrModify? PermittedCreateOrModify { get; set; }
}
