using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Channels;
using Azure.Core;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.Azure.DataPipelines.AppRegistration.Monitoring
{
	using System;
	using System.Collections.Generic;
	using System.Threading;
	using System.Threading.Tasks;
	using Microsoft.Extensions.Options;
	using Gallerel.Agent.Azure.DataPipelines.AppRegistration.Monitoring.Models;
	using Gallerel.Agent.Azure.Services;
	using Gallerel.Agent.Azure.Settings.AppRegistration;

	/// <summary>
	/// Data collector for Azure App Registration Monitoring
	/// Monitors app registrations in configured Azure tenants including:
	/// - Display name, ApplicationId (ClientId)
	/// - Certificate factors (count, expiry, days until expiry)
	/// - Client secret factors (count, expiry, days until expiry)
	/// </summary>
	public class AzureAppRegistrationMonitorDataCollector : IDataCollector<MonitorUnionType, AgentSettingsModel>
	{
		private readonly ILogger<AzureAppRegistrationMonitorDataCollector> _logger;
		private Settings.Monitoring _monitoringConfig;
		private int _globalInterval;
		/// <summary>
		/// Set once after the first cycle's signal is written. It is never reset, including on
		/// Reload.
		/// </summary>
		private bool _initialCollectionComplete = false;
		/// <summary>
		/// This is counted in whole consecutive cycles without a sighting, not in elapsed time.
		/// </summary>
		private const int DELETION_THRESHOLD = 3; // Number of cycles before marking for deletion
		/// <summary>
		/// The separator splits the composite tracking key back into its fields when a deletion is
		/// sent.
		/// </summary>
		private const string KeySeparator = ">>>";
		private readonly IAzureActionCacheInvalidator? _actionCacheInvalidator;

		/// <summary>
		/// Checks if a certificate description (DisplayName) matches any auto-rotation exclude filter pattern.
		/// Auto-rotated certificates (e.g., from Lithnet Certificate Management driver) are managed by the
		/// provisioning system, so expiry notifications are suppressed for matching certificates.
		/// </summary>
		/// <param name="certificateDescription">The certificate DisplayName (description) to check.</param>
		/// <param name="excludeFilters">Regex patterns for auto-rotated certificates.</param>
		/// <returns>True if the certificate matches an exclude filter and should be suppressed.</returns>
		public bool IsAutoRotatedCertificate(string certificateDescription, IEnumerable<Settings.Certificates.CertificateExcludeFilter>? excludeFilters)
		{
			// A null or empty description never counts as auto-rotated. This keeps certificates
			// without a DisplayName out of the grouping in MarkSupersededAutoRotatedCertificates.
			if (excludeFilters == null || string.IsNullOrEmpty(certificateDescription))
			{
				return false;
			}

			// Disabled filters and blank patterns are ignored.
			foreach (var filter in excludeFilters.Where(f => f.Enabled && !string.IsNullOrWhiteSpace(f.Filter)))
			{
				try
				{
					// An invalid pattern is logged and skipped on every call, so one bad filter
					// doesn't stop later filters from matching.
					if (System.Text.RegularExpressions.Regex.IsMatch(certificateDescription, filter.Filter, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
					{
						return true;
					}
				}
				catch (ArgumentException ex)
				{
					this._logger.LogWarning(ex, "Invalid regex pattern in App Registration certificate exclude filter: '{Filter}'", filter.Filter);
				}
			}

			return false;
		}

		/// <summary>
		/// For each display name pattern matched by an exclude filter, identifies the certificate with the
		/// latest EndDateTime and sets <see cref="Models.AppRegistrationCredentialData.ExcludedFromExpiryMonitoring"/>
		/// to true on all other matched certificates for the same display name pattern.
		/// Only the newest certificate stays subject to expiry monitoring; older ones are dormant versions
		/// left behind by the auto-rotation process.
		/// </summary>
		/// <param name="certificates">All certificate credential data for a single App Registration.</param>
		/// <param name="excludeFilters">Exclude filter regex patterns configured for this subscription.</param>
		public void MarkSupersededAutoRotatedCertificates(
			List<Models.AppRegistrationCredentialData> certificates,
			IEnumerable<Settings.Certificates.CertificateExcludeFilter>? excludeFilters)
		{
			// Without filters, ExcludedFromExpiryMonitoring keeps whatever value the mapping gave
			// it.
			if (excludeFilters == null || certificates.Count == 0)
			{
				return;
			}

			// Group by DisplayName for certificates that match at least one exclude filter pattern.
			var groupedByDisplayName = certificates
				.Where(c => this.IsAutoRotatedCertificate(c.DisplayName ?? string.Empty, excludeFilters))
				.GroupBy(c => c.DisplayName ?? string.Empty, StringComparer.OrdinalIgnoreCase);

			// Grouping ignores case, matching the IgnoreCase regex, so "Cert" and "cert" are
			// treated as one rotation series.
			foreach (var group in groupedByDisplayName)
			{
				// The certificate with the latest EndDateTime is the current (active) one.
				Models.AppRegistrationCredentialData latest = group.OrderByDescending(c => c.EndDateTime ?? DateTimeOffset.MinValue).First();

				foreach (Models.AppRegistrationCredentialData cert in group)
				{
					// Only the latest certificate in each group is set back to false, and it is
					// re-set every cycle, so a certificate that was superseded becomes monitored
					// again if it later has the newest EndDateTime. When EndDateTime values tie,
					// OrderByDescending is stable, so the first certificate in Graph's order wins.
					// A missing EndDateTime counts as MinValue, so it is chosen only when every
					// certificate in the group lacks one.
					cert.ExcludedFromExpiryMonitoring = !ReferenceEquals(cert, latest);
				}
			}
		}

		// Dictionary to track resources that were seen in the current collection cycle
		private readonly ConcurrentDictionary<string, int> _lastSeenResources = new ConcurrentDictionary<string, int>();

		// Dictionary to track the last time a resource was processed
		private readonly ConcurrentDictionary<string, DateTime> _lastProcessedTime = new ConcurrentDictionary<string, DateTime>();

		/// <summary>
		/// Initializes a new instance of the <see cref="AzureAppRegistrationMonitorDataCollector"/> class.
		/// </summary>
		public AzureAppRegistrationMonitorDataCollector(
			ILogger<AzureAppRegistrationMonitorDataCollector> logger,
			IOptions<AgentSettingsModel> options,
			IAzureActionCacheInvalidator? actionCacheInvalidator = null)
		{
			this._logger = logger;
			this._actionCacheInvalidator = actionCacheInvalidator;
			this._monitoringConfig = options.Value.Monitoring;
			// The interval is in seconds and is attached to every message as
			// ResourceUpdateInterval.
			this._globalInterval = this._monitoringConfig.IntervalInSeconds;
		}

		/// <summary>
		/// Main entry point for collecting Azure App Registration data
		/// </summary>
		public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
		{
			// Track all resources seen in this collection cycle
			var seenThisCycle = new ConcurrentBag<string>();

			// Wrap everything in a try-catch to ensure we always send the InitialCollectionComplete signal
			try
			{
				await this.CollectAppRegistrationDataAsync(writer, seenThisCycle, stoppingToken);
				return true;
			}
			catch (Exception ex)
			{
				this._logger.LogError(ex, "An error occurred while collecting Azure App Registration data.");
				return false;
			}
			finally
			{
				// Always send the InitialCollectionComplete signal to prevent dashboard stuck state
				if (!this._initialCollectionComplete)
				{
					// stoppingToken is passed here as well, so if cancellation is already
					// requested this write can throw from the finally block instead of returning
					// the result above.
					await writer.WriteAsync(new MonitorUnionType
					{
						Type = SourceType.MonitoringAppRegistration,
						ResourceUpdateInterval = TimeSpan.FromSeconds(this._globalInterval),
						AppRegistrationMonitoringType = new AppRegistrationMonitoringUnionType
						{
							InitialCollectionComplete = true,
							AppRegistrations = new()
						}
					}, stoppingToken);

					this._initialCollectionComplete = true;
					this._logger.LogInformation("Initial collection cycle for Azure App Registration monitoring completed.");
				}
				else
				{
					// Only process missing resources if initial collection is complete
					await this.ProcessMissingResourcesAsync(writer, seenThisCycle, stoppingToken);
				}
			}
		}

		/// <summary>
		/// Performs the actual collection of App Registration data from Azure AD
		/// </summary>
		private async Task CollectAppRegistrationDataAsync(
			ChannelWriter<MonitorUnionType> writer,
			ConcurrentBag<string> seenThisCycle,
			CancellationToken stoppingToken)
		{
			var subscriptions = this._monitoringConfig.Subscriptions
				.Where(s => s.Enabled)
				.ToList();

			foreach (var subscription in subscriptions)
			{
				// Cancellation is checked between subscriptions so a stop request doesn't wait for
				// the next tenant's Graph calls.
				stoppingToken.ThrowIfCancellationRequested();

				// Skipped subscriptions write no keys, so apps earlier reported from them are
				// eventually sent as deleted.
				if (subscription.AppRegistration == null)
				{
					this._logger.LogDebug("Skipping subscription {TenantId} - AppRegistration not configured.", subscription.TenantId);
					continue;
				}

				// Get credentials for the subscription
				var cred = await AzureCredentialHelper.GetCredentialAsync(
					subscription,
					this._logger);

				try
				{
					// Use Microsoft Graph API to enumerate App Registrations
					this._logger.LogDebug("Collecting App Registrations from tenant '{TenantId}'...", subscription.TenantId);

					try
					{
						bool appRegistrationsFound = false;

						var httpClient = new System.Net.Http.HttpClient();
						// The token is requested for the subscription's own tenant, so each tenant
						// gets its own Graph client.
						var tokenContext = new TokenRequestContext(new[] { "https://graph.microsoft.com/.default" }, tenantId: subscription.TenantId);
						var token = await cred.GetTokenAsync(tokenContext, stoppingToken);
						httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + token.Token);

						var graphServiceClient = new Microsoft.Graph.GraphServiceClient(httpClient);

						var applications = await graphServiceClient.Applications.GetAsync(config =>
						{
							config.QueryParameters.Select = [
								"id", "appId", "displayName", "signInAudience",
								"publisherDomain", "identifierUris", "createdDateTime",
								"passwordCredentials", "keyCredentials",
								"disabledByMicrosoftStatus", "web", "api", "requiredResourceAccess"
							];
							config.QueryParameters.Top = 100;
						}, stoppingToken);

						// A null response or value list writes nothing for this tenant. Its
						// previously seen keys then start counting toward deletion. Graph returns
						// at most 100 apps a page; the next-page link brings the rest.
						while (applications?.Value is List<Microsoft.Graph.Models.Application> appList)
						{
							foreach (var app in appList)
							{
								stoppingToken.ThrowIfCancellationRequested();
								appRegistrationsFound = true;

								// A failure in one app is logged and the loop moves on. That app
								// is not marked seen, so repeated failures lead to a deletion
								// message.
								try
								{
									// Map password credentials
									var passwordCredentials = (app.PasswordCredentials ?? new List<Microsoft.Graph.Models.PasswordCredential>())
										.Select(pc => new AppRegistrationCredentialData
										{
											KeyId = pc.KeyId?.ToString() ?? string.Empty,
											DisplayName = pc.DisplayName,
											CredentialType = "Password",
											StartDateTime = pc.StartDateTime,
											EndDateTime = pc.EndDateTime,
											CustomKeyIdentifier = pc.CustomKeyIdentifier != null ?
												Convert.ToHexString(pc.CustomKeyIdentifier) : null,
											Hint = pc.Hint
										}).ToList();

									// Map key credentials (certificates)
									var keyCredentials = (app.KeyCredentials ?? new List<Microsoft.Graph.Models.KeyCredential>())
										.Select(kc => new AppRegistrationCredentialData
										{
											KeyId = kc.KeyId?.ToString() ?? string.Empty,
											DisplayName = kc.DisplayName,
											CredentialType = kc.Type,
											StartDateTime = kc.StartDateTime,
											EndDateTime = kc.EndDateTime,
											CustomKeyIdentifier = kc.CustomKeyIdentifier != null ?
												Convert.ToHexString(kc.CustomKeyIdentifier) : null
										}).ToList();

									// Mark extra auto-rotated certificates as excluded from expiry monitoring.
									// Only the certificate with the latest EndDateTime per display name stays active.
									this.MarkSupersededAutoRotatedCertificates(keyCredentials, subscription.AppRegistration.CertificateThresholds?.ExcludeFilters);

									// Fetch federated identity credentials
									var federatedCredentials = new List<FederatedIdentityCredentialData>();
									// Failing to fetch federated credentials is not fatal. The app
									// is still reported, with an empty federated list.
									try
									{
										var fedCredsResponse = await graphServiceClient.Applications[app.Id].FederatedIdentityCredentials
											.GetAsync(cancellationToken: stoppingToken);

										if (fedCredsResponse?.Value != null)
										{
											federatedCredentials = fedCredsResponse.Value
												.Select(fc => new FederatedIdentityCredentialData
												{
													Name = fc.Name ?? string.Empty,
													Issuer = fc.Issuer,
													Subject = fc.Subject,
													Description = fc.Description,
													Audiences = fc.Audiences?.ToList() ?? new List<string>()
												})
												.ToList();
										}
									}
									catch (Exception ex)
									{
										// Non-critical: App registration may not have federated credentials
										this._logger.LogDebug(ex, "Could not fetch federated identity credentials for app {AppId}", app.AppId);
									}

									// Map OAuth2 permission scopes (exposed API scopes)
									var oauth2PermissionScopes = (app.Api?.Oauth2PermissionScopes ?? new List<Microsoft.Graph.Models.PermissionScope>())
										.Select(scope => new OAuth2PermissionScopeData
										{
											Id = scope.Id ?? Guid.Empty,
											Value = scope.Value ?? string.Empty,
											IsEnabled = scope.IsEnabled ?? false,
											Type = scope.Type,
											AdminConsentDisplayName = scope.AdminConsentDisplayName,
											AdminConsentDescription = scope.AdminConsentDescription
										})
										.ToList();

									// Map required resource access (assigned API permissions)
									// For app registrations: required permissions are what THIS app needs from OTHER APIs
									var assignedPermissions = new List<AssignedPermissionData>();
									foreach (var requiredResourceAccess in app.RequiredResourceAccess ?? new List<Microsoft.Graph.Models.RequiredResourceAccess>())
									{
										foreach (var resourceAccess in requiredResourceAccess.ResourceAccess ?? new List<Microsoft.Graph.Models.ResourceAccess>())
										{
											assignedPermissions.Add(new AssignedPermissionData
											{
												ResourceAppId = requiredResourceAccess.ResourceAppId ?? string.Empty,
												PermissionId = resourceAccess.Id ?? Guid.Empty,
												PermissionType = resourceAccess.Type?.ToString() ?? "Unknown"
											});
										}
									}

									var appRegistrationData = new AppRegistrationData
									{
										DisplayName = app.DisplayName ?? string.Empty,
										ApplicationId = app.AppId ?? string.Empty,
										ObjectId = app.Id ?? string.Empty,
										TenantId = subscription.TenantId,
										SubscriptionDisplayName = subscription.DisplayName,
										SignInAudience = app.SignInAudience,
										IdentifierUri = app.IdentifierUris?.FirstOrDefault(),
										Homepage = app.Web?.HomePageUrl,
										PublisherDomain = app.PublisherDomain,
										Disabled = !string.IsNullOrEmpty(app.DisabledByMicrosoftStatus),
										CreatedDateTime = app.CreatedDateTime,
										PasswordCredentials = passwordCredentials,
										KeyCredentials = keyCredentials,
										FederatedIdentityCredentials = federatedCredentials,
										OAuth2PermissionScopes = oauth2PermissionScopes,
										AssignedPermissions = assignedPermissions
									};

									// The non-null assertion holds because subscriptions without
									// AppRegistration are skipped above.
									await this.WriteAppRegistrationDataAsync(writer, appRegistrationData, subscription.AppRegistration!, seenThisCycle, stoppingToken);

									this._logger.LogDebug(
										"Collected App Registration data for '{AppName}' (AppId={AppId}): PasswordCredentials={PasswordCount}, KeyCredentials={KeyCount}, FederatedCreds={FederatedCount}",
										app.DisplayName, app.AppId, passwordCredentials.Count, keyCredentials.Count, federatedCredentials.Count);

								}
								catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
								{
									// Cancellation exits the whole collection, skipping the
									// remaining apps and subscriptions. GetDataAsync's finally
									// block still runs, so missing-resource counting still happens
									// for apps not reached in this cycle.
									return;
								}
								catch (Exception ex)
								{
									this._logger.LogWarning(ex, "Error processing App Registration '{AppName}' (Id={Id})", app.DisplayName, app.Id);
								}
							}

							if (applications.OdataNextLink == null) break;
							applications = await graphServiceClient.Applications.WithUrl(applications.OdataNextLink).GetAsync(cancellationToken: stoppingToken);
						}
					}
					catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
					{
						return;
					}
					catch (Exception ex)
					{
						this._logger.LogError(ex, "Error collecting App Registrations from Graph API for tenant '{TenantId}'", subscription.TenantId);
					}
				}
				catch (Exception ex)
				{
					this._logger.LogError(ex, "Failed to connect to tenant '{TenantId}' subscription '{SubscriptionId}'", subscription.TenantId, subscription.SubscriptionId);
				}
			}
		}

		/// <summary>
		/// Writes App Registration data to the channel and updates the tracking dictionary
		/// </summary>
		protected async Task WriteAppRegistrationDataAsync(
			ChannelWriter<MonitorUnionType> writer,
			AppRegistrationData appRegistrationData,
			AppRegistrationConfiguration configuration,
			ConcurrentBag<string> seenThisCycle,
			CancellationToken stoppingToken)
		{
			var monitoringType = new AppRegistrationMonitoringUnionType
			{
				AppRegistrations = new List<AppRegistrationData> { appRegistrationData },
				Configuration = configuration
			};

			var unionType = new MonitorUnionType
			{
				Type = SourceType.MonitoringAppRegistration,
				AppRegistrationMonitoringType = monitoringType,
				ResourceUpdateInterval = TimeSpan.FromSeconds(this._globalInterval)
			};

			// The message is written before the key is marked seen, so a failed write leaves the
			// app unmarked for this cycle.
			await writer.WriteAsync(unionType, stoppingToken);

			// Track this resource as seen in current cycle using a composite key
			// Combine DisplayName + SubscriptionDisplayName + TenantId + ApplicationId to uniquely identify app registration
			var key = $"AppRegistration{KeySeparator}{appRegistrationData.DisplayName}{KeySeparator}{appRegistrationData.SubscriptionDisplayName}{KeySeparator}{appRegistrationData.TenantId}{KeySeparator}{appRegistrationData.ApplicationId}";
			this.MarkResourceAsSeen(key, seenThisCycle);
		}

		/// <summary>
		/// Reloads monitoring configuration when settings change
		/// </summary>
		public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
		{
			this._monitoringConfig = settings.Monitoring;
			// The new interval applies to messages written after the reload. Tracking dictionaries
			// and the initial-completion flag are kept, so missing counts continue across the
			// reload.
			this._globalInterval = settings.Monitoring.IntervalInSeconds;

			// Invalidate cached health check/action results in the Product API
			this._actionCacheInvalidator?.InvalidateCategoryFamilies("appregistration");

			this._logger.LogInformation("Azure App Registration monitor data collector configuration reloaded.");
		}

		/// <summary>
		/// Resets the last processed time for a specific configuration
		/// </summary>
		public void ResetLastProcessedTimeForConfiguration(Guid id)
		{
			// Remove all keys associated with the configuration
			var keysToRemove = this._lastProcessedTime.Keys
				.Where(k => k.Contains(id.ToString()))
				.ToList();

			foreach (var key in keysToRemove)
			{
				// Entries are set to MinValue rather than removed, so the key remains present. The
				// match is a substring test on the Guid in its default hyphenated form.
				this._lastProcessedTime[key] = DateTime.MinValue;
			}
		}

		/// <summary>
		/// Marks a resource as seen in the current collection cycle
		/// </summary>
		private void MarkResourceAsSeen(string key, ConcurrentBag<string> seenThisCycle)
		{
			seenThisCycle.Add(key);

			// Reset the missing counter since this resource was found
			this._lastSeenResources.AddOrUpdate(key, 0, (_, _) => 0);
		}

		/// <summary>
		/// Processes resources that weren't seen in the current cycle for potential deletion
		/// </summary>
		private async Task ProcessMissingResourcesAsync(
			ChannelWriter<MonitorUnionType> writer,
			ConcurrentBag<string> seenThisCycle,
			CancellationToken stoppingToken)
		{
			// Find resources not seen in this cycle
			var missingResources = new List<string>();

			// ToArray takes a snapshot so the dictionary can be updated while it is iterated.
			foreach (var resource in this._lastSeenResources.ToArray())
			{
				var key = resource.Key;

				// Any key not written during this cycle counts as missing, including keys from
				// tenants whose Graph call failed or that were skipped after cancellation.
				if (!seenThisCycle.Contains(key))
				{
					// Resource wasn't seen in this cycle
					var newMissingCount = this._lastSeenResources.AddOrUpdate(key, 1, (_, oldCount) => oldCount + 1);

					if (newMissingCount >= DELETION_THRESHOLD)
					{
						// Resource has been missing for multiple cycles
						missingResources.Add(key);
						this._logger.LogInformation(
							"AppRegistration: Resource '{Key}' not seen for {Cycles} cycles, marking for deletion",
							key, newMissingCount);
					}
				}
			}

			// Process deletions
			foreach (var key in missingResources)
			{
				try
				{
					var keyParts = key.Split(KeySeparator);

					// Keys with fewer than five parts are skipped but not removed, so they stay
					// tracked and are counted as missing again every cycle.
					if (keyParts.Length < 2)
					{
						continue;
					}

					if (keyParts.Length < 5)
					{
						continue;
					}

					// Fields are read by position in the order WriteAppRegistrationDataAsync
					// builds the key: [0] is the "AppRegistration" prefix, then display name,
					// subscription, tenant and application id.
					var displayName = keyParts[1];
					var subscriptionDisplayName = keyParts[2];
					var tenantId = keyParts[3];
					var applicationId = keyParts[4];

					this._logger.LogInformation(
						"AppRegistration: Sending deletion message for '{DisplayName}' (ApplicationId: {ApplicationId})",
						displayName, applicationId);

					// Send an "empty" message with isDeleted flag to the API
					await writer.WriteAsync(new MonitorUnionType
					{
						Type = SourceType.MonitoringAppRegistration,
						AppRegistrationMonitoringType = new AppRegistrationMonitoringUnionType
						{
							Delete = true,
							AppRegistrations = new List<AppRegistrationData>
							{
								new()
								{
									// The key holds no object id, so the deletion message
									// identifies the registration by tenant, subscription, display
									// name and application id only.
									DisplayName = displayName,
									ApplicationId = applicationId,
									ObjectId = string.Empty,
									TenantId = tenantId,
									SubscriptionDisplayName = subscriptionDisplayName
								}
							}
						},
						ResourceUpdateInterval = TimeSpan.FromSeconds(this._globalInterval)
					}, stoppingToken);

					// Remove this resource from tracking after deletion is being processed
					this._lastSeenResources.TryRemove(key, out _);

					this._logger.LogDebug(
						"AppRegistration: Removed '{Key}' from tracking dictionary after deletion",
						key);
				}
				catch (Exception ex)
				{
					this._logger.LogError(ex,
						"AppRegistration: Error processing deletion for '{Key}'",
						key);
				}
			}
		}
	}
}
