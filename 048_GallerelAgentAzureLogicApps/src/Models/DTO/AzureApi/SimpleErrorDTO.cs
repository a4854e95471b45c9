/*
 * An error code and message bound to the JSON fields "code" and "message", with value equality so
 * errors with equal code and message compare and hash alike.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi {
    public class SimpleErrorDTO : IEquatable<SimpleErrorDTO>
    {
        [JsonPropertyName("code")]
        public string Code { get; set; }

        [JsonPropertyName("message")]
        public string Message { get; set; }

        public override bool Equals(object obj) {
            return Equals(obj as SimpleErrorDTO);
        }

        public bool Equals(SimpleErrorDTO other) {
            return other != null &&
                   Code == other.Code &&
                   Message == other.Message;
        }

        /// <summary>
        /// Mixes both fields with fixed multipliers so equal Code and Message give equal hashes.
        /// Null fields hash to zero through the default comparer, and overflow wraps.
        /// </summary>
        public override int GetHashCode() {
            int hashCode = -1809243720;
            hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(Code);
            hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(Message);
            return hashCode;
        }
    }
}
