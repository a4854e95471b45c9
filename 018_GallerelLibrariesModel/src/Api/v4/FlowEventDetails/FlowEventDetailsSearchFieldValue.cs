/*
 * Holds one search field value; Json.NET skips both identifiers, so serialized output carries only
 * Value.
 */
using Newtonsoft.Json;

using System;

namespace Gallerel.Libraries.Model.Api.v4.FlowEventDetails
{
    public class FlowEventDetailsSearchFieldValue
    {
        [JsonIgnore]
        public Guid SearchFieldValueId {get;set;}
        [JsonIgnore]
        public int SearchFieldId {get;set;}       
        public string Value {get;set;}
    }
}
