using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace Gallerel.LogAgent.PickupService.Models.Settings.Abstract
{
    public class LogApiConverter : JsonConverter<GallerelLogApi>
    {
        /// <summary>
        /// Accepts either a plain string, which becomes LogApiBaseUrl with every other field left
        /// at its default, or a full object.
        /// </summary>
        public override GallerelLogApi ReadJson(JsonReader reader, Type objectType, GallerelLogApi existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            // If we are handed a string, this must be an older configuration file, where the logApiUrl can only be a string.
            if (reader.TokenType == JsonToken.String)
            {
                string uri = (string)reader.Value;
                return new GallerelLogApi { LogApiBaseUrl = uri };
            }
            // This is a newer configuration file, deal with the object normally.
            return serializer.Deserialize<GallerelLogApi>(reader);
        }

        // If serialization is ever necessary, just make it default. We don't know what kind of settings the
        // recipient expects when it is serialized.
        public override void WriteJson(JsonWriter writer, GallerelLogApi value, JsonSerializer serializer)
        {
            // Always writes the object form, so a file that held a plain string is not written
            // back in that form.
            serializer.Serialize(writer, value);
        }
    }

    public class GallerelLogApi
    {
        private string _logApiUri;

        public string LogApiBaseUrl
        {
            get
            {
                // Always end base url with a slash.
                if (!string.IsNullOrWhiteSpace(_logApiUri))
                {
                    if (_logApiUri.EndsWith("/"))
                    {
                        return _logApiUri;
                    }
                    _logApiUri += "/";
                    return _logApiUri;
                }
                else
                {
                    return _logApiUri;
                }

            }
            set => _logApiUri = value;
        }

        public bool LogApiIsProtected { get; set; }

        public string ClientId { get; set; }

        public Gallerel.Libraries.Models.Generic.Base.Data.ProtectedString ClientSecret { get; set; }

        public string Scope { get; set; }

        public string IdpTokenEndpoint { get; set; }

    }

    /// <summary>
    /// Settings shared by every source type. The negative Order values put these properties first
    /// in the written JSON, and ReplaceRules at 100 comes last.
    /// </summary>
    public abstract class BaseConfiguration : IBaseConfiguration
    {

        /// <summary>
        /// If configuration should be present in the User Interface
        /// </summary>
        [JsonProperty(Order = -13)]
        public bool Enabled { get; set; }

        /// <summary>
        /// The custom converter lets both the older string form and the object form of this setting
        /// be read.
        /// </summary>
        [JsonProperty(Order = -12)]
        [JsonConverter(typeof(LogApiConverter))]
        public GallerelLogApi LogAPI { get; set; }

        [JsonProperty(Order = -11)]
        public bool UseConfigurationDatabase { get; set; }

        [JsonProperty(Order = -10)]
        public string ConfigurationDatabaseConnectionString { get; set; }

        /// <summary>
        /// Replace rules used to replace Path/Name/Uri.
        /// </summary>
        [JsonProperty(Order = 100)]
        public List<ReplaceRule> ReplaceRules { get; set; }

       
    }
}
