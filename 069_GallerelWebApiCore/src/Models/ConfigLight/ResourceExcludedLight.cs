/*
 * Holds a resource id with an exclusion note and an optional time at which the exclusion ends.
 */
namespace Gallerel.WebAPICore.Models.ConfigLight
{
    public class ResourceExcludedLight
    {
        public int ResourceId { get; set; }
        public string ExcludeNote { get; set; }
        public DateTime? ExcludeUntilDateTime { get; set; }
    }
}
