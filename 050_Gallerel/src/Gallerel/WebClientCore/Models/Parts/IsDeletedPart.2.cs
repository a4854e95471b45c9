namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>Provides the IsDeleted restoration description used on detail pages where an entity has been soft-deleted.</summary>
    public class IsDeletedPart
    {
        /// <summary>Input string containing the object's name or value. If there is no value, use type name instead. Namespace values need to use string.Empty instead. Example: type=<i>integration</i>: name=<i>"Order Flow"</i>, or type=<i>namespace</i>: name=<i>""</i>.</summary>
        public string Name { get; set; }

        /// <summary>Human-readable label of the entity type. Accepts either a single singular ("Environment") or a comma-separated singular/plural tuple ("environment, environments").</summary>
        public string DisplayName { get; set; }
    }
}
