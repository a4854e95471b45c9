using Gallerel.WebClientCore.Models.Parts.Base;

namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>
    /// Shared row display for tags.
    /// </summary>
    public class TagBadgesPart : BasePart
    {
    }
}
