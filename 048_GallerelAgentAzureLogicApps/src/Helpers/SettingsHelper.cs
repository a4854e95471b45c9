/*
 * Turns a millisecond count held in a string into a short readable time span, or hands the text
 * back unchanged when it parses to NaN. It also splits a slash-separated application name into
 * subscription and resource group names and looks up that subscription's settings.
 */
using System;
using Gallerel.Libraries.Azure.Connections;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Agent.AzureLogicApps.Models;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using System.Linq;

namespace Gallerel.Agent.AzureLogicApps.Helpers
{
    internal static class SettingsHelper
    {
        internal static string TryToReadableString(this string value)
        {
            try
            {
                var longValue = Extensions.Doubles.ParseCultureSafe(value);
                if (!double.IsNaN(longValue))
                {
                    // The value is taken as milliseconds: "1500" gives 1500 × 10,000 = 15,000,000
                    // ticks, which is 1.5 seconds.
                    return TimeSpan.FromTicks((long)(longValue * TimeSpan.TicksPerMillisecond)).Floor(1).ToReadableString(1, TimeSpans.DisplayFormat.Short);
                }
            }
            catch (Exception ex)
            {
                // Any failure while parsing or formatting is wrapped, and the message carries the
                // offending input.
                throw new Exception("Could not convert value " + value + " to a readable timespan", ex);
            }

            // Reached only when the parse yields NaN.
            return value;
        }

        internal static SubscriptionSettings GetSettingsByApplicationName(ExtendedServiceSettings settings, string applicationName, out string subscriptionName, out string resourceGroupName)
        {
            var parts = applicationName.Split('/');
            // Both branches take the first two segments, and a third segment is ignored. A name
            // with no slash throws IndexOutOfRangeException when parts[1] is read.
            if (parts.Length == 3)
            {
                subscriptionName = parts[0];
                resourceGroupName = parts[1];
            }
            else
            {
                //  ApplicationName is <SubscriptionName>/<ResourceGroupName> 
                subscriptionName = parts[0];  // <SubscriptionName>
                resourceGroupName = parts[1]; // <ResourceGroupName>
            }

            // Out parameters cannot be captured in a lambda, so the name is copied into a local
            // first.
            var sn = subscriptionName;

            // Gives the type's default when no subscription name matches.
            return settings.Subscriptions.FirstOrDefault(s => s.Name.Compare(sn, true));
        }
    }
}
