using System;
using Newtonsoft.Json;

namespace Gallerel.WebAPICore.JsonConverters.Interfaces
{
    /// <summary>
    /// Base clas for JSON converters used for API result output.
    /// </summary>
    public abstract class OutputJsonConverter : JsonConverter
    {
        public override bool CanRead => false;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}
