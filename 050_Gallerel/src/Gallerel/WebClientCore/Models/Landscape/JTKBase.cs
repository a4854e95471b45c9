/*
 * Base JSON shape of an item on the landscape diagram, serialized by Newtonsoft.Json under short
 * lower-case names. Data, left and top are left out when they hold their default values, so an
 * item at 0,0 is sent without coordinates.
 */
using Microsoft.AspNetCore.Html;
using Gallerel.WebClientCore;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Models;
using Newtonsoft.Json;
using System;

namespace Gallerel.WebClientCore.Models.Landscape
{
    public abstract class JTKBase
    {
        /// <summary>
        /// "group", "contract"
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Written even when null, since no Ignore option is set.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("data", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public object Data { get; set; }

        /// <summary>
        /// Ignore drops the value 0. Example: an item at the left edge is sent with no left field.
        /// </summary>
        [JsonProperty("left", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Left { get; set; }

        [JsonProperty("top", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Top { get; set; }
    }
}
