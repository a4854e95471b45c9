/*
 * Pairs a client tracking id with a Guid action tracking id and compares instances by value over
 * both fields.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi
{
    public class CorrelationDTO:IEquatable<CorrelationDTO>
    {
        [JsonPropertyName("clientTrackingId")]
        public string ClientTrackingId { get; set; }

        [JsonPropertyName("actionTrackingId")]
        public Guid ActionTrackingId { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as CorrelationDTO);
        }

        public bool Equals(CorrelationDTO other)
        {
            // A null argument compares unequal, and so does any non-CorrelationDTO passed through
            // Equals(object). Strings compare by value.
            return other != null &&
                   ClientTrackingId == other.ClientTrackingId &&
                   ActionTrackingId.Equals(other.ActionTrackingId);
        }

        public override int GetHashCode()
        {
            // Hashes the same two fields that Equals compares, so equal instances hash alike. A
            // null client id contributes 0.
            int hashCode = 35129533;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ClientTrackingId);
            hashCode = hashCode * -1521134295 + ActionTrackingId.GetHashCode();
            return hashCode;
        }
    }
}
