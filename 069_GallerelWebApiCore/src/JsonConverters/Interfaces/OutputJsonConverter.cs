/*
 * Base for Newtonsoft.Json converters used only for writing. Because CanRead is false the
 * serializer never calls ReadJson, and a direct call throws NotSupportedException.
 */
using Newtonsoft.Json;

namespace Gallerel.WebAPICore.JsonConverters.Interfaces
{
    public abstract class OutputJsonConverter : JsonConverter
    {
        public override bool CanRead
        {
            get { return false; }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
