/*
 * Static helpers for actions: they resolve subscription settings from names, look up Azure
 * location display names, and build form option lists with one entry marked selected. Location
 * lookups go through a shared LazyCache over the ServiceApi cache and a retry policy, and fall
 * back to the raw location name on any failure. Subscription lookups compare display names with
 * ignoreCase set.
 */
using Gallerel.Agent.Azure.Models;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.Subscriptions;
using Gallerel.Libraries.Common.Cache;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Polly;
using LazyCache;
using System.Runtime.Caching;
using Gallerel.Libraries.Api.Exceptions;
using Gallerel.Agent.Azure.Models.Settings;
using Gallerel.Agent.Azure.Models.ViewModels;

namespace Gallerel.Agent.Azure.Helpers
{
    public static class ActionHelper
    {
        internal static readonly IAppCache _cache = new CachingService(CacheManager.Instance.GetCache("ServiceApi"));

		/// <summary>
		/// Retries a failed API call three more times, after 1, 3 and 6 seconds, so there are at
		/// most four attempts; NotFound responses and other exception types are rethrown at once.
		/// </summary>
		private static readonly Policy _policy = Policy
			.Handle<ApiResponseException>(ex => !IsNotFoundException(ex))
			.WaitAndRetry(new List<TimeSpan>() {
				TimeSpan.FromSeconds(1),
				TimeSpan.FromSeconds(3),
				TimeSpan.FromSeconds(6)
			});

		/// <summary>
		/// Hook for Contract API to indicate that object not exists.
		/// </summary>
		private static bool IsNotFoundException(ApiResponseException ex)
		{
			// Used by the retry filter: retrying will not make a missing object appear, so a 404
			// ends the attempts.
			return (ex.Response.StatusCode == HttpStatusCode.NotFound);
		}

		internal static SubscriptionSettings GetSubscription(SettingsModel settingsModel, string applicationName, out string storageAccountName)
        {
            // Expects 'subscription/resourceGroup/storageAccount'. For example,
            // 'Prod/rg-data/store01' gives subscription 'Prod' and storage account 'store01'.
            // Fewer than three parts throws IndexOutOfRangeException below, and parts after the
            // third are ignored.
            string[] appInfo = applicationName.Split('/');
            string subscriptionName = appInfo[0];
            string resourceGroupName = appInfo[1];
            storageAccountName = appInfo[2];

            SubscriptionSettings subscriptionSettings = settingsModel.Subscriptions.Where(
                x => Strings.Compare(x.DisplayName, subscriptionName, ignoreCase: true)
            ).FirstOrDefault();

            // If display names repeat, the first match wins; no match throws rather than returning
            // null.
            return subscriptionSettings ?? throw new Exception("There is a problem to match a monitoring configuration using the Application Name: '" + applicationName + "'");
        }

		private static List<Location> GetLocations(SubscriptionSettings subscriptionSettings)
		{
			IAzureApiConnection azureApiConnection = subscriptionSettings.AzureAPIConnection;
			SubscriptionsManager subscriptionsManager = new SubscriptionsManager(azureApiConnection);
			// Runs inside the retry policy, so transient API errors can add up to ten seconds of
			// waiting.
			List<Location> locations = _policy.Execute(() => subscriptionsManager.ListLocations(subscriptionSettings.SubscriptionId));
			return locations;
		}

		/// <summary>
		/// Gets the location display name for a location from the cache, if not cached, it will be fetched from the API, later it will be cached.
		/// </summary>
		internal static string GetLocationDisplayName(SubscriptionSettings subscriptionSettings, string locationName)
        {
			try
			{
				// Fetched once per subscription and kept for seven days; later calls for any
				// location name reuse the same list.
				List<Location> locations = _cache.GetOrAdd("Locations" + subscriptionSettings.SubscriptionId, () => GetLocations(subscriptionSettings), DateTimeOffset.UtcNow.AddDays(7));

				if (locations != null)
				{
					Location location = locations.FirstOrDefault(l => Strings.Compare(l.Name, locationName));

					if (location != null)
					{
						return location.DisplayName;
					}
				}
			}
			catch
			{
				//Do nothing, just fall on, this is not critical.
			}
            
            // Reached on no match, a null list or any exception. For example, 'westeurope' missing
            // from the list returns 'westeurope' unchanged.
            return locationName;
        }

		internal static SubscriptionSettings GetSubscriptionFromExtendedSettingsByDisplayName(ExtendedServiceSettings _settings, string subscriptionName)
		{
			// Unlike GetSubscription, a blank name or missing settings returns null rather than
			// throwing.
			if (String.IsNullOrEmpty(subscriptionName) || _settings == null)
			{
				return null;
			}

			return _settings.Subscriptions.FirstOrDefault(s => Gallerel.Libraries.Common.Generic.Strings.Compare(s.DisplayName, subscriptionName, ignoreCase: true));
		}

		internal static SubscriptionSettings GetSubscriptionFromSettingsModelByDisplayName(SettingsModel settings, string subscriptionName)
		{
			if (String.IsNullOrEmpty(subscriptionName) || settings == null)
			{
				return null;
			}

			return settings.Subscriptions.FirstOrDefault(s => Gallerel.Libraries.Common.Generic.Strings.Compare(s.DisplayName, subscriptionName, ignoreCase: true));
		}

		internal static List<InputValue> GetLookbackIntervals(LookbackTimeSpanEnum LookbackTimeSpan)
		{
			List<InputValue> intervals = new List<InputValue>();

			// Adds one option per configured lookback entry; the entry whose key equals the enum's
			// numeric value is marked selected.
			foreach (KeyValuePair<int, string> interval in Lookback.LookbackTimeSpans)
			{
				intervals.Add(new InputValue()
				{
					DisplayValue = interval.Value,
					Value = interval.Key,
					Title = string.Empty,
					Attributes = ((int)LookbackTimeSpan == interval.Key) ? "selected" : string.Empty
				});
			}

			return intervals;
		}

		internal static List<InputValue> GetResourceStatusCodes(int defaultValue, bool isFailedRunsMode)
		{
			List<InputValue> ResourceStatusCodes = new List<InputValue>()
									{
										new InputValue()
										{
											DisplayValue = "OK",
											Value = 0,
											Title = string.Empty,
											Attributes = (defaultValue == 0) ? "selected" : string.Empty
										},
										new InputValue()
										{
											DisplayValue = "Error",
											Value = 1,
											Title = string.Empty,
											Attributes = (defaultValue == 1) ? "selected" : string.Empty
										},
										new InputValue()
										{
											DisplayValue = "All",
											Value = -1,
											Title = string.Empty,
											Attributes = (defaultValue == -1) ? "selected" : string.Empty
										}
									};

			// Only Error remains, but its selection still follows defaultValue: with defaultValue
			// 0, the single option is not marked selected.
			if (isFailedRunsMode)
			{
				ResourceStatusCodes = ResourceStatusCodes.Where(x => x.Value == 1).ToList();
			}

			return ResourceStatusCodes;
		}

		internal static List<object> GetResourceStatusCodes(ResourceStatusCode resourceStatusCode)
		{
			List<object> ResourceStatusCodes = new List<object>();

			foreach (ResourceStatusCode code in Enum.GetValues(typeof(ResourceStatusCode)))
			{
				// Every status code is offered: this enum has no PoisonMessage or ValidationFailed to leave out.
				{
					// The display text is the enum member name and the value is its integer, so
					// the option equal to resourceStatusCode gets 'selected'.
					ResourceStatusCodes.Add(new
					{
						DisplayValue = Enum.GetName(typeof(ResourceStatusCode), code),
						Value = (int)code,
						Title = string.Empty,
						Attributes = (resourceStatusCode == code) ? "selected" : string.Empty
					});
				}
			}

			return ResourceStatusCodes;
		}

		public static string GetIconByStatus(string status)
		{
			// The success icon is the fallback for any status not matched below; Cancelled and
			// Failed share the danger icon.
			string icon = "far fa-fw fa-circle-check text-success";

			if (Strings.Compare(status, "Cancelled", ignoreCase: true))
			{
				icon = "far fa-fw fa-times-circle text-danger";
			}
			else if (Strings.Compare(status, "Failed", ignoreCase: true))
			{
				icon = "far fa-fw fa-times-circle text-danger";
			}
			else if (Strings.Compare(status, "InProgress", ignoreCase: true))
			{
				icon = "far fa-fw fa-play";
			}
			else if (Strings.Compare(status, "Queued", ignoreCase: true))
			{
				icon = "far fa-fw fa-line-height";
			}
			else if (Strings.Compare(status, "Warning", ignoreCase: true))
			{
				icon = "far fa-exclamation-triangle text-warning";
			}
			return icon;
		}
	}
}
