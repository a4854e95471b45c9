/*
 * Builds the data behind certificate detail and edit views and stores per-subscription expiry
 * warning and error limits. Both view-model methods resolve the subscription and resource group
 * from the application name and start every field at an empty default. They then fill the fields
 * from one of two lookups, chosen by whether the resource name contains a slash: a site-scoped
 * lookup through ArmClient, or a resource-group lookup through CertificateManager. Azure failures
 * during the lookup are logged and leave the defaults in place. EditThresholdsAsync validates the
 * limits, writes them into the subscription's Certificates section and saves the whole settings
 * object.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Azure.Core;
using Azure.Identity;
using Azure.ResourceManager;
using Azure.ResourceManager.AppService;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Azure.Common;
using Gallerel.Agent.Azure.Models.Actions;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Agent.Azure.Settings.Certificates;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Managers.AppServices.Certificates;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Azure.Services.Actions;

/// <summary>
/// Service implementation for Certificate operations.
/// </summary>
public class CertificateActionService : ICertificateActionService
{
	private readonly ILogger<CertificateActionService> _logger;
	private readonly IAzureApiConnectionFactory _connectionFactory;
	/// <summary>
	/// Read through CurrentValue on each use, so subscription lookups see the settings as they
	/// stand at call time.
	/// </summary>
	private readonly IOptionsMonitor<AgentSettingsModel> _settings;
	private readonly ISubscriptionDisplayNameCache _subscriptionDisplayNameCache;
	private readonly IAzurePortalLinkService _portalLinkService;
	private readonly ISaveProtectedSettingsService _saveProtectedSettingsService;

	public CertificateActionService(
		ILogger<CertificateActionService> logger,
		IAzureApiConnectionFactory connectionFactory,
		IOptionsMonitor<AgentSettingsModel> settings,
		ISubscriptionDisplayNameCache subscriptionDisplayNameCache,
		IAzurePortalLinkService portalLinkService,
		ISaveProtectedSettingsService saveProtectedSettingsService)
	{
		_logger = logger;
		_connectionFactory = connectionFactory;
		_settings = settings;
		_subscriptionDisplayNameCache = subscriptionDisplayNameCache;
		_portalLinkService = portalLinkService;
		_saveProtectedSettingsService = saveProtectedSettingsService;
	}

	/// <summary>
	/// Gets detailed information about a Certificate with related resource keys.
	/// </summary>
	public Task<CertificateDetailsResult> GetDetailsAsync(
		string certificateId,
		string subscriptionId,
		CancellationToken cancellationToken = default)
	{
		_logger.LogInformation("Getting details for Certificate '{CertificateId}' (subscription: {SubscriptionId})", certificateId, subscriptionId);

		// Bad input gives a failed result instead of an exception. A null id is reported as an
		// empty string.
		if (string.IsNullOrWhiteSpace(certificateId))
		{
			return Task.FromResult(CertificateDetailsResult.Failed(certificateId ?? string.Empty, "Certificate ID is required", "The certificateId parameter cannot be null or empty."));
		}

		if (string.IsNullOrWhiteSpace(subscriptionId))
		{
			return Task.FromResult(CertificateDetailsResult.Failed(certificateId, "Subscription ID is required", "The subscriptionId parameter cannot be null or empty."));
		}

		_logger.LogWarning("Get details operation not yet implemented - awaiting Gallerel.Libraries.Azure integration");
		return Task.FromResult(CertificateDetailsResult.Failed(certificateId, $"Get details operation for Certificate '{certificateId}' is not yet implemented", "This feature requires Gallerel.Libraries.Azure integration. See prd.md section 7."));
	}

	/// <summary>
	/// Gets view model data for Certificate details view.
	/// </summary>
	public Task<dynamic> GetDetailsViewModelAsync(
		string resourceName,
		string applicationName,
		CancellationToken cancellationToken = default)
	{
		_logger.LogDebug("Getting Certificate details view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);

		try
		{
			// Neither value is checked here. A null subscription skips both Azure lookups below
			// and leaves only defaults and threshold values in the view model.
			var (subscription, resourceGroupName) = ResolveCertificateApplication(applicationName);
			var certConfig = subscription?.Certificates;
			// When the subscription has no Certificates section, or no subscription was found, the
			// limits fall back to 14 warning and 7 error days and the flag stays false.
			bool hasThresholdsConfigured = certConfig is not null;
			int warningThreshold = certConfig?.WarningLimit ?? 14;
			int errorThreshold = certConfig?.ErrorLimit ?? 7;
			string description = certConfig?.Description ?? string.Empty;

			// Starts as a link for the application name and is replaced by a link for the
			// certificate resource id once a lookup succeeds. The ?? keeps the earlier link when
			// no link comes back for the id.
			string portalUrl = _portalLinkService.GetResourcePortalUrl(applicationName) ?? string.Empty;
			string location = string.Empty;
			string resourceGroup = resourceGroupName;
			string issuer = string.Empty;
			string issueDate = string.Empty;
			string expirationDate = string.Empty;
			string subject = string.Empty;
			string thumbprint = string.Empty;
			bool isValid = false;
			object[] tags = Array.Empty<object>();
			string[] hostNames = Array.Empty<string>();
			string applicationType = string.Empty;

			// A slash marks a site-bound name such as "web1/cert1", which is handled by
			// GetAppCertificate. A plain name goes to CertificateManager in the resource group. A
			// null resourceName throws here and is logged and rethrown by the outer handler.
			bool isPerCertQuery = resourceName.Contains('/');
			// Azure errors are contained here. Fields assigned before the failure keep their
			// values and the rest stay at their defaults, so a view model is still returned.
			try
			{
				if (subscription != null && isPerCertQuery)
				{
					// Per-resource lookup: <siteName>/<certName> via ArmClient
					var singleCert = GetAppCertificate(subscription, resourceGroupName, resourceName);
					portalUrl = _portalLinkService.GetResourcePortalUrl(singleCert.Id) ?? portalUrl;
					// Falls back to the raw region name when the display name cannot be resolved.
					location = AzureLocationHelper.GetLocationDisplayName(_connectionFactory, _logger, subscription, singleCert.Location);
					issuer = singleCert.Issuer;
					issueDate = singleCert.IssueDate;
					expirationDate = singleCert.ExpirationDate;
					subject = singleCert.SubjectName;
					thumbprint = singleCert.Thumbprint;
					isValid = singleCert.IsValid;
					applicationType = singleCert.ApplicationType;
					hostNames = singleCert.HostNames;
				}

				// The two conditions exclude each other, so at most one lookup runs per call.
				if (subscription != null && !isPerCertQuery)
				{
					// Single certificate lookup: existing CertificateManager path
					var connection = _connectionFactory.CreateForSubscription(subscription);
					var certificateManager = new CertificateManager(connection, subscription.SubscriptionId);
					var cert = certificateManager.GetCertificate(resourceGroupName, resourceName);

					// A missing certificate leaves every field at its default, and nothing is
					// logged.
					if (cert != null)
					{
						portalUrl = _portalLinkService.GetResourcePortalUrl(cert.Id) ?? portalUrl;
						location = AzureLocationHelper.GetLocationDisplayName(_connectionFactory, _logger, subscription, cert.Location ?? string.Empty);
						resourceGroup = cert.ResourceGroupName ?? resourceGroup;
						issuer = cert.Properties?.Issuer ?? string.Empty;
						// With no Properties, both dates become empty. Otherwise they use the same
						// sortable 24-hour format as GetAppCertificate.
						issueDate = cert.Properties?.IssueDate.ToString("yyyy-MM-dd HH:mm:ss") ?? string.Empty;
						expirationDate = cert.Properties?.ExpirationDate.ToString("yyyy-MM-dd HH:mm:ss") ?? string.Empty;
						subject = cert.Properties?.SubjectName ?? string.Empty;
						thumbprint = cert.Properties?.Thumbprint ?? string.Empty;
						isValid = cert.Properties?.Valid ?? false;
						hostNames = cert.Properties?.HostNames?.ToArray() ?? Array.Empty<string>();
						// Tags are sorted by key in descending order and projected to
						// TagName/DisplayName pairs, so keys "env" and "app" come out as "env"
						// then "app". Tags are only filled on this path.
						tags = cert.Tags?
							.OrderByDescending(t => t.Key)
							.Select(t => new { TagName = t.Key, DisplayName = t.Value })
							.ToArray<object>() ?? Array.Empty<object>();
					}
				}
			}
			catch (Exception azureEx)
			{
				_logger.LogWarning(azureEx, "Failed to fetch Azure Certificate details for {ResourceName}", resourceName);
			}

			// Subject and SubjectName hold the same value, as do IsValid and State and each pair
			// of threshold fields, so a view reading either name gets the same value.
			var viewModel = new
			{
				Name = resourceName,
				CategoryName = "Certificate",
				LinkToAzurePortal = portalUrl,
				StatusIcon = "fa-certificate",
				Status = string.Empty,
				SubscriptionId = subscription?.SubscriptionId ?? string.Empty,
				SubscriptionName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscription?.DisplayName, subscription?.SubscriptionId),
				TenantId = subscription?.TenantId ?? string.Empty,
				Location = location,
				ResourceGroupName = resourceGroup,
				Subject = subject,
				Issuer = issuer,
				IssuedDate = issueDate,
				SubjectName = subject,
				Thumbprint = thumbprint,
				SerialNumber = string.Empty,
				ValidFrom = string.Empty,
				ExpirationDate = expirationDate,
				DaysUntilExpiration = (int?)null,
				IsExpired = false,
				IsValid = isValid,
				State = isValid,
				Enabled = false,
				KeyVaultName = string.Empty,
				CertificateName = string.Empty,
				Version = string.Empty,
				HostNames = hostNames,
				ApplicationType = applicationType,
				HasApplicationType = applicationType.Length > 0,
				HasThresholdsConfigured = hasThresholdsConfigured,
				WarningLimit = warningThreshold,
				ErrorLimit = errorThreshold,
				WarningDaysThreshold = warningThreshold,
				ErrorDaysThreshold = errorThreshold,
				Description = description,
				Tags = tags
			};

			// All the work above runs synchronously, so the returned task is already completed.
			return Task.FromResult<dynamic>(viewModel);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error getting Certificate details view model for {ResourceName}", resourceName);
			// Rethrows with the original stack. Failures outside the inner try, such as in
			// resolving the application or the subscription name, reach the caller.
			throw;
		}
	}

	/// <summary>
	/// Gets view model data for Certificate edit form with per-resource thresholds.
	/// </summary>
	public Task<dynamic> GetEditViewModelAsync(
		string resourceName,
		string applicationName,
		CancellationToken cancellationToken = default)
	{
		_logger.LogDebug("Getting Certificate edit view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);

		try
		{
			// Resolved the same way as in the details view model.
			var (subscription, resourceGroupName) = ResolveCertificateApplication(applicationName);
			var certConfig = subscription?.Certificates;
			// IsNew stays true until the subscription has a Certificates section, which
			// EditThresholdsAsync creates on the first save.
			bool isNew = certConfig is null;
			int warningThreshold = certConfig?.WarningLimit ?? 14;
			int errorThreshold = certConfig?.ErrorLimit ?? 7;
			string description = certConfig?.Description ?? string.Empty;

			string portalUrl = _portalLinkService.GetResourcePortalUrl(applicationName) ?? string.Empty;
			string location = string.Empty;
			string resourceGroup = resourceGroupName;
			string issuer = string.Empty;
			string issueDate = string.Empty;
			string expirationDate = string.Empty;
			string subject = string.Empty;
			string thumbprint = string.Empty;
			bool isValid = false;
			object[] tags = Array.Empty<object>();

			// Follows the same slash rule as the details view model. Unlike it, this path never
			// sets host names, and the view model has no HostNames field.
			bool isPerCertQuery = resourceName.Contains('/');
			string applicationType = string.Empty;

			try
			{
				if (subscription != null && isPerCertQuery)
				{
					var singleCert = GetAppCertificate(subscription, resourceGroupName, resourceName);
					portalUrl = _portalLinkService.GetResourcePortalUrl(singleCert.Id) ?? portalUrl;
					location = AzureLocationHelper.GetLocationDisplayName(_connectionFactory, _logger, subscription, singleCert.Location);
					issuer = singleCert.Issuer;
					issueDate = singleCert.IssueDate;
					expirationDate = singleCert.ExpirationDate;
					subject = singleCert.SubjectName;
					thumbprint = singleCert.Thumbprint;
					isValid = singleCert.IsValid;
					applicationType = singleCert.ApplicationType;
				}

				if (subscription != null && !isPerCertQuery)
				{
					var connection = _connectionFactory.CreateForSubscription(subscription);
					var certificateManager = new CertificateManager(connection, subscription.SubscriptionId);
					var cert = certificateManager.GetCertificate(resourceGroupName, resourceName);

					if (cert != null)
					{
						portalUrl = _portalLinkService.GetResourcePortalUrl(cert.Id) ?? portalUrl;
						location = AzureLocationHelper.GetLocationDisplayName(_connectionFactory, _logger, subscription, cert.Location ?? string.Empty);
						resourceGroup = cert.ResourceGroupName ?? resourceGroup;
						issuer = cert.Properties?.Issuer ?? string.Empty;
						issueDate = cert.Properties?.IssueDate.ToString("yyyy-MM-dd HH:mm:ss") ?? string.Empty;
						expirationDate = cert.Properties?.ExpirationDate.ToString("yyyy-MM-dd HH:mm:ss") ?? string.Empty;
						subject = cert.Properties?.SubjectName ?? string.Empty;
						thumbprint = cert.Properties?.Thumbprint ?? string.Empty;
						isValid = cert.Properties?.Valid ?? false;
						tags = cert.Tags?
							.OrderByDescending(t => t.Key)
							.Select(t => new { TagName = t.Key, DisplayName = t.Value })
							.ToArray<object>() ?? Array.Empty<object>();
					}
				}
			}
			catch (Exception azureEx)
			{
				_logger.LogWarning(azureEx, "Failed to fetch Azure Certificate edit details for {ResourceName}", resourceName);
			}

			var viewModel = new
			{
				Name = resourceName,
				CategoryName = "Certificate",
				LinkToAzurePortal = portalUrl,
				StatusIcon = "fa-certificate",
				Status = string.Empty,
				SubscriptionId = subscription?.SubscriptionId ?? string.Empty,
				SubscriptionName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscription?.DisplayName, subscription?.SubscriptionId),
				TenantId = subscription?.TenantId ?? string.Empty,
				Location = location,
				ResourceGroupName = resourceGroup,
				Subject = subject,
				Issuer = issuer,
				IssuedDate = issueDate,
				SubjectName = subject,
				Thumbprint = thumbprint,
				ValidFrom = string.Empty,
				ExpirationDate = expirationDate,
				DaysUntilExpiration = (int?)null,
				IsExpired = false,
				IsValid = isValid,
				State = isValid,
				Enabled = false,
				IsNew = isNew,
				ApplicationType = applicationType,
				HasApplicationType = applicationType.Length > 0,
				Description = description,
				WarningLimit = warningThreshold,
				ErrorLimit = errorThreshold,
				WarningDaysThreshold = warningThreshold,
				ErrorDaysThreshold = errorThreshold,
				Tags = tags
			};

			return Task.FromResult<dynamic>(viewModel);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error getting Certificate edit view model for {ResourceName}", resourceName);
			throw;
		}
	}

	/// <summary>
	/// Edits the warning and error thresholds for a Certificate.
	/// </summary>
	public Task<CertificateEditResult> EditThresholdsAsync(
		string certificateId,
		string subscriptionId,
		int warningDaysThreshold,
		int errorDaysThreshold,
		string? description = null,
		CancellationToken cancellationToken = default)
	{
		_logger.LogInformation("Editing thresholds for Certificate '{CertificateId}' (subscription: {SubscriptionId}, warning: {WarningDays}, error: {ErrorDays})",
			certificateId, subscriptionId, warningDaysThreshold, errorDaysThreshold);

		if (string.IsNullOrWhiteSpace(certificateId))
		{
			return Task.FromResult(CertificateEditResult.Failed(certificateId ?? string.Empty, "Certificate ID is required", "The certificateId parameter cannot be null or empty."));
		}

		if (string.IsNullOrWhiteSpace(subscriptionId))
		{
			return Task.FromResult(CertificateEditResult.Failed(certificateId, "Subscription ID is required", "The subscriptionId parameter cannot be null or empty."));
		}

		// Checks run in order and the first failure is returned: both limits must be zero or more,
		// and the error limit may not exceed the warning limit. Warning 14 with error 7 passes,
		// equal values pass, and warning 5 with error 7 fails.
		if (warningDaysThreshold < 0)
		{
			return Task.FromResult(CertificateEditResult.Failed(certificateId, "Warning threshold must be non-negative", "The warningDaysThreshold parameter must be 0 or greater."));
		}

		if (errorDaysThreshold < 0)
		{
			return Task.FromResult(CertificateEditResult.Failed(certificateId, "Error threshold must be non-negative", "The errorDaysThreshold parameter must be 0 or greater."));
		}

		if (errorDaysThreshold > warningDaysThreshold)
		{
			return Task.FromResult(CertificateEditResult.Failed(certificateId, "Error threshold must not exceed warning threshold", "The errorDaysThreshold must be less than or equal to warningDaysThreshold."));
		}

		try
		{
			// The settings object read here is what gets saved below, as a whole rather than only
			// the edited subscription.
			var currentSettings = _settings.CurrentValue;
			var foundSubscription = AgentHelper.GetSubscriptionById(subscriptionId, _settings);

			if (foundSubscription == null)
			{
				return Task.FromResult(CertificateEditResult.Failed(certificateId, $"No subscription found for subscription '{subscriptionId}'", null));
			}

			// Creates the section on the first edit, which is what turns IsNew false in the edit
			// view model.
			foundSubscription.Certificates ??= new();
			foundSubscription.Certificates.WarningLimit = warningDaysThreshold;
			foundSubscription.Certificates.ErrorLimit = errorDaysThreshold;
			// A null description leaves the stored one unchanged, while an empty string clears it.
			if (description is not null)
			{
				foundSubscription.Certificates.Description = description;
			}

			// Save protected settings
			_saveProtectedSettingsService.SaveAsync(currentSettings).GetAwaiter().GetResult();

			// Reached only after the save above has finished. The result echoes the limits that
			// were saved.
			return Task.FromResult(CertificateEditResult.Succeeded(
				certificateId,
				$"Thresholds saved for Certificate '{certificateId}'",
				warningDaysThreshold,
				errorDaysThreshold
			));
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error editing thresholds for Certificate '{CertificateId}'", certificateId);
			// Every failure, including a failed save, is returned as a failed result carrying the
			// exception message, and nothing is thrown to the caller.
			return Task.FromResult(CertificateEditResult.Failed(certificateId, $"Failed to save thresholds for Certificate '{certificateId}'", ex.Message));
		}
	}

	/// <summary>
	/// Fetches a single <c>Microsoft.Web/certificates</c> resource using <see cref="ArmClient"/>.
	/// </summary>
	private static (string Id, string Location, string Issuer, string IssueDate, string ExpirationDate, string SubjectName, string Thumbprint, bool IsValid, string[] HostNames, string ApplicationType) GetAppCertificate(
		SubscriptionSettings subscription,
		string resourceGroupName,
		string resourceName)
	{
		// Resource name format: "<siteName>/<certName>" for bound certificates
		int sep = resourceName.IndexOf('/');
		// Only reached for names containing a slash, so sep is never negative. The split is at the
		// first slash, so "web1/a/b" gives site "web1" and certificate "a/b".
		string siteName = resourceName[..sep];
		string certName = resourceName[(sep + 1)..];

		// Builds a new credential and ArmClient on every call from the subscription's tenant,
		// client id and secret.
		var credential = AzureCredentialHelper.CreateCredential(
			subscription.TenantId,
			subscription.ClientId,
			subscription.ClientSecret);
		var armClient = AzureCredentialHelper.CreateArmClient(credential);

		var siteId = WebSiteResource.CreateResourceIdentifier(
			subscription.SubscriptionId, resourceGroupName, siteName);
		// Get throws when the site does not exist, and the callers' inner try turns that into a
		// logged warning.
		var site = armClient.GetWebSiteResource(siteId).Get().Value;
		string location = site.Data.Location.ToString();
		// A Kind such as "functionapp,linux" contains the marker, ignoring case, and yields
		// "Function App". A missing or different kind yields "Web App".
		string applicationType = (site.Data.Kind ?? string.Empty).Contains("functionapp", StringComparison.OrdinalIgnoreCase)
			? "Function App"
			: "Web App";
		// A single timestamp is taken so that both validity checks below compare against the same
		// moment.
		var utcNow = DateTime.UtcNow;

		// Public certificates are tried first. GetIfExists reports absence without throwing, so a
		// miss falls through to the site certificate lookup.
		var publicCert = site.GetSitePublicCertificates().GetIfExists(certName);
		if (publicCert.HasValue && publicCert.Value is not null)
		{
			// Validity comes from the certificate's own dates: it is valid when notBefore ≤ now <
			// notAfter, so the expiry instant itself counts as invalid. Public certificates return
			// no host names here.
			using var x509Cert = X509CertificateLoader.LoadCertificate(publicCert.Value.Data.Blob);
			var notBefore = x509Cert.NotBefore.ToUniversalTime();
			var notAfter = x509Cert.NotAfter.ToUniversalTime();
			return (
				publicCert.Value.Id.ToString(),
				location,
				x509Cert.Issuer,
				notBefore.ToString("yyyy-MM-dd HH:mm:ss"),
				notAfter.ToString("yyyy-MM-dd HH:mm:ss"),
				x509Cert.Subject,
				x509Cert.Thumbprint,
				notBefore <= utcNow && utcNow < notAfter,
				Array.Empty<string>(),
				applicationType);
		}

		// Value throws when the certificate is missing. As with a missing site, callers log that
		// and keep the defaults.
		var cert = site.GetSiteCertificate(certName).Value;
		var certData = cert.Data;
		// When the service reports no validity flag, the certificate counts as valid only if it
		// has an expiry date later than now.
		return (
			cert.Id.ToString(),
			location,
			certData.Issuer ?? string.Empty,
			certData.IssueOn?.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss") ?? string.Empty,
			certData.ExpireOn?.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss") ?? string.Empty,
			certData.SubjectName ?? string.Empty,
			certData.ThumbprintString ?? string.Empty,
			certData.IsValid ?? (certData.ExpireOn.HasValue && certData.ExpireOn.Value.UtcDateTime > utcNow),
			certData.HostNames?.ToArray() ?? Array.Empty<string>(),
			applicationType);
	}

	private SubscriptionSettings? FindSubscription(string subscriptionId)
	{
		return AgentHelper.GetSubscriptionById(subscriptionId, _settings);
	}

	/// <summary>
	/// Resolves the <see cref="SubscriptionSettings"/> and resource group name for a Certificate ApplicationName.
	/// The resource group name is the second slash-separated token, or empty when there is none.
	/// </summary>
	private (SubscriptionSettings? Subscription, string ResourceGroupName) ResolveCertificateApplication(
		string applicationName)
	{
		var (tokens, subscription) = AgentHelper.ParseApplicationName(applicationName, _settings, createPlaceholderSubscriptionForResourceId: true);
		// With fewer than two tokens the resource group is empty, and that empty name is passed on
		// to the Azure lookups unchanged.
		var resourceGroupName = tokens.Length >= 2 ? tokens[1] : string.Empty;
		return (subscription, resourceGroupName);
	}
}
