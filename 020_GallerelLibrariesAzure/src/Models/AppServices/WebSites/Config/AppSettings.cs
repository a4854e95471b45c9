using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Gallerel.Libraries.Azure.Models.AppServices.WebSites.Config;

public class AppSettings : AzureResource
{
    public AppSettings()
    {
        // Starting with an empty dictionary lets the key lookups below run before any JSON is
        // read; if the JSON holds a null "properties" value, the lookups throw.
        this.Properties = new Dictionary<string, string>();
    }

    [JsonProperty("properties")]
    public Dictionary<string, string> Properties { get; set; }


    public string ResourceGroupName
    {
        get
        {
            // For "/subscriptions/s1/resourceGroups/rg1/..." index 4 is "rg1"; an Id with too few
            // segments throws.
            if (!string.IsNullOrWhiteSpace(Id) && Id.Contains("/"))
            {
                // Skip /subscriptions/{subscriptionId}/resourceGroups/   => get first value after "/resourceGroups/"
                return Id.Split('/')[4];
            }

            return null;
        }
    }

    public string SubscriptionId
    {
        get
        {
            // Index 2 is the subscription id because element 0 is the empty text before the
            // leading slash.
            if (!string.IsNullOrWhiteSpace(Id) && Id.Contains("/"))
            {
                // Skip /subscriptions/   => get first value after "/subscriptions/"
                return Id.Split('/')[2];
            }

            return Id;
        }
    }

    /// <summary>
    /// Gets or sets the Application Insights Instrumentation Key.
    /// Supports both legacy APPINSIGHTS_INSTRUMENTATIONKEY and connection string format.
    /// </summary>
    public string APPINSIGHTS_INSTRUMENTATIONKEY
    {
        get
        {
            // Check for legacy format first
            if (this.Properties.ContainsKey("APPINSIGHTS_INSTRUMENTATIONKEY"))
            {
                return this.Properties["APPINSIGHTS_INSTRUMENTATIONKEY"];
            }
            
            // Check for connection string format and extract the instrumentation key
            if (this.Properties.ContainsKey("APPLICATIONINSIGHTS_CONNECTION_STRING"))
            {
                var connectionString = this.Properties["APPLICATIONINSIGHTS_CONNECTION_STRING"];
                // An empty or whitespace connection string falls through to null instead of being
                // matched.
                if (!string.IsNullOrWhiteSpace(connectionString))
                {
                    // Parse connection string format: InstrumentationKey=xxx;IngestionEndpoint=yyy
                    var keyMatch = Regex.Match(connectionString, @"InstrumentationKey=([^;]+)");
                    if (keyMatch.Success)
                    {
                        return keyMatch.Groups[1].Value;
                    }
                }
            }
            
            return null;
        }
        // The setter always writes the legacy key and never touches the connection string, so the
        // getter returns this value afterwards.
        set
        {
            if (this.Properties.ContainsKey("APPINSIGHTS_INSTRUMENTATIONKEY"))
            {
                this.Properties["APPINSIGHTS_INSTRUMENTATIONKEY"] = value;
            }
            else
            {
                // Add is only reached when the key is absent, so it cannot throw on a duplicate.
                this.Properties.Add("APPINSIGHTS_INSTRUMENTATIONKEY", value);
            }
        }
    }
}
