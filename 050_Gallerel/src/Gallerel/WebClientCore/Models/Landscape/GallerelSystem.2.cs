namespace Gallerel.WebClientCore.Models.Landscape;

/// <summary>
///     GallerelSystem
/// </summary>
/// <seealso cref="Gallerel.WebClientCore.Models.Landscape.JTKGroup" />
public class GallerelSystem : JTKGroup
{

}
