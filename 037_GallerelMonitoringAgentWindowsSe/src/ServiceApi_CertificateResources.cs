/*
 * Handles certificate resources for the service API: it builds the details object for one
 * certificate, turns its expiry date and chain status into a CertificateAlert, explains why a
 * requested certificate was not found, and saves or removes per-group certificate thresholds. The
 * save and remove actions share one sequence. They decode the parameters, accept only the three
 * certificate categories, load settings, resolve the group from the part of the application name
 * before the first backslash, change that group's CertificateUsage, and persist the result with
 * SaveSettingsAndRefresh. Specific entries are identified by the IssuedBy and IssuedTo names
 * parsed from the resource name.
 */
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.MonitoringAgent.WindowsServer.Helpers;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;
using Gallerel.Libraries.Common.Generic;
using Newtonsoft.Json;
using CertificateThreshold = Gallerel.MonitoringAgent.WindowsServer.Models.Settings.CertificateThreshold;

namespace Gallerel.MonitoringAgent.WindowsServer
{
	public partial class ServiceApi
	{
		#region Certificate Details Helper Methods
		/// <summary>
		/// Flattens the matched certificate and the values prepared by the caller into one
		/// anonymous object for the details view. serverName takes the server's Description rather
		/// than its host name. logText carries the category name. isSingleEnvironment is true only
		/// when the certificate has exactly one IIS binding.
		/// </summary>
		private static object BuildCertificateDetailsData(
			GroupConfiguration group,
			WindowsServerEntry windowsServer,
			Certificate matchedCertificate,
			string resourceName,
			string categoryName,
			string description,
			string storeLocation,
			string user,
			string server,
			CertificateAlert certificateAlert,
			List<CertificateChainElement> certificates,
			object privateKeyInfo,
			object globalSettings,
			object overrideSettings,
			List<object> chainErrorsList)
		{
			return new
			{
				// Basic resource information
				applicationName = group.Name,
				monitorDescription = group.Description,
				certificateAlert = certificateAlert,
				resourceName = resourceName,
				serverName = windowsServer.Description,
				serverAddress = windowsServer.Address,

				// Certificate identification
				issuedByName = matchedCertificate.IssuerSimpleName,
				issuedToName = matchedCertificate.SubjectSimpleName,
				certificates = certificates,
				certificateStore = ConstantsForCertificates.GetUserFriendlyStoreNameFromEnumValue(matchedCertificate.CertificateStoreFolder),
				storeLocation = storeLocation,
				user = user,
				server = server,
				logText = categoryName,
				description = description,

				// Private key information
				privateKey = privateKeyInfo,

				// Thresholds and overrides
				globalSettings = globalSettings,
				overrideSettings = overrideSettings,

				// Chain validation information
				hasErrors = matchedCertificate.HasChainErrors,
				errors = chainErrorsList,
				errorCount = matchedCertificate.ChainErrorCount,

				// IIS binding information
				isUsedInIIS = matchedCertificate.IsUsedInIIS,
				bindingCount = matchedCertificate.IISBindingCount,
				isSingleEnvironment = matchedCertificate.IISBindingCount == 1,
				bindings = matchedCertificate.IISBindings,

				// Duplicate certificate information
				isDuplicate = matchedCertificate.IsDuplicate,
				duplicateCount = matchedCertificate.DuplicateCount,
				duplicateThumbprints = matchedCertificate.DuplicateThumbprints,
				hasDuplicateWithPrivateKey = matchedCertificate.HasDuplicateWithPrivateKey
			};
		}

		/// <summary>
		/// Chooses one of two branches by comparing ValidToDateTime with local time. A certificate
		/// that is already past its end date goes to the expired handler and skips the warning and
		/// error thresholds entirely. For example, a certificate that ended yesterday is always
		/// reported as Error.
		/// </summary>
		private static void EvaluateCertificateExpiration(
			Certificate matchedCertificate,
			System.Security.Cryptography.X509Certificates.X509ChainStatusFlags status,
			string statusInformation,
			int errorTimeSpan,
			int warningTimeSpan,
			CertificateAlert certificateAlert)
		{
			// A single timestamp is captured so that the comparison and the span calculated in the
			// chosen handler use the same moment.
			var now = DateTime.Now;

			if (matchedCertificate.ValidToDateTime < now)
			{
				HandleExpiredCertificate(matchedCertificate, status, statusInformation, now, certificateAlert);
				return;
			}

			HandleValidCertificate(
				matchedCertificate,
				status,
				statusInformation,
				errorTimeSpan,
				warningTimeSpan,
				now,
				certificateAlert);
		}

		private static void HandleExpiredCertificate(
			Certificate matchedCertificate,
			System.Security.Cryptography.X509Certificates.X509ChainStatusFlags status,
			string statusInformation,
			DateTime now,
			CertificateAlert certificateAlert)
		{
			// The span is measured from the expiry date to now, so it is positive. It passes
			// through FixPrintTime before it is formatted.
			var timeSpan = now - matchedCertificate.ValidToDateTime;
			timeSpan = FixPrintTime(timeSpan);

			// The text is appended, so anything already in Expire is kept ahead of this sentence.
			certificateAlert.Expire = certificateAlert.Expire +
				"This certificate expired " +
				TimeSpans.ToReadableString(timeSpan) + " ago";
			// An expired certificate is an error whatever the thresholds say.
			certificateAlert.ExpireStatus = ResourceStatusCode.Error;

			// The chain status is recorded in LogText only when it reports a problem; ExpireStatus
			// is already Error either way.
			if (status != System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.NoError)
			{
				certificateAlert.LogText = $"Error: {status}, Error Details: {statusInformation}";
			}
		}

		private static void HandleValidCertificate(
			Certificate matchedCertificate,
			System.Security.Cryptography.X509Certificates.X509ChainStatusFlags status,
			string statusInformation,
			int errorTimeSpan,
			int warningTimeSpan,
			DateTime now,
			CertificateAlert certificateAlert)
		{
			// A chain problem is recorded first, so the status passed to the threshold evaluation
			// below starts as Error.
			if (status != System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.NoError)
			{
				certificateAlert.LogText = $"Error: {status}, Error information is: {statusInformation}";
				certificateAlert.ExpireStatus = ResourceStatusCode.Error;
			}

			var timeSpan = matchedCertificate.ValidToDateTime - now;
			// Whole days are taken before FixPrintTime alters the span, and the cast truncates
			// them. For example, 10 days and 20 hours remaining gives 10.
			var days = (int)timeSpan.TotalDays;
			timeSpan = FixPrintTime(timeSpan);

			// The threshold evaluation receives the current status, which is Error after a chain
			// problem, together with the two configured spans and the remaining days, and its
			// return value replaces ExpireStatus.
			certificateAlert.ExpireStatus = CertificateThresholdEvaluation(
				certificateAlert.ExpireStatus,
				errorTimeSpan,
				warningTimeSpan,
				days);

			// As in the expired case, the sentence is appended to the existing Expire text.
			certificateAlert.Expire = certificateAlert.Expire +
				"The certificate expires in " +
				TimeSpans.ToReadableString(timeSpan);
		}

		/// <summary>
		/// Builds the error response for a certificate resource that matched no observed
		/// certificate. The message depends on whether the agent has certificate data yet and
		/// whether the group holds a specific configuration for this issuer and subject.
		/// </summary>
		private ApiCollection HandleCertificateNotFound(string resourceName, WindowsServerEntry windowsServer)
		{
			string issuedBy, issuedTo;
			// Only the issuer and subject names are needed to look for a specific configuration;
			// the first output is discarded.
			CertificateHelper.GetCertificateNamesDetailsFromResourceName(resourceName, out _, out issuedBy, out issuedTo);

			var serverName = windowsServer.Name;
			// The server's Name is used as the application name to find its group configuration.
			var (groupConfig, _) = GetGroupAndServerFromApplicationName(serverName);
			// Comparing with true turns a null anywhere in the chain (no group, no
			// CertificateUsage, no list) into false.
			var isSpecificCertificate =
				groupConfig?.CertificateUsage?.SpecificCertificate?.Any(c =>
					   Strings.Compare(c.IssuedBy, issuedBy, true) && Strings.Compare(c.IssuedTo, issuedTo, true)) ==
			   true;

			string message;
			// The null test comes first, so the Count test further down never runs on a null list.
			// A null list is reported as synchronization still in progress.
			if (windowsServer?.CertificatesUsages?.ValidCertificates == null)
			{
				message = "Agent is synchronizing certificate data, please try again in a short while. If this problem persists, please review the agent diagnostics file for additional information.";
			}
			else if (isSpecificCertificate)
			{
				// A leftover specific configuration is reported before the empty-list case, so the
				// user is pointed to the Edit page to remove it.
				message =
					$"Cannot provide the details for certificate resource: '{resourceName}'. The certificate no longer exists in any monitored certificate store. It may have been deleted, expired and removed, or the certificate stores are no longer being monitored. You can remove this specific configuration from the Edit page, or an administrator can remove it from the global configuration (RemoteConfig)";
			}
			else if (windowsServer.CertificatesUsages.ValidCertificates.Count == 0)
			{
				message = "No certificates found. The agent may still be synchronizing certificate data, please try again in a short while. If this problem persists, please review the agent diagnostics file for additional information.";
			}
			else
			{
				message =
					$"Cannot provide the details for certificate resource: '{resourceName}'. The resource certificate name did not match any of the observable certificates.";
			}

			return CreateSafeErrorResponse(message, null, resourceName);
		}
		#endregion

		/// <summary>
		/// Persists certificate thresholds posted as JSON in data. The "X509 Certificate - Store"
		/// category updates the group-wide settings. The Local Machine and Current User categories
		/// create or update the entry for one specific certificate. Any other category is refused
		/// without loading settings.
		/// </summary>
		public ApiCollection SaveCertificateThreshold(string resourceName, string categoryName, string applicationName, string data)
		{
			var executedActionMessage = new ExecutedActionMessage();

			try
			{
				StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

				if (!IsCertificateCategory(categoryName))
				{
					executedActionMessage.Message = $"Not implemented. Cannot find SaveCertificateThreshold action for category: '{categoryName}'.";
					executedActionMessage.StatusOk = false;
					return CreateExecuteResponse(executedActionMessage);
				}

				// Settings are loaded fresh for each call and changed in memory; nothing is stored
				// until SaveSettingsAndRefresh runs.
				var settings = LoadSettings();
				// Only the part before the first backslash names the group. For example,
				// "GroupA\Server1" is looked up as "GroupA", and a name with no backslash is used
				// whole.
				var (group, _) = GetGroupAndServerFromApplicationNameFromModel(applicationName.Split('\\')[0], settings);

				if (group == null)
				{
					return CreateSafeErrorResponse(
						$"The Application: '{applicationName}' does not match with any Application in the current configuration.",
						null,
						resourceName);
				}

				// A malformed data string throws here and ends in the catch below, and the
				// settings are not saved.
				var certificateThreshold = JsonConvert.DeserializeObject<CertificateThreshold>(data);

				if (Strings.Compare(categoryName, "X509 Certificate - Store", true))
				{
					SaveGlobalCertificateThreshold(group, certificateThreshold);
				}
				else
				{
					SaveSpecificCertificateThreshold(group, resourceName, certificateThreshold);
				}

				// Runs only after the change has been applied to the loaded settings, so both the
				// global and the specific branch are persisted.
				SaveSettingsAndRefresh(settings);

				executedActionMessage.StatusOk = true;
				executedActionMessage.Message = "Successfully saved the Certificate monitoring configuration.";
			}
			catch (Exception error)
			{
				return CreateSafeErrorResponse(
					$"There is a problem Saving Certificate Threshold for '{resourceName}'.",
					error,
					resourceName);
			}

			return CreateExecuteResponse(executedActionMessage);
		}

		/// <summary>
		/// Removes a specific certificate configuration, allowing the certificate to use global settings instead.
		/// </summary>
		/// <param name="resourceName">The resource name (certificate identifier)</param>
		/// <param name="categoryName">The category name</param>
		/// <param name="applicationName">The application name</param>
		/// <returns>API collection with success/failure message</returns>
		public ApiCollection Certificate_RemoveSpecific(string resourceName, string categoryName, string applicationName)
		{
			var executedActionMessage = new ExecutedActionMessage();

			try
			{
				StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

				if (!IsCertificateCategory(categoryName))
				{
					executedActionMessage.Message = $"Not implemented. Cannot find operation for category: '{categoryName}'.";
					executedActionMessage.StatusOk = false;
					return CreateExecuteResponse(executedActionMessage);
				}

				var settings = LoadSettings();
				var (group, _) = GetGroupAndServerFromApplicationNameFromModel(applicationName.Split('\\')[0], settings);

				if (group == null)
				{
					return CreateSafeErrorResponse(
						$"The Application: '{applicationName}' does not match with any Application in the current configuration.",
						null,
						resourceName);
				}

				// Extract issuer and subject from resource name
				string issuedBy, issuedTo;
				// The resource name is parsed the same way as in SaveSpecificCertificateThreshold,
				// so removal finds exactly the entry that a save created.
				Helpers.CertificateHelper.GetCertificateNamesDetailsFromResourceName(resourceName, out _, out issuedBy, out issuedTo);

				var specificCertificate = FindSpecificCertificateByIssuer(group, issuedBy, issuedTo);

				if (specificCertificate != null)
				{
					// Removing the entry from the loaded settings and then saving makes the
					// certificate fall back to the group's global thresholds.
					group.CertificateUsage.SpecificCertificate.Remove(specificCertificate);
					SaveSettingsAndRefresh(settings);

					executedActionMessage.StatusOk = true;
					executedActionMessage.Message = $"Successfully removed the specific certificate configuration. The certificate will now use global settings.";
				}
				else
				{
					// Nothing is saved when no entry matches; the call reports StatusOk false
					// without raising an error response.
					executedActionMessage.StatusOk = false;
					executedActionMessage.Message = $"No specific configuration found for '{resourceName}'.";
				}
			}
			catch (Exception error)
			{
				return CreateSafeErrorResponse(
					$"There is a problem removing the specific configuration for '{resourceName}'.",
					error,
					resourceName);
			}

			return CreateExecuteResponse(executedActionMessage);
		}

		#region SaveCertificateThreshold

		/// <summary>
		/// Accepts exactly three category names, compared with Strings.Compare; any other category
		/// makes the calling actions return a "Not implemented" message.
		/// </summary>
		private static bool IsCertificateCategory(string categoryName)
		{
			return Strings.Compare(categoryName, "X509 Certificate - Local Machine", true) ||
				   Strings.Compare(categoryName, "X509 Certificate - Current User", true) ||
				   Strings.Compare(categoryName, "X509 Certificate - Store", true);
		}

		/// <summary>
		/// Only the description and the two time spans are set at group level; the skip flags and
		/// notes exist only on specific entries.
		/// </summary>
		private static void SaveGlobalCertificateThreshold(GroupConfiguration group, CertificateThreshold certificateThreshold)
		{
			group.CertificateUsage.Description = certificateThreshold.Description;
			group.CertificateUsage.WarningTimeSpan = certificateThreshold.WarningTimeSpan;
			group.CertificateUsage.ErrorTimeSpan = certificateThreshold.ErrorTimeSpan;
		}

		/// <summary>
		/// Works as an upsert keyed by the issuer and subject parsed from the resource name: it
		/// updates an existing specific entry or appends a new one.
		/// </summary>
		private static void SaveSpecificCertificateThreshold(GroupConfiguration group, string resourceName, CertificateThreshold certificateThreshold)
		{
			Helpers.CertificateHelper.GetCertificateNamesDetailsFromResourceName(resourceName, out _, out var issuedBy, out var issuedTo);

			var specificCertificate = FindSpecificCertificateByIssuer(group, issuedBy, issuedTo);

			if (specificCertificate != null)
			{
				UpdateSpecificCertificateThreshold(specificCertificate, certificateThreshold);
			}
			else
			{
				CreateSpecificCertificateThreshold(group, issuedBy, issuedTo, certificateThreshold);
			}
		}

		/// <summary>
		/// Returns the first entry whose IssuedBy and IssuedTo both match, or null when none does.
		/// </summary>
		private static SpecificCertificate FindSpecificCertificateByIssuer(GroupConfiguration group, string issuedBy, string issuedTo)
		{
			return group.CertificateUsage.SpecificCertificate.FirstOrDefault(c =>
				Strings.Compare(c.IssuedBy, issuedBy, true) &&
				Strings.Compare(c.IssuedTo, issuedTo, true));
		}

		/// <summary>
		/// Overwrites every threshold, skip flag and notes field of the entry with the posted
		/// values but leaves IssuedBy and IssuedTo unchanged, so the entry keeps its identity. This
		/// field list mirrors the one in CreateSpecificCertificateThreshold, and a new setting has
		/// to be added to both.
		/// </summary>
		private static void UpdateSpecificCertificateThreshold(SpecificCertificate specificCertificate, CertificateThreshold certificateThreshold)
		{
			specificCertificate.WarningTimeSpan = certificateThreshold.WarningTimeSpan;
			specificCertificate.ErrorTimeSpan = certificateThreshold.ErrorTimeSpan;
			specificCertificate.Description = certificateThreshold.Description;
			// Private Key Health Check Settings
			specificCertificate.SkipPrivateKeyHealthCheck = certificateThreshold.SkipPrivateKeyHealthCheck;
			specificCertificate.SkipMissingPrivateKeyAlert = certificateThreshold.SkipMissingPrivateKeyAlert;
			specificCertificate.SkipExportableKeyAlert = certificateThreshold.SkipExportableKeyAlert;
			specificCertificate.SkipWeakKeyLengthAlert = certificateThreshold.SkipWeakKeyLengthAlert;
			specificCertificate.PrivateKeyHealthNotes = certificateThreshold.PrivateKeyHealthNotes;

			// Weak Cryptography Check Settings
			specificCertificate.SkipWeakCryptographyCheck = certificateThreshold.SkipWeakCryptographyCheck;
			specificCertificate.SkipSHA1Alert = certificateThreshold.SkipSHA1Alert;
			specificCertificate.SkipMD5Alert = certificateThreshold.SkipMD5Alert;
			specificCertificate.SkipWeakRSAAlert = certificateThreshold.SkipWeakRSAAlert;
			specificCertificate.SkipWeakECCAlert = certificateThreshold.SkipWeakECCAlert;
			specificCertificate.WeakCryptographyNotes = certificateThreshold.WeakCryptographyNotes;

			// Chain Validation Settings
			specificCertificate.SkipChainValidation = certificateThreshold.SkipChainValidation;
			specificCertificate.SkipUntrustedRootCheck = certificateThreshold.SkipUntrustedRootCheck;
			specificCertificate.SkipPartialChainCheck = certificateThreshold.SkipPartialChainCheck;
			specificCertificate.SkipRevocationCheck = certificateThreshold.SkipRevocationCheck;
			specificCertificate.SkipExpiredIntermediateAlert = certificateThreshold.SkipExpiredIntermediateAlert;
			specificCertificate.AllowSelfSignedCertificates = certificateThreshold.AllowSelfSignedCertificates;
			specificCertificate.RevocationMode = certificateThreshold.RevocationMode;
			specificCertificate.RevocationFlag = certificateThreshold.RevocationFlag;
			specificCertificate.ChainValidationNotes = certificateThreshold.ChainValidationNotes;

			// Certificate Purpose Validation Settings
			specificCertificate.SkipPurposeValidation = certificateThreshold.SkipPurposeValidation;
			specificCertificate.SkipKeyUsageCheck = certificateThreshold.SkipKeyUsageCheck;
			specificCertificate.SkipAnyPurposeEKUCheck = certificateThreshold.SkipAnyPurposeEKUCheck;
			specificCertificate.SkipServerAuthRequirement = certificateThreshold.SkipServerAuthRequirement;
			specificCertificate.SkipCodeSigningRequirement = certificateThreshold.SkipCodeSigningRequirement;
			specificCertificate.SkipEKUValidationForCACertificates = certificateThreshold.SkipEKUValidationForCACertificates;
			specificCertificate.PurposeValidationNotes = certificateThreshold.PurposeValidationNotes;

			// IIS Binding Check Settings
			specificCertificate.SkipIISBindingValidation = certificateThreshold.SkipIISBindingValidation;
			specificCertificate.SkipIISHostnameMismatchAlert = certificateThreshold.SkipIISHostnameMismatchAlert;
			specificCertificate.SkipMissingBoundCertificateAlert = certificateThreshold.SkipMissingBoundCertificateAlert;
			specificCertificate.SkipExpiredBoundCertificateAlert = certificateThreshold.SkipExpiredBoundCertificateAlert;
			specificCertificate.IISBindingNotes = certificateThreshold.IISBindingNotes;

			// Duplicate Certificate Detection Settings
			specificCertificate.SkipDuplicateCheck = certificateThreshold.SkipDuplicateCheck;
			specificCertificate.DuplicateDetectionNotes = certificateThreshold.DuplicateDetectionNotes;

			// Revocation Diagnostics Settings
			specificCertificate.SkipRevocationDiagnostics = certificateThreshold.SkipRevocationDiagnostics;
			specificCertificate.SkipExpiredCRLAlert = certificateThreshold.SkipExpiredCRLAlert;
			specificCertificate.SkipOCSPFailureAlert = certificateThreshold.SkipOCSPFailureAlert;
			specificCertificate.SkipOCSPTimeoutAlert = certificateThreshold.SkipOCSPTimeoutAlert;
			specificCertificate.RevocationDiagnosticsNotes = certificateThreshold.RevocationDiagnosticsNotes;
		}
	/// <summary>
	/// Builds a new entry whose identity comes from the parsed resource name and whose settings are
	/// the same fields copied in UpdateSpecificCertificateThreshold.
	/// </summary>
	private static void CreateSpecificCertificateThreshold(GroupConfiguration group, string issuedBy, string issuedTo, CertificateThreshold certificateThreshold)
		{
			var specificCertificate = new Gallerel.MonitoringAgent.WindowsServer.Models.Settings.SpecificCertificate
			{
				IssuedBy = issuedBy,
				IssuedTo = issuedTo,
				ErrorTimeSpan = certificateThreshold.ErrorTimeSpan,
				WarningTimeSpan = certificateThreshold.WarningTimeSpan,
				Description = certificateThreshold.Description,
				// Private Key Health Check Settings
				SkipPrivateKeyHealthCheck = certificateThreshold.SkipPrivateKeyHealthCheck,
				SkipMissingPrivateKeyAlert = certificateThreshold.SkipMissingPrivateKeyAlert,
				SkipExportableKeyAlert = certificateThreshold.SkipExportableKeyAlert,
				SkipWeakKeyLengthAlert = certificateThreshold.SkipWeakKeyLengthAlert,
				PrivateKeyHealthNotes = certificateThreshold.PrivateKeyHealthNotes,

				// Weak Cryptography Check Settings
				SkipWeakCryptographyCheck = certificateThreshold.SkipWeakCryptographyCheck,
				SkipSHA1Alert = certificateThreshold.SkipSHA1Alert,
				SkipMD5Alert = certificateThreshold.SkipMD5Alert,
				SkipWeakRSAAlert = certificateThreshold.SkipWeakRSAAlert,
				SkipWeakECCAlert = certificateThreshold.SkipWeakECCAlert,
				WeakCryptographyNotes = certificateThreshold.WeakCryptographyNotes,

				// Chain Validation Settings
				SkipChainValidation = certificateThreshold.SkipChainValidation,
				SkipUntrustedRootCheck = certificateThreshold.SkipUntrustedRootCheck,
				SkipPartialChainCheck = certificateThreshold.SkipPartialChainCheck,
				SkipRevocationCheck = certificateThreshold.SkipRevocationCheck,
				SkipExpiredIntermediateAlert = certificateThreshold.SkipExpiredIntermediateAlert,
				AllowSelfSignedCertificates = certificateThreshold.AllowSelfSignedCertificates,
				RevocationMode = certificateThreshold.RevocationMode,
				RevocationFlag = certificateThreshold.RevocationFlag,
				ChainValidationNotes = certificateThreshold.ChainValidationNotes,

				// Certificate Purpose Validation Settings
				SkipPurposeValidation = certificateThreshold.SkipPurposeValidation,
				SkipKeyUsageCheck = certificateThreshold.SkipKeyUsageCheck,
				SkipAnyPurposeEKUCheck = certificateThreshold.SkipAnyPurposeEKUCheck,
				SkipServerAuthRequirement = certificateThreshold.SkipServerAuthRequirement,
				SkipCodeSigningRequirement = certificateThreshold.SkipCodeSigningRequirement,
				SkipEKUValidationForCACertificates = certificateThreshold.SkipEKUValidationForCACertificates,
				PurposeValidationNotes = certificateThreshold.PurposeValidationNotes,

				// IIS Binding Check Settings
				SkipIISBindingValidation = certificateThreshold.SkipIISBindingValidation,
				SkipIISHostnameMismatchAlert = certificateThreshold.SkipIISHostnameMismatchAlert,
				SkipMissingBoundCertificateAlert = certificateThreshold.SkipMissingBoundCertificateAlert,
				SkipExpiredBoundCertificateAlert = certificateThreshold.SkipExpiredBoundCertificateAlert,
				IISBindingNotes = certificateThreshold.IISBindingNotes,

				// Duplicate Certificate Detection Settings
				SkipDuplicateCheck = certificateThreshold.SkipDuplicateCheck,
				DuplicateDetectionNotes = certificateThreshold.DuplicateDetectionNotes,

				// Revocation Diagnostics Settings
				SkipRevocationDiagnostics = certificateThreshold.SkipRevocationDiagnostics,
				SkipExpiredCRLAlert = certificateThreshold.SkipExpiredCRLAlert,
				SkipOCSPFailureAlert = certificateThreshold.SkipOCSPFailureAlert,
				SkipOCSPTimeoutAlert = certificateThreshold.SkipOCSPTimeoutAlert,
				RevocationDiagnosticsNotes = certificateThreshold.RevocationDiagnosticsNotes
			};

			// The entry is added only to the loaded settings; the caller's SaveSettingsAndRefresh
			// stores it.
			group.CertificateUsage.SpecificCertificate.Add(specificCertificate);
		}
		#endregion
	}
}
