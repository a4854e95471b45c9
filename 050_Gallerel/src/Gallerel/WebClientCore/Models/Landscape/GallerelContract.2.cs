namespace Gallerel.WebClientCore.Models.Landscape;

/// <summary>
///     GallerelContract
/// </summary>
/// <seealso cref="Gallerel.WebClientCore.Models.Landscape.JTKNode" />
public class GallerelContract : JTKNode
{

}
