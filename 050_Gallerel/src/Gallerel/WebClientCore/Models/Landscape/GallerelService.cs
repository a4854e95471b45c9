/*
 * Service node on the landscape that adds nothing to JTKNode.
 */
namespace Gallerel.WebClientCore.Models.Landscape
{
    public class GallerelService : JTKNode
    {
    }
}
