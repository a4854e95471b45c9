using Gallerel.Libraries.Azure.Models.Base;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Gallerel.Agent.Azure.Extensions
{
    /// <summary>
    /// Azure Resource Extension.
    /// </summary>
    public static class AzureResourceExtension
    {
        /// <summary>
        /// Try to Get SubscriptionId from an AzureResource.Id.
        /// </summary>
        /// <param name="azureResource"></param>
        /// <param name="subscriptionId"></param>
        /// <returns></returns>
        public static bool TryGetSubscriptionId(this AzureResource azureResource, out string subscriptionId)
        {
            // An id that is null, empty or only whitespace yields false and a null subscriptionId.
            if (!string.IsNullOrWhiteSpace(azureResource.Id))
            {
                // Lazy capture stops at the first slash or at the end, so
                // "/subscriptions/abc/resourceGroups/rg" gives "abc". Matching is case-sensitive.
                var regExAzureResource = new Regex(@"subscriptions\/(.*?)(\/|$)");
                var matchedAzureResource = regExAzureResource.Match(azureResource.Id);
                // Groups always holds group 0, so a successful match is what guarantees Groups[1]
                // exists; the value can be empty for "subscriptions//".
                if (matchedAzureResource.Success && matchedAzureResource.Groups.Count > 0)
                {
                    subscriptionId = matchedAzureResource.Groups[1].Value;

                    return true;
                }
            }

            subscriptionId = null;
            return false;
        }

        /// <summary>
        /// Used to Iterare with Foreach properly if null.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <returns></returns>
        public static IEnumerable<T> OrEmptyIfNull<T>(
    this IEnumerable<T> source)
        {
            // Lets callers iterate a null sequence without a null check.
            return source ?? Enumerable.Empty<T>();
        }

        /// <summary>
        /// Get UI Icon Class for boolean IsDisabled.
        /// </summary>
        /// <param name="isDisabled"></param>
        /// <returns></returns>
        public static string GetEnabledDisabledIcon(this bool isDisabled)
        {

            // Takes isDisabled, so false means enabled and picks the green check icon.
            if (!isDisabled)
                return "far fa-fw fa-check-circle text-success";
            else
                return "far fa-fw fa-times-circle text-danger";
        }

    }
}
