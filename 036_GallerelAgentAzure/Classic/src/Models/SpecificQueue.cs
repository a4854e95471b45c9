/*
 * Settings for one named queue, inheriting from QuotaTimeLimit, with a runtime queue list that
 * Json.NET neither writes nor reads.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Gallerel.Agent.Azure.Base.Models.Settings;
using IM.Libraries.Azure.Utils.Models;

namespace Gallerel.Agent.Azure.Models
{
    public class SpecificQueue : QuotaTimeLimit
    {

        public bool Enabled { get; set; }
        public string Name { get; set; }


        public string Description { get; set; }

        /// <summary>
        /// No constructor creates this list, so it stays null until code assigns it.
        /// </summary>
        [JsonIgnore]
        public List<IM.Libraries.Azure.Utils.Models.Queue> queues { get; set; }
    }
}
