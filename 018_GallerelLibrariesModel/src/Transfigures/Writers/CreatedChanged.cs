/*
 * Extension methods that write the four audit properties CreatedBy, Created, ChangedBy and
 * Changed, in that order, through a Newtonsoft JsonTextWriter, with one overload for DateTime and
 * one for DateTimeOffset.
 */
using Newtonsoft.Json;
using System;

namespace Gallerel.Libraries.Model.Transfigures.Writers
{
    public static class CreatedChanged
    {
        /// <summary>
        /// Writes only property names and values, so the caller must already have started a JSON
        /// object and closes it afterward; a null name is written as JSON null.
        /// </summary>
        public static void Write(this JsonTextWriter writer, string createdBy, DateTime created, string changedBy, DateTime changed)
        {
            writer.WritePropertyName("CreatedBy");
            writer.WriteValue(createdBy);
            writer.WritePropertyName("Created");
            writer.WriteValue(created);
            writer.WritePropertyName("ChangedBy");
            writer.WriteValue(changedBy);
            writer.WritePropertyName("Changed");
            writer.WriteValue(changed);
        }
        /// <summary>
        /// Same names and order as the DateTime overload, for values that carry an offset.
        /// </summary>
        public static void Write(this JsonTextWriter writer, string createdBy, DateTimeOffset created, string changedBy, DateTimeOffset changed)
        {
            writer.WritePropertyName("CreatedBy");
            writer.WriteValue(createdBy);
            writer.WritePropertyName("Created");
            writer.WriteValue(created);
            writer.WritePropertyName("ChangedBy");
            writer.WriteValue(changedBy);
            writer.WritePropertyName("Changed");
            writer.WriteValue(changed);
        }
    }
}
