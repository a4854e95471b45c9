namespace Gallerel.WebClientCore.Models.Landscape
{
    /// <summary>
    ///     GallerelService
    /// </summary>
    /// <seealso cref="Gallerel.WebClientCore.Models.Landscape.JTKNode" />
    public class GallerelService : JTKNode
    {

    }
}
