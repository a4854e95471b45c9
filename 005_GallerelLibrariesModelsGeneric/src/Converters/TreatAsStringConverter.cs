using System;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Models.Generic.Converters
{
    public class TreatAsStringConverter : JsonConverter
    {
        public override bool CanConvert(System.Type objectType)
        {
            // This only applies to string derivatives    
            return typeof(string).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            // It doesn't matter what the deserialized object is  
            // deserialize the value from a string  
            return Activator.CreateInstance(objectType, new object[] { reader.Value });
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            // Serialize the object as a simple string value     
            writer.WriteValue(value.ToString());
            return;
        }
    }
}
