/*
 * Display name, model binding, and the manager, select director and icon helper names for a
 * service part.
 */
namespace Gallerel.WebClientCore.Models.Parts;

public class BaseServicePart
{
    public string DisplayName { get; set; }

    public string NgModel { get; set; }

    public string EditServiceManager { get; set; }

    public string SelectDirectorServices { get; set; }

    public string IconHelper { get; set; }
}
