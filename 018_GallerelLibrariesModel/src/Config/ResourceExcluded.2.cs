/*
 * A Resource with an exclusion note and an optional end time.
 */
using System;

namespace Gallerel.Libraries.Model.Config
{
	public class ResourceExcluded : Resource
	{
        public string ExcludeNote { get; set; }
        public DateTime? ExcludeUntilDateTime { get; set; }
    }
}
