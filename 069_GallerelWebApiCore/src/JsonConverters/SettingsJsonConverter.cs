/*
 * Serializes a Settings instance into a fixed JSON object holding the current user and roles, the
 * user permissions, customer name, environment and an optional environment color. Property names
 * and order are written explicitly rather than taken from the type. UserPermissions goes through
 * Permission_JsonConverter.WriteList, so it matches the shape that converter writes. Reading is
 * not supported.
 */
using Gallerel.Libraries.Model.Api.v5;
using Gallerel.Libraries.Model.Config;
using Newtonsoft.Json;
using System;

#pragma warning disable 1591

namespace Gallerel.WebApiCore.JsonConverters
{
    public class SettingsJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The direct cast means a value that is not a Settings throws InvalidCastException.
            var sett = (Settings)value;

            writer.WriteStartObject();
            writer.WritePropertyName("CurrentUser");
            // The CurrentUser property is always present; a null user is written as a JSON null.
            if (sett.CurrentUser is not null)
            {
                var user = sett.CurrentUser;

                writer.WriteStartObject();

                writer.WritePropertyName("UserId");
                writer.WriteValue(user.UserId);

                writer.WritePropertyName("Domain");
                writer.WriteValue(user.Domain);

                writer.WritePropertyName("Name");
                writer.WriteValue(user.Name);

                writer.WritePropertyName("DomainUserName");
                writer.WriteValue(user.DomainUserName);

                // Each role is reduced to its RoleId and Name only.
                writer.WritePropertyName("Roles");
                writer.WriteStartArray();
                foreach (var role in user.Roles)
                {
                    writer.WriteStartObject();

                    writer.WritePropertyName("RoleId");
                    writer.WriteValue(role.RoleId);

                    writer.WritePropertyName("Name");
                    writer.WriteValue(role.Name);

                    writer.WriteEndObject();
                }
                writer.WriteEndArray();

                writer.WriteEndObject();
            }
            else
                writer.WriteNull();

            writer.WritePropertyName("UserPermissions");
            // A null permission list becomes null and an empty one becomes [].
            Permission_JsonConverter.WriteList(writer, sett.UserPermissions);

            writer.WritePropertyName("CustomerName");
            writer.WriteValue(sett.CustomerName);

            writer.WritePropertyName("Environment");
            writer.WriteValue(sett.Environment);

            // EnvironmentColor is omitted when null or empty, while CustomerName and Environment
            // are written even when null.
            if (!String.IsNullOrEmpty(sett.EnvironmentColor))
            {
                writer.WritePropertyName("EnvironmentColor");
                writer.WriteValue(sett.EnvironmentColor);
            }

            writer.WriteEndObject();
        }

        public override bool CanRead
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Every type is accepted here, so which values reach WriteJson depends on where this
        /// converter is attached.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}
