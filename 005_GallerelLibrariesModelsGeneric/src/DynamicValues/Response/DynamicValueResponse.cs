/*
 * Response listing resources by ResourceId, each with a value, description and web site; the list
 * is null until assigned.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Models.Generic.DynamicValues.Response
{

    public class DynamicValueResponse
    {
        public List<ResourceResponse> Resources { get; set; }
    }

    public class ResourceResponse
    {
        public int ResourceId { get; set; }
        public string Value { get; set; }
        public string Description { get; set; }
        public string WebSite { get; set; }
    }

}
