/*
 * Display name, model binding, edit manager and select director names for a system part, with
 * optional permissions.
 */
namespace Gallerel.WebClientCore.Models.Parts;

public class BaseSystemPart
{
    public string DisplayName { get; set; }

    public string NgModel { get; set; }

    public string EditSystemManager { get; set; }

    public string SelectDirectorSystems { get; set; }

    public PermittedCreateOrModify? PermittedCreateOrModify { get; set; }
}
