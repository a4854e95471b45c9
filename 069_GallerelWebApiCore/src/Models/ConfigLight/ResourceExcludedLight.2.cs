using System;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebAPICore.Models.ConfigLight
{
    /// <summary>
    /// Light weight object for Child items to Resource.
    ///  - https://en.wikipedia.org/wiki/Child_table
    ///  - Excluded
    /// </summary>
    public class ResourceExcludedLight
    {
        /// <summary>
        /// Resource parent Id
        /// </summary>
        public int ResourceId { get; set; }

        /// <summary>
        /// Resource Comment
        /// </summary>
        public string ExcludeNote { get; set; }

        /// <summary>
        /// The date and time (in local time) when the resource should be excluded from monitoring until.
        /// </summary>
        public DateTime? ExcludeUntilDateTime { get; set; }
    }
}
