/*
 * Node shape on the landscape diagram that names its group and its display type.
 */
using Microsoft.AspNetCore.Html;
using Gallerel.WebClientCore;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Models;
using Newtonsoft.Json;

namespace Gallerel.WebClientCore.Models.Landscape
{
    public class JTKNode : JTKBase
    {
        /// <summary>
        /// No Ignore option is set, so a null group is written as null under the default serializer
        /// settings.
        /// </summary>
        [JsonProperty("group")]
        public string Group { get; set; }

        /// <summary>
        /// Processed as an int ? on the landscape UI. Used to tell the client what kind of service it is, i.e. if it is a service, proxy, broker, service provider or end point.
        /// </summary>
        [JsonProperty("displayType")]
        public int? DisplayType { get; set; }
    }
}
