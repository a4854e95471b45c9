/*
 * Models carrying protected values in a string map that is serialized after lower-ordered members
 * and omitted when null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.Libraries.Models.Generic.Base.Data
{
    public interface IProtectedModel
    {
        [JsonProperty(Order = int.MaxValue, NullValueHandling = NullValueHandling.Ignore)] // sets order to highest possible value
        Dictionary<string, string> ProtectedValues { get; set; }
    }
}
