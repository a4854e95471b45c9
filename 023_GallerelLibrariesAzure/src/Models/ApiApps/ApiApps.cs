/*
 * Holds a deserialized list of ApiApp items under a property named value.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Models.ApiApps
{
    class ApiApps
    {
        public List<ApiApp> value { get; set; }
    }
}
