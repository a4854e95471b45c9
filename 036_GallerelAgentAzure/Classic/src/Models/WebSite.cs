/*
 * Pairs a web site name with an exception that JSON serialization leaves out.
 */
#region using

using System;
using Newtonsoft.Json;

#endregion

namespace Gallerel.Agent.Azure.Models
{
    public class WebSite
    {
        public string Name { get; set; }

        [JsonIgnore]
        public Exception WebSiteException { get; set; }
    }
}
