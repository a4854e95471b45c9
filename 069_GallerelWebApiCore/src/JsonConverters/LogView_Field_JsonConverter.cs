using System;

using Newtonsoft.Json;

using Gallerel.WebApiCore.Models.JsonConverterOutput;

namespace Gallerel.WebApiCore.JsonConverters
{
    /// <summary>
    /// JSON converter for DisplayField entities used in LogView configuration APIs.
    /// Serializes display field metadata with discriminated union types based on DisplayFieldType enum.
    /// Each field type (EventDetail, EventComment, Repository, ResourceDetail, SearchField) gets serialized
    /// according to its specific configuration schema.
    /// </summary>
    /// <remarks>
    /// This converter implements a discriminated union pattern where the DisplayFieldType enum determines
    /// which configuration object to serialize. The serializer inspects the field type and includes only
    /// the relevant configuration property, ensuring clean JSON output specific to each field type.
    /// </remarks>
    public class LogView_Field_JsonConverter : JsonConverter
    {
        /// <summary>
        /// Serializes a DisplayField object to JSON format based on its DisplayFieldType.
        /// Outputs base field properties and conditional type-specific configuration objects.
        /// </summary>
        /// <param name="writer">JSON writer for output serialization</param>
        /// <param name="value">Api_DisplayField wrapper containing DisplayField object to serialize</param>
        /// <param name="serializer">JSON serializer instance for internal serialization tasks</param>
        /// <remarks>
        /// Serialized output includes: DisplayFieldId, Name, ArtifactRenaming, Order, DisplayFieldType (enum value),
        /// and conditional configuration object. The configuration object varies by type:
        /// - SearchField: includes searchFieldDataType, mathematicalOperators, and searchFieldLinks arrays
        /// - EventDetail/EventComment: includes searchFieldDataType and mathematicalOperators arrays
        /// - Repository: includes repository reference
        /// - ResourceDetail: includes searchFieldDataType and mathematicalOperators arrays
        /// Output is valid JSON used in LogView field configuration endpoints.
        /// </remarks>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The value must be the Api_DisplayField wrapper and not a bare DisplayField; the cast
            // throws otherwise, and a wrapper holding a null DisplayField throws on the first
            // property read.
            var item = ((Api_DisplayField)value).DisplayField;

            writer.WriteStartObject();

            // Write base DisplayField properties
            writer.WritePropertyName("DisplayFieldId");
            writer.WriteValue(item.DisplayFieldId);

            writer.WritePropertyName("Name");
            writer.WriteValue(item.Name);

            writer.WritePropertyName("ArtifactRenaming");
            writer.WriteValue(item.ArtifactRenaming);

            writer.WritePropertyName("Order");
            writer.WriteValue(item.Order);

            writer.WritePropertyName("DisplayFieldType");
            // The enum is written through WriteValue, so the output shows its underlying number
            // unless the serializer's settings convert enums to strings.
            writer.WriteValue(item.DisplayFieldType);

            // Handle different field types using discriminated union pattern
            switch (item.DisplayFieldType)
            {
                // Only the configuration object that matches DisplayFieldType is written; other
                // non-null configuration properties on the same field are left out of the output.
                case Libraries.Model.Config.DisplayFieldType.SearchField:
                    // Write SearchField configuration
                    writer.WritePropertyName("SearchField");
                    if (item.SearchField != null)
                    {
                        writer.WriteStartObject();

                        writer.WritePropertyName("SearchFieldId");
                        writer.WriteValue(item.SearchField.SearchFieldId);

                        writer.WritePropertyName("Name");
                        writer.WriteValue(item.SearchField.Name);

                        writer.WritePropertyName("ArtifactRenaming");
                        writer.WriteValue(item.SearchField.ArtifactRenaming);

                        writer.WritePropertyName("Description");
                        writer.WriteValue(item.SearchField.Description);

                        writer.WritePropertyName("WebSite");
                        writer.WriteValue(item.SearchField.WebSite);

                        writer.WritePropertyName("IsDeleted");
                        writer.WriteValue(item.SearchField.IsDeleted);

                        // Write SearchFieldDataType
                        WriteSearchFieldDataType(writer, item.SearchField.SearchFieldDataType);

                        // Write MathematicalOperators collection
                        WriteMathematicalOperators(writer, item.SearchField.MathematicalOperators, serializer);

                        // Write SearchFieldLinks collection
                        WriteSearchFieldLinks(writer, item.SearchField.SearchFieldLinks, serializer);

                        writer.WriteEndObject();
                    }
                    else
                    {
                        writer.WriteNull();
                    }
                    break;

                // EventDetail, EventComment and ResourceDetail share the same layout: identity
                // fields, IsDeleted, the data type and the operators, but no links.
                case Libraries.Model.Config.DisplayFieldType.EventDetail:
                    // Write EventDetail configuration
                    writer.WritePropertyName("EventDetail");
                    if (item.EventDetail != null)
                    {
                        writer.WriteStartObject();

                        writer.WritePropertyName("EventDetailId");
                        writer.WriteValue(item.EventDetail.EventDetailId);

                        writer.WritePropertyName("Name");
                        writer.WriteValue(item.EventDetail.Name);

                        writer.WritePropertyName("Description");
                        writer.WriteValue(item.EventDetail.Description);

                        writer.WritePropertyName("DisplayName");
                        writer.WriteValue(item.EventDetail.DisplayName);

                        writer.WritePropertyName("IsDeleted");
                        writer.WriteValue(item.EventDetail.IsDeleted);

                        // Write SearchFieldDataType
                        WriteSearchFieldDataType(writer, item.EventDetail.SearchFieldDataType);

                        // Write MathematicalOperators collection
                        WriteMathematicalOperators(writer, item.EventDetail.MathematicalOperators, serializer);

                        writer.WriteEndObject();
                    }
                    else
                    {
                        writer.WriteNull();
                    }
                    break;

                case Libraries.Model.Config.DisplayFieldType.EventComment:
                    // Write EventComment configuration
                    writer.WritePropertyName("EventComment");
                    if (item.EventComment != null)
                    {
                        writer.WriteStartObject();

                        writer.WritePropertyName("EventCommentId");
                        writer.WriteValue(item.EventComment.EventCommentId);

                        writer.WritePropertyName("Name");
                        writer.WriteValue(item.EventComment.Name);

                        writer.WritePropertyName("Description");
                        writer.WriteValue(item.EventComment.Description);

                        writer.WritePropertyName("DisplayName");
                        writer.WriteValue(item.EventComment.DisplayName);

                        writer.WritePropertyName("IsDeleted");
                        writer.WriteValue(item.EventComment.IsDeleted);

                        // Write SearchFieldDataType
                        WriteSearchFieldDataType(writer, item.EventComment.SearchFieldDataType);

                        // Write MathematicalOperators collection
                        WriteMathematicalOperators(writer, item.EventComment.MathematicalOperators, serializer);

                        writer.WriteEndObject();
                    }
                    else
                    {
                        writer.WriteNull();
                    }
                    break;

                // Repository writes no SearchFieldDataType or MathematicalOperators, so clients
                // must not expect those properties for this field type.
                case Libraries.Model.Config.DisplayFieldType.Repository:
                    // Write Repository configuration
                    writer.WritePropertyName("Repository");
                    if (item.Repository != null)
                    {
                        writer.WriteStartObject();

                        writer.WritePropertyName("RepositoryId");
                        writer.WriteValue(item.Repository.RepositoryId);

                        writer.WritePropertyName("Name");
                        writer.WriteValue(item.Repository.Name);

                        writer.WritePropertyName("Description");
                        writer.WriteValue(item.Repository.Description);

                        writer.WritePropertyName("DisplayName");
                        writer.WriteValue(item.Repository.DisplayName);

                        writer.WritePropertyName("IsDeleted");
                        writer.WriteValue(item.Repository.IsDeleted);

                        writer.WriteEndObject();
                    }
                    else
                    {
                        writer.WriteNull();
                    }
                    break;

                case Libraries.Model.Config.DisplayFieldType.ResourceDetail:
                    // Write ResourceDetail configuration
                    writer.WritePropertyName("ResourceDetail");
                    if (item.ResourceDetail != null)
                    {
                        writer.WriteStartObject();

                        writer.WritePropertyName("ResourceDetailId");
                        writer.WriteValue(item.ResourceDetail.ResourceDetailId);

                        writer.WritePropertyName("Name");
                        writer.WriteValue(item.ResourceDetail.Name);

                        writer.WritePropertyName("Description");
                        writer.WriteValue(item.ResourceDetail.Description);

                        writer.WritePropertyName("DisplayName");
                        writer.WriteValue(item.ResourceDetail.DisplayName);

                        writer.WritePropertyName("IsDeleted");
                        writer.WriteValue(item.ResourceDetail.IsDeleted);

                        // Write SearchFieldDataType
                        WriteSearchFieldDataType(writer, item.ResourceDetail.SearchFieldDataType);

                        // Write MathematicalOperators collection
                        WriteMathematicalOperators(writer, item.ResourceDetail.MathematicalOperators, serializer);

                        writer.WriteEndObject();
                    }
                    else
                    {
                        writer.WriteNull();
                    }
                    break;
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Deserialization not supported for LogView_Field_JsonConverter.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer) => throw new NotSupportedException();

        /// <summary>
        /// Determines whether this <see cref="JsonConverter"/> can convert a given System.Type to and from JSON.
        /// </summary>
        /// <param name="objectType">Type of the object being tested</param>
        /// <returns>Always returns true to allow serialization of any type</returns>
        /// <remarks>
        /// This converter should only be applied to types decorated with the [JsonConverter] attribute.
        /// </remarks>
        public override bool CanConvert(Type objectType) => true;

        /// <summary>
        /// Serializes the SearchFieldDataType configuration to JSON.
        /// </summary>
        private void WriteSearchFieldDataType(JsonWriter writer, Libraries.Model.Config.SearchFieldDataType searchFieldDataType)
        {
            // The property name is written before the null check, so the key always appears, with
            // either an object or null as its value.
            writer.WritePropertyName("SearchFieldDataType");
            if (searchFieldDataType != null)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("SearchFieldDataTypeId");
                writer.WriteValue(searchFieldDataType.SearchFieldDataTypeId);
                writer.WriteEndObject();
            }
            else
            {
                writer.WriteNull();
            }
        }

        /// <summary>
        /// Serializes the SearchFieldLinks collection to JSON.
        /// </summary>
        private void WriteSearchFieldLinks(JsonWriter writer, System.Collections.Generic.List<Libraries.Model.Config.SearchFieldLink> searchFieldLinks, JsonSerializer serializer)
        {
            writer.WritePropertyName("SearchFieldLinks");
            // A null list becomes JSON null, but an empty list becomes [], so clients can tell the
            // two apart.
            if (searchFieldLinks != null)
            {
                writer.WriteStartArray();
                // An element that is null in the list makes the property reads below throw partway
                // through the array.
                foreach (var searchFieldLink in searchFieldLinks)
                {
                    writer.WriteStartObject();
                    writer.WritePropertyName("SearchFieldLinkId");
                    writer.WriteValue(searchFieldLink.SearchFieldLinkId);
                    writer.WritePropertyName("Name");
                    writer.WriteValue(searchFieldLink.Name);
                    writer.WritePropertyName("Description");
                    writer.WriteValue(searchFieldLink.Description);
                    writer.WritePropertyName("WebSite");
                    writer.WriteValue(searchFieldLink.WebSite);
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
            }
            else
            {
                writer.WriteNull();
            }
        }

        /// <summary>
        /// Serializes the MathematicalOperators collection to JSON.
        /// </summary>
        private void WriteMathematicalOperators(JsonWriter writer, System.Collections.Generic.IList<Libraries.Model.Config.MathematicalOperator> mathematicalOperators, JsonSerializer serializer)
        {
            writer.WritePropertyName("MathematicalOperators");
            // A null collection is written as null and an empty one as []; the operators keep the
            // list's own order, and DisplayOrder is written but not used to sort them.
            if (mathematicalOperators != null)
            {
                writer.WriteStartArray();
                foreach (var mathematicalOperator in mathematicalOperators)
                {
                    writer.WriteStartObject();
                    writer.WritePropertyName("MathematicalOperatorId");
                    writer.WriteValue(mathematicalOperator.MathematicalOperatorId);
                    writer.WritePropertyName("DisplayName");
                    writer.WriteValue(mathematicalOperator.DisplayName);
                    writer.WritePropertyName("Description");
                    writer.WriteValue(mathematicalOperator.Description);
                    writer.WritePropertyName("DisplayOrder");
                    writer.WriteValue(mathematicalOperator.DisplayOrder);
                    writer.WritePropertyName("SearchFieldDataTypeId");
                    writer.WriteValue(mathematicalOperator.SearchFieldDataTypeId);
                    writer.WritePropertyName("IsPostGroup");
                    writer.WriteValue(mathematicalOperator.IsPostGroup);
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
            }
            else
            {
                writer.WriteNull();
            }
        }
    }
}
