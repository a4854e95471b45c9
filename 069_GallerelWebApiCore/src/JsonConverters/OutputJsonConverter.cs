/*
 * Write-only base for Newtonsoft converters: CanRead is false so the serializer skips it when
 * reading, and subclasses only implement writing.
 */
using Newtonsoft.Json;
using System;

#pragma warning disable 1591

namespace Gallerel.WebApiCore.JsonConverters
{
    public abstract class OutputJsonConverter : JsonConverter
    {
        public override bool CanRead
        {
            get
            {
                return false;
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}
