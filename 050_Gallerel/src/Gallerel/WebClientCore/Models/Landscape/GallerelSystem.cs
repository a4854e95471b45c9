/*
 * System group on the landscape that adds nothing to JTKGroup.
 */
namespace Gallerel.WebClientCore.Models.Landscape
{
    public class GallerelSystem : JTKGroup
    {
    }
}
