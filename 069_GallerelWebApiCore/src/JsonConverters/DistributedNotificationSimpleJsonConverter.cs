using LazyCache;

using Newtonsoft.Json;

using System;

namespace Gallerel.WebApiCore.JsonConverters
{
    /// <summary>
    /// JSON converter for DistributedNotification entities in simplified format.
    /// Serializes notification data with linked Alarm details resolved from cache.
    /// </summary>
    public class DistributedNotificationSimpleJsonConverter : JsonConverter
    {
        /// <summary>
        /// Initializes the converter with a cache service for alarm details lookup.
        /// </summary>
        /// <param name="cache">Cache service (IAppCache) for retrieving related Alarm configuration details</param>
        /// <remarks>
        /// The cache is used to retrieve Alarm metadata by AlarmId to enrich the serialized output with alarm details.
        /// </remarks>
        public DistributedNotificationSimpleJsonConverter(IAppCache cache)
        {
            // The cache is only read here; the converter never adds alarms, so the Alarm object is
            // written only when another part of the program has already stored it under the key
            // built in WriteJson.
            _cache = cache;
        }

        /// <summary>
        /// Serializes a DistributedNotification object to JSON format.
        /// Resolves Alarm details from cache using AlarmId if available.
        /// </summary>
        /// <param name="writer">JSON writer for output serialization</param>
        /// <param name="value">DistributedNotification object to serialize</param>
        /// <param name="serializer">JSON serializer instance for internal serialization tasks</param>
        /// <remarks>
        /// Serialized output includes: DistributedNotificationId, MonitorViewId, LogDateTime, StatusCode, NotificationType, LogText,
        /// and a simplified Alarm object (with AlarmId, Name, Description, WebSite, Version if the alarm is found in cache).
        /// If alarm is not found in cache, serializes null for the Alarm object.
        /// Output is valid JSON suitable for API consumption.
        /// </remarks>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The direct cast throws InvalidCastException for any other type, so this converter
            // must only be attached to DistributedNotification even though CanConvert accepts
            // every type.
            var item = (Libraries.Model.Log.DistributedNotification)value;

            writer.WriteStartObject();

            // Write Id
            writer.WritePropertyName("DistributedNotificationId");
            writer.WriteValue(item.DistributedNotificationId);

            // Write MonitorViewId
            writer.WritePropertyName("MonitorViewId");
            writer.WriteValue(item.MonitorViewId);

            // Write LogDateTime
            writer.WritePropertyName("LogDateTime");
            writer.WriteValue(item.LogDateTime);

            // Write StatusCode
            writer.WritePropertyName("StatusCode");
            writer.WriteValue(item.StatusCode);

            // Write NotificationType
            writer.WritePropertyName("NotificationType");
            writer.WriteValue(item.NotificationType);

            // Write LogText
            writer.WritePropertyName("LogText");
            writer.WriteValue(item.LogText);

            // Write simplified Alarm object if available
            writer.WritePropertyName("Alarm");
            // Both a missing AlarmId and a cache miss write JSON null, so a client cannot tell
            // from the output which of the two happened.
            if (item.AlarmId != null)
            {
                // The key must match, character for character, the one used wherever alarms are
                // put into the cache; for AlarmId 42 it is
                // "NotificationSearchResultDistributedNotification_AlarmPlugin_42".
                var cacheKeyAlarmPlugin = $"NotificationSearchResultDistributedNotification_AlarmPlugin_{item.AlarmId}";
                // A cache miss returns null here rather than throwing, and that null leads to the
                // else branch below.
                var alarm = _cache.Get<Libraries.Model.Config.Alarm>(cacheKeyAlarmPlugin);
                if (alarm != null)
                {
                    writer.WriteStartObject();
                    writer.WritePropertyName("AlarmId");
                    writer.WriteValue(alarm.AlarmId);
                    writer.WritePropertyName("Name");
                    writer.WriteValue(alarm.Name);
                    writer.WritePropertyName("Description");
                    writer.WriteValue(alarm.Description);
                    writer.WritePropertyName("WebSite");
                    writer.WriteValue(alarm.WebSite);
                    writer.WritePropertyName("Version");
                    // Unlike the other alarm fields, this reads through Assembly, so an Alarm
                    // cached without an Assembly throws a NullReferenceException here after the
                    // Alarm object has already been started.
                    writer.WriteValue(alarm.Assembly.Version);
                    writer.WriteEndObject();
                }
                else
                {
                    writer.WriteNull();
                }
            }
            else
            {
                writer.WriteNull();
            }

            // Every branch above writes exactly one value after the "Alarm" property name, which
            // keeps the writer in a valid state for this closing call.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Deserializes JSON format back to a DistributedNotification object (not supported).
        /// </summary>
        /// <param name="reader">JSON reader for parsing input</param>
        /// <param name="objectType">Target object type for deserialization</param>
        /// <param name="existingValue">Existing object value to update during deserialization</param>
        /// <param name="serializer">JSON serializer instance for deserialization tasks</param>
        /// <returns>Always returns null</returns>
        /// <remarks>
        /// This converter is outbound-only (write-only).
        /// </remarks>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) => default;

        /// <summary>
        /// Determines whether this <see cref="JsonConverter"/> can convert a given System.Type to and from JSON.
        /// </summary>
        /// <param name="objectType">Type of the object being tested</param>
        /// <returns>Always returns true to allow serialization of any type used in Output Models.</returns>
        /// <remarks>
        /// This converter should only be applied to types decorated with the [JsonConverter] attribute.
        /// </remarks>
        public override bool CanConvert(Type objectType) => true;

        #region Private members

        private readonly IAppCache _cache;

        #endregion
    }
}
