/*
 * Subscription policies read from JSON as three optional strings: location placement id, quota id
 * and spending limit, each null when missing.
 */
using System.Text.Json.Serialization;

#nullable enable
namespace Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi {
    public class SubscriptionPoliciesDTO
    {
        [JsonPropertyName("locationPlacementId")]
        public string? LocationPlacementId { get; set; }

        [JsonPropertyName("quotaId")]
        public string? QuotaId { get; set; }

        [JsonPropertyName("spendingLimit")]
        public string? SpendingLimit { get; set; }
    }
}
