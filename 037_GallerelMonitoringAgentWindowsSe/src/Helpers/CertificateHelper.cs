/*
 * Turns the certificate data collected for one Windows server into monitoring resources, and
 * grades a single certificate against the group's certificate settings. ConvertToResources first
 * builds one resource per collected certificate, then one per monitored store location, then an
 * Unknown placeholder for each configured specific certificate that no resource name matches.
 * Along the way it gathers the applications that current-user certificates and store errors belong
 * to. EvaluateCertificate runs the enabled check phases in a fixed order, and each phase adds
 * findings with a priority. DetermineFinalStatus then reduces those findings to one status and log
 * text, where errors outrank warnings. Resource names use a bracketed "Issued By / Issued To" form
 * that GetCertificateNamesDetailsFromResourceName parses back, so building names and matching them
 * must stay in step.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Security.Cryptography.X509Certificates;

using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;


namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
    /// <summary>
    /// Helps with Windows Certificates.
    /// </summary>
    public static class CertificateHelper
    {
        #region Constants

        /// <summary>
        /// Named logger for this helper; every debug message reaches it through LogDebugFormat,
        /// which gates it on DebugFlag.DebugMode.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger("CertificateHelper");

        /// <summary>
        /// SHA-1 deprecation date (2017-01-01)
        /// </summary>
        private static readonly DateTime Sha1DeprecationDate = new DateTime(2017, 01, 01, 0, 0, 0, DateTimeKind.Utc);

        #endregion

        #region Helper Classes

        /// <summary>
        /// Tracks certificate purpose detection results
        /// </summary>
        private sealed class CertificatePurposeContext
        {
            /// <summary>
            /// Set when the certificate sits in a Root, CertificateAuthority or AuthRoot store (by
            /// enum or by store string), or when its subject and issuer names match. When the CA
            /// skip setting is on, it silences the missing Key Usage and missing EKU warnings. It
            /// also exempts the certificate from the multi-purpose warning in every case.
            /// </summary>
            public bool IsCACertificate { get; set; }
            /// <summary>
            /// Set only for certificates in the My store (by enum or string) that have a private
            /// key and whose subject contains '*', 'www', '.com' or '.net', or whose friendly EKU
            /// list contains 'Server Authentication'; it arms the missing Server Authentication EKU
            /// rule.
            /// </summary>
            public bool AppearsToBeWebServerCertificate { get; set; }
            /// <summary>
            /// Set when the lower-cased subject plus friendly name contains 'code signing' or
            /// 'codesign', or when the certificate already has the Code Signing EKU. The missing
            /// Code Signing rule also requires that EKU to be absent, so that rule can only fire
            /// through the name match.
            /// </summary>
            public bool AppearsToBeCodeSigningCertificate { get; set; }
            /// <summary>
            /// Set from HasClientAuthEKU alone, with no store or name test.
            /// </summary>
            public bool AppearsToBeClientAuthCertificate { get; set; }
        }

        #endregion

        /// <summary>
        /// Wraps each debug write in this helper with the DebugFlag.DebugMode check. The caller
        /// builds the arguments before the check runs, so a string.Join passed in still executes
        /// when debug mode is off.
        /// </summary>
        private static void LogDebugFormat(string format, params object[] args)
        {
            if (DebugFlag.DebugMode)
            {
                log.DebugFormat(format, args);
            }
        }

        /// <summary>
        /// Converts to resources.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="windowsServer">The windows server.</param>
        /// <param name="generalError">if set to <c>true</c> [general error].</param>
        /// <param name="certificateApplications">The certificate applications.</param>
        internal static IEnumerable<Resource> ConvertToResources(GroupConfiguration group, WindowsServerEntry windowsServer, bool generalError, out List<Gallerel.Libraries.Contracts.DataContracts.Application> certificateApplications)
        {
            // The result list is filled in three passes: certificate resources, then store
            // resources, then missing specific placeholders.
            var result = new List<Resource>();
            // The out list is created before any early return, so the timeout path hands back an
            // empty application list rather than an unassigned one.
            certificateApplications = new List<Gallerel.Libraries.Contracts.DataContracts.Application>();

            // Check if there are valid certificates to process
            if (windowsServer.CertificatesUsages.ValidCertificates != null)
            {
                // Handle complete timeout
                if (IsTimeoutException(windowsServer.CertificatesUsages.ValidCertificates))
                {
                    // A lone timeout entry stands for the whole collection, so one Unknown
                    // resource named after that entry replaces everything else. Returning here
                    // also skips the store resources and the missing specific certificate
                    // placeholders.
                    result.Add(CreateTimeoutResource(windowsServer));
                    return result;
                }

                // Process valid certificates and collect applications
                ProcessValidCertificates(group, windowsServer, generalError, result, certificateApplications);
                // Runs after the certificate loop and before StoresResources. Both steps feed
                // certificateApplications, which StoresResources searches to attach an application
                // to each other-user store resource. When ValidCertificates is null, neither step
                // runs and the list stays empty.
                ProcessCertificateStoreErrors(windowsServer, certificateApplications);
            }

            // Create store resources and add missing certificates
            StoresResources(group, windowsServer, result, certificateApplications);
            // Placeholders are added last so the name check sees every resource built above. The
            // check also reparses the store resource names, which don't fit the bracketed format
            // and so come back as empty issuer and subject.
            AddMissingSpecificCertificates(group, windowsServer, result);

            // Order of the list: certificate resources, then store location resources, then
            // placeholders.
            return result;
        }

        /// <summary>
        /// The collection counts as timed out only when it holds exactly one entry and that entry
        /// carries a TimeoutException. A timeout among several certificates is instead reported per
        /// certificate by SetResourceStatus, as an Error.
        /// </summary>
        private static bool IsTimeoutException(List<Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate> validCertificates)
        {
            return validCertificates.Count == 1 &&
                   validCertificates[0].HasException &&
                   validCertificates[0].Exception is TimeoutException;
        }

        /// <summary>
        /// Builds the Unknown store-location resource for a full timeout. It sits under the
        /// server's application and is named with the FriendlyName of the single timeout entry.
        /// </summary>
        private static Resource CreateTimeoutResource(WindowsServerEntry windowsServer)
        {
            return new Resource
            {
                CategoryId = WindowsServerCategories.VirtualCertificate,
                ApplicationId = windowsServer.ApplicationId,
                Name = windowsServer.CertificatesUsages.ValidCertificates[0].FriendlyName,
                Description = "X509 Certificate Store Location",
                StatusCode = Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Unknown,
                LogText = "Cannot retrieve certificates. Task did not complete within the allotted time. One or more resources are taking too long to respond"
            };
        }

        /// <summary>
        /// Each collected certificate goes through the same steps: build the resource, move
        /// CurrentUser ones to their own application and category, then take the precomputed
        /// evaluation status or an Error for a failed read. Finally
        /// PerformanceHelper.SetGeneralError applies the generalError flag, so it has the last word
        /// on the resource before it is added.
        /// </summary>
        private static void ProcessValidCertificates(
            GroupConfiguration group,
            WindowsServerEntry windowsServer,
            bool generalError,
            List<Resource> result,
            List<Gallerel.Libraries.Contracts.DataContracts.Application> certificateApplications)
        {
            foreach (var certificate in windowsServer.CertificatesUsages.ValidCertificates)
            {
                var resource = CreateCertificateResource(group, windowsServer, certificate);
                UpdateResourceForCurrentUser(certificate, resource, certificateApplications);
                SetResourceStatus(certificate, resource);

                PerformanceHelper.SetGeneralError(generalError, resource);
                result.Add(resource);
            }
        }

        /// <summary>
        /// Each certificate resource starts as an Information entry in the LocalMachine category.
        /// It sits under the certificate's own application, or under the server's application when
        /// the certificate has none. The Description begins with the store folder prefix, and
        /// TrySetSpecificResourceDescription appends the group or specific description; for
        /// example, folder My with group description 'Web farm' gives '[Store Name (Folder): My]
        /// Web farm'.
        /// </summary>
        private static Resource CreateCertificateResource(
            GroupConfiguration group,
            WindowsServerEntry windowsServer,
            Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate certificate)
        {
            var resource = new Resource
            {
                ApplicationId = certificate.Application?.ApplicationId ?? windowsServer.ApplicationId,
                Name = GetUniqueResourceCertificateName(certificate),
                StatusCode = Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Information,
                LogText = string.Empty,
                CategoryId = WindowsServerCategories.LocalMachinCertificate,
                Description = $"[Store Name (Folder): {certificate.CertificateStoreFolder}] "
            };

            var windowsServerDescription = group.Description;

            // Issuer and subject are parsed back from the generated name rather than read from the
            // certificate, so the specific lookup sees exactly what the name carries; the friendly
            // name is not used here.
            GetCertificateNamesDetailsFromResourceName(resource.Name, out var friendlyName, out var issuedBy, out var issuedTo);
            TrySetSpecificResourceDescription(group, resource, windowsServerDescription, issuedBy, issuedTo);

            return resource;
        }

        /// <summary>
        /// CurrentUser certificates move to the CurrentUser category and to their own application.
        /// That application is recorded once per ApplicationId, so StoresResources later finds each
        /// user application a single time.
        /// </summary>
        private static void UpdateResourceForCurrentUser(
            Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate certificate,
            Resource resource,
            List<Gallerel.Libraries.Contracts.DataContracts.Application> certificateApplications)
        {
            if (certificate.CertificateStoreLocation == StoreLocation.CurrentUser)
            {
                resource.CategoryId = WindowsServerCategories.CurrentUserCertificate;
                resource.ApplicationId = certificate.Application.ApplicationId;

                if (!certificateApplications.Any(app => app.ApplicationId == certificate.Application.ApplicationId))
                {
                    certificateApplications.Add(certificate.Application);
                }
            }
        }

        /// <summary>
        /// A certificate read without error takes the status and log text already computed for it
        /// (EvaluationStatus and EvaluationLogText). A failed read becomes Error with the exception
        /// message, whatever the evaluation said.
        /// </summary>
        private static void SetResourceStatus(Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate certificate, Resource resource)
        {
            if (!certificate.HasException)
            {
                resource.StatusCode = certificate.EvaluationStatus;
                resource.LogText = certificate.EvaluationLogText;
            }
            else
            {
                resource.StatusCode = Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Error;
                resource.LogText = $"Cannot retrieve certificate usage. Exception {certificate.Exception.Message}";
            }
        }

        /// <summary>
        /// Adds the application attached to each store error, skipping errors that have none and
        /// ApplicationIds already listed. This way a user whose store failed to open still gets an
        /// application for their store resource.
        /// </summary>
        private static void ProcessCertificateStoreErrors(WindowsServerEntry windowsServer, List<Gallerel.Libraries.Contracts.DataContracts.Application> certificateApplications)
        {
            foreach (var certificate in windowsServer.CertificatesUsages.CertificatesStoreErrors)
            {
                if (certificate.CertificateApplication != null &&
                    !certificateApplications.Any(app => app.ApplicationId == certificate.CertificateApplication.ApplicationId))
                {
                    certificateApplications.Add(certificate.CertificateApplication);
                }
            }
        }

        /// <summary>
        /// Builds an Unknown placeholder for each configured specific certificate whose IssuedBy
        /// and IssuedTo pair matches no resource name in the list. The placeholder uses the '[None]
        /// - Issued By: ... / Issued To: ...' form, so its own name parses like a certificate name
        /// with friendly name 'None'. A missing or empty specific configuration adds nothing.
        /// </summary>
        private static void AddMissingSpecificCertificates(GroupConfiguration group, WindowsServerEntry windowsServer, List<Resource> result)
        {
            if (group.CertificateUsage?.SpecificCertificate == null ||
                group.CertificateUsage.SpecificCertificate.Count == 0)
            {
                return;
            }

            var missingCertificates = group.CertificateUsage.SpecificCertificate
                .Where(specificCert =>
                    !result.Any(r =>
                    {
                        // Every resource name is reparsed for each specific entry. Names in
                        // neither bracketed form yield empty issuer and subject, and the pair is
                        // then tested with the Compare extension.
                        GetCertificateNamesDetailsFromResourceName(r.Name, out _, out var issuedBy, out var issuedTo);
                        return issuedBy.Compare(specificCert.IssuedBy, true) &&
                               issuedTo.Compare(specificCert.IssuedTo, true);
                    }))
                .Select(specificCert => new Resource
                {
                    ApplicationId = windowsServer.ApplicationId,
                    CategoryId = WindowsServerCategories.LocalMachinCertificate,
                    Name = $"[None] - Issued By: {specificCert.IssuedBy} / Issued To: {specificCert.IssuedTo}",
                    StatusCode = Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Unknown,
                    LogText = "This specific Certificate configuration was not found in any monitored certificate store. The certificate may have been removed or is not present in the enabled store locations. Please verify the certificate exists or remove this specific configuration from the remote settings.",
                    Description = specificCert.Description ?? ""
                });

            // When every specific configuration matches an existing resource, the query yields
            // nothing and the list is unchanged.
            result.AddRange(missingCertificates);
        }

        /// <summary>
        /// Adds one Virtual Certificate resource per monitored store location: the local machine
        /// stores, the agent account's current user store, and each enabled other user. A location
        /// becomes Unknown with the error text when a store error matches it.
        /// </summary>
        private static void StoresResources(GroupConfiguration group, WindowsServerEntry windowsServer, List<Resource> result, List<Gallerel.Libraries.Contracts.DataContracts.Application> certificateApplications)
        {
            // Check if local machine certificate store is monitored
            if (group.CertificateUsage.StoreLocationLocalMachine)
            {
                // Only the first LocalMachine store error is used; any further ones are not shown
                // on this resource.
                var error = windowsServer.CertificatesUsages.CertificatesStoreErrors
                    .Where(c => c.StoreLocation == StoreLocation.LocalMachine)
                    .Select(c => c.Error)
                    .FirstOrDefault();

                // No application is passed, so this resource stays under the server's application.
                CreateStoreResource(result, windowsServer, error, ConstantsForCertificates.GetUserFriendlyStoreLocationNameFromEnumValue(StoreLocation.LocalMachine), null,
                    "Monitor ALL Local Machine certificate stores (Personal, Root, Intermediate CA, Trusted People, etc.). Certificates are stored per-machine (HKLM) vs. per-user (HKCU).");
            }

            // Check if current user certificate store is monitored
            if (group.CertificateUsage.StoreLocationCurrentUser)
            {
                // Errors for CurrentUser stores are told apart by Error.Code, which is matched
                // against the user's display name. This way the agent account and each other user
                // pick up only their own error.
                var error = windowsServer.CertificatesUsages.CertificatesStoreErrors
                    .Where(c => c.StoreLocation == StoreLocation.CurrentUser &&
                                c.Error.Code.Compare(group.CertificateUsage.CurrentUserDisplayName, true))
                    .Select(c => c.Error)
                    .FirstOrDefault();

                CreateStoreResource(result, windowsServer, error, $"{windowsServer.Name}\\{group.CertificateUsage.CurrentUserDisplayName}",
                    null,
                    $"Monitor Current User Personal Store ({windowsServer.Name}\\{group.CertificateUsage.CurrentUserDisplayName}). Current User certificates are stored per-user account (HKCU) vs. per-machine (HKLM). This monitors the Current User store of the account running the agent.");
            }

            // Handle other users configured in agent (as currentuser\ resources)
            if (group.CertificateUsage.StoreLocationOtherUsers)
            {
                // Disabled users are dropped here. The query is lazy and is enumerated once by the
                // foreach below.
                var otherUsers = group.CertificateUsage.OtherUsers
                    .Where(t => t.Enabled)
                    .Select(user => user.DisplayName);

                // Each enabled other user gets its own store resource, error lookup and
                // application lookup, independent of the previous user.
                foreach (var displayName in otherUsers)
                {
                    // Find error specific to this user (in CurrentUser store location)
                    var error = windowsServer.CertificatesUsages.CertificatesStoreErrors
                        .Where(c => c.StoreLocation == StoreLocation.CurrentUser &&
                                    c.Error.Code.Compare(displayName, true))
                        .Select(c => c.Error)
                        .FirstOrDefault();

                    // Reset application for each user iteration
                    Gallerel.Libraries.Contracts.DataContracts.Application ApplicationCertificateOtherUser = null;

                    // Find application by machine name and username ("machine\user")
                    if (certificateApplications.Count > 0)
                    {
                        // An application is linked to this user when its Name, split at the first
                        // backslash, gives this server name and this display name. For example,
                        // 'SRV01\alice' matches server SRV01 and user 'alice'. The limit of 2
                        // keeps any later backslashes inside the user part.
                        ApplicationCertificateOtherUser = certificateApplications.FirstOrDefault(app =>
                            app != null &&
                            (app.Name.Split(new[] { '\\' }, 2)[0]).Compare(windowsServer.Name, true) &&  // machine name
                            (app.Name.Split(new[] { '\\' }, 2)[1]).Compare(displayName, true));         // username
                    }

                    // This is the only call that passes an application, so other-user store
                    // resources are the only ones that can move off the server's application.
                    CreateStoreResource(result, windowsServer, error, $"{windowsServer.Name}\\{displayName}",
                        ApplicationCertificateOtherUser,
                        $"Monitor Current User Personal Store ({windowsServer.Name}\\{displayName}). Current User certificates are stored per-user account (HKCU) vs. per-machine (HKLM). This monitors the Current User store of the impersonated account.");
                }
            }
        }

        /// <summary>
        /// Builds one store-location resource. By default it is Information with empty log text;
        /// with an error it becomes Unknown and carries the error message.
        /// </summary>
        private static void CreateStoreResource(List<Resource> result, WindowsServerEntry windowsServer, Error error, string resourceName, Gallerel.Libraries.Contracts.DataContracts.Application certApp = null, string description = "X509 Certificate Store Location")
        {
            var CertificateStoreResource = new Resource
            {
                CategoryId = WindowsServerCategories.VirtualCertificate,
                ApplicationId = windowsServer.ApplicationId,
                Name = resourceName,
                Description = description,
                StatusCode = Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Information,
                LogText = string.Empty
            };

            // For non-LocalMachine stores with certificate app info, override the ApplicationId
            if (certApp != null && !resourceName.Compare(StoreLocation.LocalMachine.ToString(), true))
            {
                // The override is skipped when the resource name matches the LocalMachine enum
                // name, so a machine-level store would stay under the server's application even if
                // an application were passed.
                CertificateStoreResource.ApplicationId = certApp.ApplicationId;
            }

            if (error != null)
            {
                // Any store error turns the location Unknown rather than Error, and its message
                // becomes the log text.
                CertificateStoreResource.StatusCode = Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Unknown;
                CertificateStoreResource.LogText = error.Message;
            }

            result.Add(CertificateStoreResource);
        }

        #region Helpers

        /// <summary>
        /// Appends to the Description prefix set in CreateCertificateResource. By default it
        /// appends the group description; if a specific configuration's IssuedBy and IssuedTo
        /// match, it appends that configuration's Description instead. A match with a null
        /// Description appends nothing, and two matching entries make SingleOrDefault throw.
        /// </summary>
        private static void TrySetSpecificResourceDescription(GroupConfiguration windowsServer, Resource resource,
            string description, string issuedBy, string issuedTo)
        {
            var specificCertificateMatch
                = windowsServer.CertificateUsage?.SpecificCertificate?
                    .SingleOrDefault(sp => sp.IssuedBy.Compare(issuedBy, true) && sp.IssuedTo.Compare(issuedTo, true));

            if (specificCertificateMatch != null)
                description = specificCertificateMatch.Description;

            resource.Description += description;
        }

        /// <summary>
        /// Gets the certificate names details from resource name.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="friendlyName">Name of the friendly.</param>
        /// <param name="issuedBy">The issued by.</param>
        /// <param name="issuedTo">The issued to.</param>
        internal static void GetCertificateNamesDetailsFromResourceName(string resourceName, out string friendlyName, out string issuedBy, out string issuedTo)
        {
            // All three outputs start empty, so a name in neither format returns empty strings
            // rather than null.
            friendlyName = string.Empty;
            issuedBy = string.Empty;
            issuedTo = string.Empty;

            // First pattern: [FriendlyName] - Issued By: IssuerName / Issued To: SubjectName
            var fullMatchRegex = new Regex(@"^\[(.*?)\]\s-\sIssued\sBy\:\s?(.*?)\s?\/\sIssued\sTo\:\s?(.*)?");
            var fullMatch = fullMatchRegex.Match(resourceName);
            if (fullMatch.Success && fullMatch.Groups.Count > 2)
            {
                friendlyName = fullMatch.Groups[1].Value;
                issuedBy = fullMatch.Groups[2].Value;
                issuedTo = fullMatch.Groups[3].Value;
                return;
            }

            // Second pattern: [Issued By: IssuerName] [Issued To: SubjectName] (no friendly name)
            var shortMatchRegex = new Regex(@"^\[Issued\sBy:\s?(.*?)\]\s*\[Issued\sTo:\s?(.*?)\]\s*$");
            var shortMatch = shortMatchRegex.Match(resourceName);
            if (shortMatch.Success && shortMatch.Groups.Count > 2)
            {
                issuedBy = shortMatch.Groups[1].Value;
                issuedTo = shortMatch.Groups[2].Value;
                // friendlyName remains empty
            }
        }


        #endregion

        #region Configuration alihnment verification of certificates

        /// <summary>
        /// Evaluates the certificate based on various settings from group configuration.
        /// </summary>
        /// <param name="certificate">The resource.</param>
        /// <param name="CertificateUsage">The certificate usage.</param>
        /// <param name="logText">The new data values.</param>
        internal static ResourceStatusCode EvaluateCertificate(Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate certificate, CertificateUsage CertificateUsage, out string logText)
        {
            // Local time is read once and passed down, so the whole evaluation uses one instant;
            // only the days-to-expiry calculation uses it.
            var now = DateTime.Now;
            logText = string.Empty;

            LogDebugFormat("Evaluating certificate: Subject='{0}', Issuer='{1}', Thumbprint='{2}'",
                certificate.SubjectSimpleName, certificate.IssuerSimpleName, certificate.Thumbprint);

            // Collect all findings with their status and priority
            var findings = new List<(ResourceStatusCode Status, string Log, int Priority)>();

            // Find specific certificate configuration for overrides
            var specificCertificate = FindSpecificCertificateOverride(certificate, CertificateUsage);

            // Evaluate all phases
            EvaluateAllPhases(certificate, CertificateUsage, specificCertificate, findings, now);

            // Determine final status and log text
            return DetermineFinalStatus(findings, out logText);
        }

        /// <summary>
        /// Finds the single specific configuration whose IssuedBy and IssuedTo match the
        /// certificate's issuer and subject names; the debug lines only list what is configured.
        /// Returns null when there is no configuration list or no match. Two entries matching the
        /// same pair make SingleOrDefault throw.
        /// </summary>
        private static Gallerel.MonitoringAgent.WindowsServer.Models.Settings.SpecificCertificate FindSpecificCertificateOverride(Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate certificate, CertificateUsage CertificateUsage)
        {
            LogDebugFormat("Looking for specific certificate config for IssuedTo='{0}', IssuedBy='{1}'",
                certificate.SubjectSimpleName, certificate.IssuerSimpleName);

            // Log all available specific certificate configs
            if (CertificateUsage?.SpecificCertificate != null && CertificateUsage.SpecificCertificate.Count > 0)
            {
                LogDebugFormat("Available specific certificate configs: {0}", CertificateUsage.SpecificCertificate.Count);
                foreach (var config in CertificateUsage.SpecificCertificate)
                {
                    LogDebugFormat("  Config: IssuedTo='{0}', IssuedBy='{1}', SkipUntrustedRoot={2}",
                        config.IssuedTo, config.IssuedBy, config.SkipUntrustedRootCheck);
                }
            }

            var specificCert = CertificateUsage?.SpecificCertificate?.SingleOrDefault(c =>
                certificate.IssuerSimpleName.Compare(c.IssuedBy, true) &&
                certificate.SubjectSimpleName.Compare(c.IssuedTo, true));

            // The returned configuration, or null, is handed to every phase; there it both
            // supplies skip flags and, for expiry, replaces the global thresholds.
            if (specificCert != null)
            {
                LogDebugFormat("Found specific certificate overrides for '{0}' - SkipUntrustedRootCheck={1}",
                    certificate.SubjectSimpleName, specificCert.SkipUntrustedRootCheck);
            }
            else
            {
                LogDebugFormat("No specific certificate override found for '{0}' issued by '{1}'",
                    certificate.SubjectSimpleName, certificate.IssuerSimpleName);
            }

            return specificCert;
        }

        /// <summary>
        /// Runs the phases in a fixed order. DetermineFinalStatus sorts by priority with a stable
        /// sort, so phase order only matters between findings of the same status and priority. For
        /// example, a duplicate warning and an OCSP timeout warning, both priority 70, are joined
        /// in that order.
        /// </summary>
        private static void EvaluateAllPhases(
            Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate certificate,
            CertificateUsage CertificateUsage,
            Gallerel.MonitoringAgent.WindowsServer.Models.Settings.SpecificCertificate specificCertificate,
            List<(ResourceStatusCode Status, string Log, int Priority)> findings,
            DateTime now)
        {
            // Phase 1: Private Key Health
            EvaluatePhase1PrivateKeyHealth(certificate, CertificateUsage, specificCertificate, findings);

            // Phase 2: Weak Cryptography
            EvaluatePhase2WeakCryptography(certificate, CertificateUsage, specificCertificate, findings);

            // Phase 3: Enhanced Chain Validation
            EvaluatePhase3ChainValidation(certificate, CertificateUsage, specificCertificate, findings);

            // Phase 4: Certificate Purpose and Governance
            EvaluatePhase4CertificatePurpose(certificate, CertificateUsage, specificCertificate, findings);

            // Phase 6: Duplicate Certificates
            EvaluatePhase6DuplicateCertificates(certificate, CertificateUsage, specificCertificate, findings);

            // Phase 10: Revocation Diagnostics
            EvaluatePhase10RevocationDiagnostics(certificate, CertificateUsage, specificCertificate, findings);

            // Expiration Status
            EvaluateExpirationStatus(certificate, CertificateUsage, specificCertificate, findings, now);
        }

        #region Certificate Evaluation Phase Methods

        /// <summary>
        /// Runs only when private key health monitoring is on. With a specific configuration, it
        /// first records on the certificate whether any private key skip flag is set, plus the
        /// configured notes. It then adds at most one finding, at priority 10, which puts it first
        /// in the joined text.
        /// </summary>
        private static void EvaluatePhase1PrivateKeyHealth(
            Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate certificate,
            CertificateUsage CertificateUsage,
            Gallerel.MonitoringAgent.WindowsServer.Models.Settings.SpecificCertificate specificCertificate,
            List<(ResourceStatusCode Status, string Log, int Priority)> findings)
        {
            if (CertificateUsage != null && CertificateUsage.MonitorPrivateKeyHealth)
            {
                LogDebugFormat("Phase 1: Evaluating private key health for '{0}'", certificate.SubjectSimpleName);

                // Pass specific certificate overrides to helper if available
                if (specificCertificate != null)
                {
                    // A nullable skip flag counts only when it is true; null and false both leave
                    // it inactive.
                    certificate.HasActivePrivateKeyOverrides =
                        specificCertificate.SkipPrivateKeyHealthCheck == true ||
                        specificCertificate.SkipMissingPrivateKeyAlert == true ||
                        specificCertificate.SkipExportableKeyAlert == true ||
                        specificCertificate.SkipWeakKeyLengthAlert == true;
                    certificate.PrivateKeyOverrideNotes =
                        specificCertificate.PrivateKeyHealthNotes;
                }

                var (privateKeyStatus, privateKeyLog) = EvaluatePrivateKeyHealth(certificate, CertificateUsage, specificCertificate);
                // Information from the helper means nothing was found, so it is not added and
                // cannot hide other findings.
                if (privateKeyStatus != ResourceStatusCode.Information) // Information = "no issues found"
                {
                    findings.Add((privateKeyStatus, privateKeyLog, 10));
                }
            }
        }

        /// <summary>
        /// Works like Phase 1 for weak cryptography: it records the weak-crypto skip flags and
        /// notes on the certificate, then adds the combined result at priority 20.
        /// </summary>
        private static void EvaluatePhase2WeakCryptography(
            Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate certificate,
            CertificateUsage CertificateUsage,
            Gallerel.MonitoringAgent.WindowsServer.Models.Settings.SpecificCertificate specificCertificate,
            List<(ResourceStatusCode Status, string Log, int Priority)> findings)
        {
            if (CertificateUsage != null && CertificateUsage.DetectWeakCryptography)
            {
                LogDebugFormat("Phase 2: Evaluating weak cryptography for '{0}'", certificate.SubjectSimpleName);

                // Pass specific certificate overrides to helper if available
                if (specificCertificate != null)
                {
                    certificate.HasActiveWeakCryptoOverrides =
                        specificCertificate.SkipWeakCryptographyCheck == true ||
                        specificCertificate.SkipSHA1Alert == true ||
                        specificCertificate.SkipMD5Alert == true ||
                        specificCertificate.SkipWeakRSAAlert == true ||
                        specificCertificate.SkipWeakECCAlert == true;
                    certificate.WeakCryptoOverrideNotes =
                        specificCertificate.WeakCryptographyNotes;
                }

                var (weakCryptoStatus, weakCryptoLog) = EvaluateWeakCryptography(certificate, CertificateUsage, specificCertificate);
                if (weakCryptoStatus != ResourceStatusCode.Information) // Information = "no issues found"
                {
                    findings.Add((weakCryptoStatus, weakCryptoLog, 20));
                }
            }
        }

        /// <summary>
        /// Needs a built chain on the certificate. CertificateChainHelper.AnalyzeChainErrors
        /// receives the specific configuration. Its result list, a has-errors flag and the error
        /// count are stored back on the certificate before findings are added.
        /// </summary>
        private static void EvaluatePhase3ChainValidation(
            Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate certificate,
            CertificateUsage CertificateUsage,
            Gallerel.MonitoringAgent.WindowsServer.Models.Settings.SpecificCertificate specificCertificate,
            List<(ResourceStatusCode Status, string Log, int Priority)> findings)
        {
            if (CertificateUsage != null && CertificateUsage.EnhancedChainValidation && certificate.Chain != null)
            {
                LogDebugFormat("Phase 3: Evaluating enhanced chain validation for '{0}'", certificate.SubjectSimpleName);

                // Pass specific certificate overrides to helper if available
                if (specificCertificate != null)
                {
                    certificate.HasActiveChainOverrides =
                        specificCertificate.SkipChainValidation == true ||
                        specificCertificate.SkipUntrustedRootCheck == true ||
                        specificCertificate.SkipPartialChainCheck == true ||
                        specificCertificate.SkipRevocationCheck == true;
                    certificate.ChainOverrideNotes =
                        specificCertificate.ChainValidationNotes;
                }

                var chainErrors = CertificateChainHelper.AnalyzeChainErrors(certificate.Chain, CertificateUsage, specificCertificate);
                certificate.ChainErrors = chainErrors;
                certificate.HasChainErrors = chainErrors.Count > 0;
                certificate.ChainErrorCount = chainErrors.Count;

                AddChainErrorFindings(chainErrors, findings);
            }
        }

        /// <summary>
        /// Reduces the chain errors to at most one finding. All Critical messages are joined with
        /// '; ' into an Error at priority 40. Only when none are Critical, all Warning messages
        /// become a Warning at priority 50. Severity is matched by exact string, so entries with
        /// any other severity add nothing.
        /// </summary>
        private static void AddChainErrorFindings(System.Collections.Generic.List<ChainValidationError> chainErrors, System.Collections.Generic.List<(ResourceStatusCode Status, string Log, int Priority)> findings)
        {
            if (chainErrors.Count > 0)
            {
                var criticalErrors = chainErrors.Where(e => e.Severity == "Critical").ToList();
                var warnings = chainErrors.Where(e => e.Severity == "Warning").ToList();

                if (criticalErrors.Count > 0)
                {
                    var chainErrorMessage = "Certificate chain validation failed: " +
                        string.Join("; ", criticalErrors.Select(e => e.ErrorMessage));
                    findings.Add((ResourceStatusCode.Error, chainErrorMessage, 40));
                }
                else if (warnings.Count > 0)
                {
                    var chainWarningMessage = "Certificate chain has warnings: " +
                        string.Join("; ", warnings.Select(e => e.ErrorMessage));
                    findings.Add((ResourceStatusCode.Warning, chainWarningMessage, 50));
                }
            }
        }

        /// <summary>
        /// Purpose phase: records the purpose skip flags and notes on the certificate, then adds
        /// the purpose result at priority 60.
        /// </summary>
        private static void EvaluatePhase4CertificatePurpose(
            Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate certificate,
            CertificateUsage CertificateUsage,
            Gallerel.MonitoringAgent.WindowsServer.Models.Settings.SpecificCertificate specificCertificate,
            List<(ResourceStatusCode Status, string Log, int Priority)> findings)
        {
            if (CertificateUsage != null && CertificateUsage.ValidateCertificatePurpose)
            {
                LogDebugFormat("Phase 4: Evaluating certificate purpose and EKU for '{0}'", certificate.SubjectSimpleName);

                // Pass specific certificate overrides to helper if available
                if (specificCertificate != null)
                {
                    certificate.HasActivePurposeOverrides =
                        specificCertificate.SkipPurposeValidation == true ||
                        specificCertificate.SkipKeyUsageCheck == true ||
                        specificCertificate.SkipAnyPurposeEKUCheck == true ||
                        specificCertificate.SkipServerAuthRequirement == true ||
                        specificCertificate.SkipCodeSigningRequirement == true;
                    certificate.PurposeOverrideNotes =
                        specificCertificate.PurposeValidationNotes;
                }

                var (purposeStatus, purposeLog) = EvaluateCertificatePurpose(certificate, CertificateUsage, specificCertificate);
                if (purposeStatus != ResourceStatusCode.Information) // Information = "no issues found"
                {
                    findings.Add((purposeStatus, purposeLog, 60));
                }
            }
        }

        /// <summary>
        /// Acts only on certificates already flagged as duplicates. A duplicate that holds a
        /// private key is an Error at priority 30 when AlertOnDuplicatesWithPrivateKey is on.
        /// Otherwise a Warning at priority 70 needs DuplicateCount above MaxAllowedDuplicates; for
        /// example, 3 copies with a maximum of 2 warn, while 2 copies do not. This phase records no
        /// skip flags on the certificate.
        /// </summary>
        private static void EvaluatePhase6DuplicateCertificates(
            Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate certificate,
            CertificateUsage CertificateUsage,
            Gallerel.MonitoringAgent.WindowsServer.Models.Settings.SpecificCertificate specificCertificate,
            List<(ResourceStatusCode Status, string Log, int Priority)> findings)
        {
            if (CertificateUsage != null && CertificateUsage.DetectDuplicateCertificates && certificate.IsDuplicate)
            {
                LogDebugFormat("Phase 6: Evaluating duplicate certificates for '{0}' - found {1} duplicates",
                    certificate.SubjectSimpleName, certificate.DuplicateCount);

                // Check if duplicate check is disabled via specific certificate settings
                if (specificCertificate?.SkipDuplicateCheck != true)
                {
                    var duplicateLog = $"Duplicate certificate detected: {certificate.DuplicateCount} certificates found with same Subject+SAN";

                    if (certificate.HasDuplicateWithPrivateKey && CertificateUsage.AlertOnDuplicatesWithPrivateKey)
                    {
                        findings.Add((ResourceStatusCode.Error, duplicateLog + " [HIGH RISK: Multiple certificates have private keys - ambiguous selection risk]", 30));
                    }
                    else if (certificate.DuplicateCount > CertificateUsage.MaxAllowedDuplicates)
                    {
                        findings.Add((ResourceStatusCode.Warning, duplicateLog + ". Review and remove old/unused certificates.", 70));
                    }
                }
            }
        }

        /// <summary>
        /// Needs revocation data on the certificate. The skip flags and notes are recorded before
        /// SkipRevocationDiagnostics is honoured, so a fully skipped certificate still shows its
        /// revocation overrides as active.
        /// </summary>
        private static void EvaluatePhase10RevocationDiagnostics(
            Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate certificate,
            CertificateUsage CertificateUsage,
            Gallerel.MonitoringAgent.WindowsServer.Models.Settings.SpecificCertificate specificCertificate,
            List<(ResourceStatusCode Status, string Log, int Priority)> findings)
        {
            if (CertificateUsage != null && CertificateUsage.EnhancedRevocationChecking && certificate.RevocationCheck != null)
            {
                LogDebugFormat("Phase 10: Evaluating enhanced revocation diagnostics for '{0}'", certificate.SubjectSimpleName);

                // Pass specific certificate overrides to helper if available
                if (specificCertificate != null)
                {
                    certificate.HasActiveRevocationOverrides =
                        specificCertificate.SkipRevocationDiagnostics == true ||
                        specificCertificate.SkipExpiredCRLAlert == true ||
                        specificCertificate.SkipOCSPFailureAlert == true ||
                        specificCertificate.SkipOCSPTimeoutAlert == true;
                    certificate.RevocationDiagnosticsNotes =
                        specificCertificate.RevocationDiagnosticsNotes;
                }

                // Check if revocation diagnostics are disabled via specific certificate settings
                if (specificCertificate?.SkipRevocationDiagnostics != true)
                {
                    CheckRevocationIssues(certificate, CertificateUsage, specificCertificate, findings);
                }
            }
        }

        /// <summary>
        /// Each check adds its own Warning: an expired CRL or an unavailable OCSP responder at
        /// priority 65, and a slow OCSP response at priority 70. Only the first two are gated by
        /// settings switches; the timeout check runs whenever a response time was measured.
        /// </summary>
        private static void CheckRevocationIssues(
            Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate certificate,
            CertificateUsage CertificateUsage,
            Gallerel.MonitoringAgent.WindowsServer.Models.Settings.SpecificCertificate specificCertificate,
            List<(ResourceStatusCode Status, string Log, int Priority)> findings)
        {
            // Check CRL expiration
            if (CertificateUsage.AlertOnExpiredCRL && certificate.RevocationCheck.CRLIsExpired)
            {
                // Check if expired CRL check is disabled via specific certificate settings
                if (specificCertificate?.SkipExpiredCRLAlert != true)
                {
                    var crlLog = "Certificate Revocation List (CRL) has expired";
                    if (certificate.RevocationCheck.CRLNextUpdate.HasValue)
                    {
                        // The NextUpdate time is only appended when it is known.
                        crlLog += $" (NextUpdate was {certificate.RevocationCheck.CRLNextUpdate.Value:yyyy-MM-dd HH:mm:ss})";
                    }
                    findings.Add((ResourceStatusCode.Warning, crlLog, 65));
                }
            }

            // Check OCSP failure
            if (CertificateUsage.AlertOnOCSPFailure && !certificate.RevocationCheck.OCSPResponderAvailable && certificate.RevocationCheck.OCSPResponder != null)
            {
                // Check if OCSP failure check is disabled via specific certificate settings
                if (specificCertificate?.SkipOCSPFailureAlert != true)
                {
                    // A certificate with no responder address is not reported as unavailable; the
                    // check needs a responder to name.
                    var ocspLog = $"OCSP responder unavailable: {certificate.RevocationCheck.OCSPResponder}";
                    findings.Add((ResourceStatusCode.Warning, ocspLog, 65));
                }
            }

            // Check OCSP timeout
            if (certificate.RevocationCheck.OCSPResponseTimeMs.HasValue)
            {
                // The comparison is strictly greater-than: 3001 ms against a 3000 ms threshold
                // warns, and exactly 3000 ms does not.
                if (certificate.RevocationCheck.OCSPResponseTimeMs.Value > CertificateUsage.OCSPTimeoutThresholdMs)
                {
                    // Check if OCSP timeout check is disabled via specific certificate settings
                    if (specificCertificate?.SkipOCSPTimeoutAlert != true)
                    {
                        var ocspTimeoutLog = $"OCSP response time ({certificate.RevocationCheck.OCSPResponseTimeMs.Value}ms) exceeds threshold ({CertificateUsage.OCSPTimeoutThresholdMs}ms)";
                        findings.Add((ResourceStatusCode.Warning, ocspTimeoutLog, 70));
                    }
                }
            }
        }

        /// <summary>
        /// An expired certificate is an Error at priority 90 and skips the threshold grading.
        /// Otherwise, when settings exist, the days left are graded against the specific
        /// configuration's thresholds if there is one, or else the global ones. A non-Information
        /// result is added at priority 100.
        /// </summary>
        private static void EvaluateExpirationStatus(
            Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate certificate,
            CertificateUsage CertificateUsage,
            Gallerel.MonitoringAgent.WindowsServer.Models.Settings.SpecificCertificate specificCertificate,
            List<(ResourceStatusCode Status, string Log, int Priority)> findings,
            DateTime now)
        {
            if (certificate.HasExpired)
            {
                findings.Add((ResourceStatusCode.Error, $"The Certificate expired {certificate.ValidToDateTime:u}", 90));
            }
            else if (CertificateUsage != null)
            {
                // Check expiration warnings
                var daysLeftToExpire = (int)GetTimeSpanToExpire(certificate, now).TotalDays;
                // The int cast above truncates toward zero, so 29.8 days left counts as 29.
                var logText = string.Empty;
                var result = ResourceStatusCode.Information;

                // A specific configuration replaces both global thresholds together, not one at a
                // time.
                if (specificCertificate != null)
                {
                    // Use specific certificate time spans
                    TimeSpanEvaluation(specificCertificate.ErrorTimeSpan, specificCertificate.WarningTimeSpan, ref logText, ref result, daysLeftToExpire);
                }
                else
                {
                    // Use global time spans
                    TimeSpanEvaluation(CertificateUsage.ErrorTimeSpan, CertificateUsage.WarningTimeSpan, ref logText, ref result, daysLeftToExpire);
                }

                if (result != ResourceStatusCode.Information)
                {
                    findings.Add((result, logText, 100));
                }
            }
        }

        /// <summary>
        /// Returns Information with empty text when there are no findings. Otherwise errors win:
        /// all Error logs are joined with ' | ' in priority order and every warning is dropped.
        /// With no errors, the Warning logs are joined the same way. For example, a chain error
        /// (40) and an expiry error (90) give 'Certificate chain validation failed: ... | The
        /// Certificate expired ...'. Findings with any other status are not reported.
        /// </summary>
        private static ResourceStatusCode DetermineFinalStatus(
            List<(ResourceStatusCode Status, string Log, int Priority)> findings,
            out string logText)
        {
            logText = string.Empty;

            if (findings.Count == 0)
            {
                return ResourceStatusCode.Information;
            }

            // Separate findings by status severity
            var errorFindings = findings.Where(f => f.Status == ResourceStatusCode.Error).OrderBy(f => f.Priority).ToList();
            var warningFindings = findings.Where(f => f.Status == ResourceStatusCode.Warning).OrderBy(f => f.Priority).ToList();

            // Return Error if any errors found
            if (errorFindings.Any())
            {
                logText = string.Join(" | ", errorFindings.Select(f => f.Log));
                return ResourceStatusCode.Error;
            }

            // Return Warning if no errors but warnings found
            if (warningFindings.Any())
            {
                logText = string.Join(" | ", warningFindings.Select(f => f.Log));
                return ResourceStatusCode.Warning;
            }

            // No errors or warnings found
            return ResourceStatusCode.Information;
        }

        #endregion

        #region Certificate Evaluation Helper Methods

        /// <summary>
        /// Runs the private key checks in a fixed order and returns the first result that is not
        /// Information, so a missing key Error hides an exportable-key Warning. A check skipped by
        /// its override returns Information, which lets the next check run. The 'healthy' text
        /// comes back as Information, and Phase 1 drops it.
        /// </summary>
        private static (ResourceStatusCode Status, string LogText) EvaluatePrivateKeyHealth(
            Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate cert,
            CertificateUsage settings,
            Gallerel.MonitoringAgent.WindowsServer.Models.Settings.SpecificCertificate specificCertOverride = null)
        {
            // Repeats the caller's switch test, so the helper also answers Information if it is
            // called with monitoring off.
            if (!settings.MonitorPrivateKeyHealth)
                return (ResourceStatusCode.Information, string.Empty);

            // Check if private key health monitoring is disabled for this specific certificate
            if (specificCertOverride != null && specificCertOverride.SkipPrivateKeyHealthCheck == true)
                return (ResourceStatusCode.Information, string.Empty);

            var missingKeyResult = CheckMissingPrivateKey(cert, settings, specificCertOverride);
            if (missingKeyResult.Status != ResourceStatusCode.Information) return missingKeyResult;

            var accessibilityResult = CheckPrivateKeyAccessibility(cert);
            if (accessibilityResult.Status != ResourceStatusCode.Information) return accessibilityResult;

            var exportableResult = CheckExportablePrivateKey(cert, settings, specificCertOverride);
            if (exportableResult.Status != ResourceStatusCode.Information) return exportableResult;

            var lengthResult = CheckPrivateKeyLength(cert, settings, specificCertOverride);
            if (lengthResult.Status != ResourceStatusCode.Information) return lengthResult;

            return (ResourceStatusCode.Information, "Private key is healthy and accessible");
        }

        /// <summary>
        /// A missing key only counts for certificates in the My store, with
        /// AlertOnMissingPrivateKey on. A keyless certificate anywhere else passes.
        /// </summary>
        private static (ResourceStatusCode Status, string LogText) CheckMissingPrivateKey(
            Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate cert,
            CertificateUsage settings,
            Gallerel.MonitoringAgent.WindowsServer.Models.Settings.SpecificCertificate specificCertOverride)
        {
            if (!cert.HasPrivateKey && settings.AlertOnMissingPrivateKey &&
                cert.CertificateStoreFolder == StoreName.My)
            {
                // Check if missing private key alert is disabled for this specific certificate
                if (specificCertOverride != null && specificCertOverride.SkipMissingPrivateKeyAlert == true)
                    return (ResourceStatusCode.Information, string.Empty);

                return (ResourceStatusCode.Error, "Certificate does not have an associated private key and cannot be used for SSL/TLS or encryption");
            }
            return (ResourceStatusCode.Information, string.Empty);
        }

        /// <summary>
        /// This check has no settings switch or override; it reports a key that is present but
        /// cannot be accessed.
        /// </summary>
        private static (ResourceStatusCode Status, string LogText) CheckPrivateKeyAccessibility(
            Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate cert)
        {
            if (cert.HasPrivateKey && !cert.IsPrivateKeyAccessible)
            {
                return (ResourceStatusCode.Warning, "Private key exists but is not accessible (permission issue or key store corruption)");
            }
            return (ResourceStatusCode.Information, string.Empty);
        }

        /// <summary>
        /// Gives a Warning when the key is exportable and AlertOnExportablePrivateKey is on, unless
        /// SkipExportableKeyAlert is true.
        /// </summary>
        private static (ResourceStatusCode Status, string LogText) CheckExportablePrivateKey(
            Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate cert,
            CertificateUsage settings,
            Gallerel.MonitoringAgent.WindowsServer.Models.Settings.SpecificCertificate specificCertOverride)
        {
            if (cert.IsPrivateKeyExportable && settings.AlertOnExportablePrivateKey)
            {
                if (specificCertOverride != null && specificCertOverride.SkipExportableKeyAlert == true)
                    return (ResourceStatusCode.Information, string.Empty);

                return (ResourceStatusCode.Warning, "Private key is marked as exportable - security risk (can be stolen)");
            }
            return (ResourceStatusCode.Information, string.Empty);
        }

        /// <summary>
        /// A zero on either side disables the check, so an unknown key length or an unset minimum
        /// never warns. For example, 1024 bits against a minimum of 2048 warns.
        /// </summary>
        private static (ResourceStatusCode Status, string LogText) CheckPrivateKeyLength(
            Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate cert,
            CertificateUsage settings,
            Gallerel.MonitoringAgent.WindowsServer.Models.Settings.SpecificCertificate specificCertOverride)
        {
            if (cert.PrivateKeyLength > 0 && settings.MinimumPrivateKeyLength > 0 &&
                cert.PrivateKeyLength < settings.MinimumPrivateKeyLength)
            {
                if (specificCertOverride != null && specificCertOverride.SkipWeakKeyLengthAlert == true)
                    return (ResourceStatusCode.Information, string.Empty);

                return (ResourceStatusCode.Warning, $"Private key length ({cert.PrivateKeyLength} bits) is below minimum recommended ({settings.MinimumPrivateKeyLength} bits)");
            }
            return (ResourceStatusCode.Information, string.Empty);
        }

        /// <summary>
        /// Collects every weak-crypto problem into errors and warnings. Any error makes the result
        /// Error, built only from the error texts joined by '; ', and the warnings are dropped. The
        /// Information text returned when nothing is found is discarded by Phase 2.
        /// </summary>
        private static (ResourceStatusCode Status, string LogText) EvaluateWeakCryptography(
            Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate cert,
            CertificateUsage settings,
            Gallerel.MonitoringAgent.WindowsServer.Models.Settings.SpecificCertificate specificCertOverride = null)
        {
            if (!settings.DetectWeakCryptography)
                return (ResourceStatusCode.Information, string.Empty);

            // Check if weak cryptography monitoring is disabled for this specific certificate
            if (specificCertOverride != null && specificCertOverride.SkipWeakCryptographyCheck == true)
                return (ResourceStatusCode.Information, string.Empty);

            var warnings = new System.Collections.Generic.List<string>();
            var errors = new System.Collections.Generic.List<string>();

            // Check MD5 (cryptographically broken) - always ERROR
            if (settings.AlertOnMD5 && cert.HashAlgorithm.Equals("MD5", StringComparison.OrdinalIgnoreCase))
            {
                // The whole HashAlgorithm value must equal 'MD5', ignoring case; a value that only
                // contains it doesn't match.
                if (specificCertOverride == null || specificCertOverride.SkipMD5Alert != true)
                {
                    errors.Add("Certificate uses MD5 hash algorithm which is cryptographically broken and insecure");
                }
            }

            // Check SHA-1 (deprecated) - evaluate date-based logic
            if (settings.AlertOnSHA1 && cert.HashAlgorithm.Equals("SHA1", StringComparison.OrdinalIgnoreCase))
            {
                // The split uses ValidFromDateTime: a SHA-1 certificate valid from after
                // Sha1DeprecationDate is an Error, while one valid from on or before it only
                // warns.
                if (specificCertOverride == null || specificCertOverride.SkipSHA1Alert != true)
                {
                    // SHA-1 certificates issued after deprecation date (2017-01-01) - ERROR
                    if (cert.ValidFromDateTime > Sha1DeprecationDate)
                    {
                        errors.Add($"Certificate uses deprecated SHA-1 algorithm (issued {cert.ValidFromDateTime:yyyy-MM-dd}, after SHA-1 deprecation date 2017-01-01)");
                    }
                    // SHA-1 certificates issued before deprecation date - WARNING
                    else
                    {
                        warnings.Add("Certificate uses SHA-1 algorithm which is deprecated - plan replacement with SHA-256 or better");
                    }
                }
            }

            // Check weak RSA keys - ERROR
            if (settings.AlertOnWeakRSA &&
                cert.PublicKeyAlgorithm.IndexOf("RSA", StringComparison.OrdinalIgnoreCase) >= 0 &&
                cert.PublicKeyLength > 0 && cert.PublicKeyLength < settings.MinimumRSAKeySize)
            {
                // RSA is recognised by a substring of PublicKeyAlgorithm, and a zero length is
                // skipped. For example, a 1024-bit key against a MinimumRSAKeySize of 2048 is an
                // Error.
                if (specificCertOverride == null || specificCertOverride.SkipWeakRSAAlert != true)
                {
                    errors.Add($"RSA public key size ({cert.PublicKeyLength} bits) is below minimum secure threshold ({settings.MinimumRSAKeySize} bits) - vulnerable to factorization attacks");
                }
            }

            // Check weak ECC keys - WARNING
            if (cert.PublicKeyAlgorithm.IndexOf("ECC", StringComparison.OrdinalIgnoreCase) >= 0 &&
                cert.PublicKeyLength > 0 && cert.PublicKeyLength < settings.MinimumECCKeySize)
            {
                // The ECC check has no settings switch of its own. It runs whenever weak-crypto
                // detection is on, uses MinimumECCKeySize as the bar, and only ever yields a
                // Warning.
                if (specificCertOverride == null || specificCertOverride.SkipWeakECCAlert != true)
                {
                    warnings.Add($"ECC public key size ({cert.PublicKeyLength} bits) is below recommended threshold ({settings.MinimumECCKeySize} bits)");
                }
            }

            // Determine final result
            if (errors.Count > 0)
            {
                return (ResourceStatusCode.Error, string.Join("; ", errors));
            }

            if (warnings.Count > 0)
            {
                return (ResourceStatusCode.Warning, string.Join("; ", warnings));
            }

            return (ResourceStatusCode.Information, "Certificate uses modern cryptographic standards");
        }

        /// <summary>
        /// Detects the certificate's apparent roles, then applies six rules. The 'Any Purpose' EKU
        /// is the only rule that raises an Error; the others add warnings. The fired rule ids only
        /// go to the debug log and are not part of the returned text.
        /// </summary>
        private static (ResourceStatusCode Status, string LogText) EvaluateCertificatePurpose(
            Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate cert,
            CertificateUsage settings,
            Gallerel.MonitoringAgent.WindowsServer.Models.Settings.SpecificCertificate specificCertOverride = null)
        {
            if (!settings.ValidateCertificatePurpose)
                return (ResourceStatusCode.Information, string.Empty);

            // Check if purpose validation is disabled for this specific certificate
            if (specificCertOverride != null && specificCertOverride.SkipPurposeValidation == true)
                return (ResourceStatusCode.Information, string.Empty);

            var warnings = new System.Collections.Generic.List<string>();
            var errors = new System.Collections.Generic.List<string>();
            var firedRules = new System.Collections.Generic.List<string>();

            // Detect certificate purpose context
            var purposeContext = DetectCertificatePurpose(cert);

            // When a specific configuration sets its nullable CA skip value, that value wins,
            // whether true or false; null falls back to the global setting.
            var effectiveSkipEKUForCA = specificCertOverride?.SkipEKUValidationForCACertificates ?? settings.SkipEKUValidationForCACertificates;
            // A null EKU list and an empty one both count as no EKU extension.
            var hasEkuExtension = cert.EnhancedKeyUsages != null && cert.EnhancedKeyUsages.Count > 0;

            AddAnyPurposeEkuFinding(cert, settings, specificCertOverride, errors, firedRules);
            AddMissingKeyUsageFinding(cert, settings, specificCertOverride, purposeContext, effectiveSkipEKUForCA, warnings, firedRules);
            AddMissingEkuFinding(settings, purposeContext, effectiveSkipEKUForCA, hasEkuExtension, warnings, firedRules);
            AddMultiPurposeFinding(cert, purposeContext, warnings, firedRules);
            AddMissingServerAuthFinding(cert, settings, specificCertOverride, purposeContext, warnings, firedRules);
            AddMissingCodeSigningFinding(cert, settings, specificCertOverride, purposeContext, warnings, firedRules);

            // Determine final result
            if (errors.Count > 0)
            {
                LogDebugFormat("Phase 4 certificate purpose result for '{0}' (Thumbprint={1}) => ERROR. FiredRules=[{2}].",
                    cert.SubjectSimpleName, cert.Thumbprint, string.Join(", ", firedRules));
                return (ResourceStatusCode.Error, string.Join("; ", errors));
            }

            if (warnings.Count > 0)
            {
                LogDebugFormat("Phase 4 certificate purpose result for '{0}' (Thumbprint={1}) => WARNING. FiredRules=[{2}].",
                    cert.SubjectSimpleName, cert.Thumbprint, string.Join(", ", firedRules));
                return (ResourceStatusCode.Warning, string.Join("; ", warnings));
            }

            LogDebugFormat("Phase 4 certificate purpose result for '{0}' (Thumbprint={1}) => OK. FiredRules=[none].",
                cert.SubjectSimpleName, cert.Thumbprint);
            return (ResourceStatusCode.Information, string.Empty);
        }

        // Check 'Any Purpose' EKU - ERROR (overly permissive security risk)
        private static void AddAnyPurposeEkuFinding(
            Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate cert,
            CertificateUsage settings,
            Gallerel.MonitoringAgent.WindowsServer.Models.Settings.SpecificCertificate specificCertOverride,
            List<string> errors,
            List<string> firedRules)
        {
            // The OID must appear as an exact entry in EnhancedKeyUsages. The rule also needs
            // AlertOnAnyPurposeEKU on and SkipAnyPurposeEKUCheck not set to true.
            if ((specificCertOverride == null || specificCertOverride.SkipAnyPurposeEKUCheck != true) &&
                settings.AlertOnAnyPurposeEKU && cert.EnhancedKeyUsages != null && cert.EnhancedKeyUsages.Contains("2.5.29.37.0"))
            {
                errors.Add("Certificate has 'Any Purpose' EKU (2.5.29.37.0) which is overly permissive and represents a critical security risk");
                firedRules.Add("P4-ANY-PURPOSE-EKU");
            }
        }

        // Check Key Usage - WARNING (governance issue)
        private static void AddMissingKeyUsageFinding(
            Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate cert,
            CertificateUsage settings,
            Gallerel.MonitoringAgent.WindowsServer.Models.Settings.SpecificCertificate specificCertOverride,
            CertificatePurposeContext context,
            bool skipEKUForCA,
            List<string> warnings,
            List<string> firedRules)
        {
            // A null or empty KeyUsage counts as missing. CA certificates are exempt only when the
            // effective CA skip setting is true.
            if ((specificCertOverride == null || specificCertOverride.SkipKeyUsageCheck != true) &&
                settings.AlertOnMissingKeyUsage && string.IsNullOrEmpty(cert.KeyUsage))
            {
                // Only warn if NOT a CA certificate OR if we're not skipping EKU validation for CA certs
                if (!context.IsCACertificate || !skipEKUForCA)
                {
                    warnings.Add("Certificate is missing Key Usage extension which defines allowed cryptographic operations");
                    firedRules.Add("P4-MISSING-KEYUSAGE");
                }
            }
        }

        // Check Enhanced Key Usage - WARNING (governance issue)
        private static void AddMissingEkuFinding(
            CertificateUsage settings,
            CertificatePurposeContext context,
            bool skipEKUForCA,
            bool hasEkuExtension,
            List<string> warnings,
            List<string> firedRules)
        {
            // Shares the AlertOnMissingKeyUsage switch with the Key Usage rule but has no specific
            // override, so SkipKeyUsageCheck does not silence it.
            if (settings.AlertOnMissingKeyUsage && !hasEkuExtension)
            {
                // Only warn if NOT a CA certificate OR if we're not skipping EKU validation for CA certs
                if (!context.IsCACertificate || !skipEKUForCA)
                {
                    warnings.Add("Certificate is missing Enhanced Key Usage (EKU) extension, making intended usage ambiguous");
                    firedRules.Add("P4-MISSING-EKU");
                }
            }
        }

        // Check for multi-purpose certificates - WARNING (security best practice)
        private static void AddMultiPurposeFinding(
            Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate cert,
            CertificatePurposeContext context,
            List<string> warnings,
            List<string> firedRules)
        {
            // This rule has no settings switch or override; any non-CA certificate holding both
            // EKUs gets the warning.
            if (!context.IsCACertificate && cert.HasServerAuthEKU && cert.HasClientAuthEKU)
            {
                warnings.Add("Certificate has both Server Authentication and Client Authentication EKUs (multi-purpose certificate). Prefer dedicated certificates per purpose");
                firedRules.Add("P4-MULTI-PURPOSE-EKU");
            }
        }

        // Check Server Authentication requirement for web certificates - WARNING
        private static void AddMissingServerAuthFinding(
            Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate cert,
            CertificateUsage settings,
            Gallerel.MonitoringAgent.WindowsServer.Models.Settings.SpecificCertificate specificCertOverride,
            CertificatePurposeContext context,
            List<string> warnings,
            List<string> firedRules)
        {
            // Needs the web-server guess from DetectCertificatePurpose,
            // RequireServerAuthForWebCertificates on, and no Server Authentication EKU on the
            // certificate.
            if ((specificCertOverride == null || specificCertOverride.SkipServerAuthRequirement != true) &&
                context.AppearsToBeWebServerCertificate && settings.RequireServerAuthForWebCertificates && !cert.HasServerAuthEKU)
            {
                warnings.Add($"Certificate appears intended for web/SSL use (store: {cert.StoreName}, has private key) but lacks Server Authentication EKU (1.3.6.1.5.5.7.3.1)");
                firedRules.Add("P4-MISSING-SERVERAUTH");
            }
        }

        // Check Code Signing requirement for code signing certificates - WARNING
        private static void AddMissingCodeSigningFinding(
            Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate cert,
            CertificateUsage settings,
            Gallerel.MonitoringAgent.WindowsServer.Models.Settings.SpecificCertificate specificCertOverride,
            CertificatePurposeContext context,
            List<string> warnings,
            List<string> firedRules)
        {
            // Needs the code-signing guess, RequireCodeSigningForExecutables on, and no Code
            // Signing EKU, unless SkipCodeSigningRequirement is true.
            if ((specificCertOverride == null || specificCertOverride.SkipCodeSigningRequirement != true) &&
                context.AppearsToBeCodeSigningCertificate && settings.RequireCodeSigningForExecutables && !cert.HasCodeSigningEKU)
            {
                warnings.Add($"Certificate appears intended for code signing but lacks Code Signing EKU (1.3.6.1.5.5.7.3.3)");
                firedRules.Add("P4-MISSING-CODESIGNING");
            }
        }

        /// <summary>
        /// Determines if a certificate is a CA (Certificate Authority) certificate based on:
        /// 1. Certificate store (Root, CA and AuthRoot stores hold CA certificates)
        /// 2. Store name string (Root, CA or AuthRoot)
        /// 3. Self-signed certificate (Subject equals Issuer)
        /// </summary>
        private static bool IsCACertificateByStoreOrSelfSigned(Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate cert)
        {
            // Check 1: Certificate store location is inherently CA storage
            if (cert.CertificateStoreFolder == StoreName.Root ||
                cert.CertificateStoreFolder == StoreName.CertificateAuthority ||
                cert.CertificateStoreFolder == StoreName.AuthRoot)
            {
                return true;
            }

            // Check 2: Store location string indicates CA/Root storage
            if (!string.IsNullOrEmpty(cert.CertificateStoreFolderString))
            {
                // 'Root' and 'CA' must match the whole store string, while 'AuthRoot' may appear
                // anywhere in it. If no store test hits, a non-empty subject equal to the issuer
                // name, ignoring case, counts as self-signed; for example, 'Corp Root' and 'CORP
                // ROOT' match.
                if (cert.CertificateStoreFolderString.Equals("Root", StringComparison.OrdinalIgnoreCase) ||
                    cert.CertificateStoreFolderString.Equals("CA", StringComparison.OrdinalIgnoreCase) ||
                    cert.CertificateStoreFolderString.IndexOf("AuthRoot", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }

            // Check 3: Self-signed certificate (Subject = Issuer)
            return !string.IsNullOrEmpty(cert.SubjectSimpleName) &&
                   string.Equals(cert.SubjectSimpleName, cert.IssuerSimpleName, StringComparison.OrdinalIgnoreCase);
        }

        private static CertificatePurposeContext DetectCertificatePurpose(Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate cert)
        {
            // Builds the role flags the purpose rules read. Each flag is set independently, so one
            // certificate can be CA, web server, code signing and client auth at once.
            var context = new CertificatePurposeContext();

            // Check if this is a CA certificate by store location or self-signed
            if (IsCACertificateByStoreOrSelfSigned(cert))
            {
                context.IsCACertificate = true;
            }

            // Check if this appears to be a web server certificate
            if ((cert.CertificateStoreFolder == StoreName.My ||
                 (!string.IsNullOrEmpty(cert.CertificateStoreFolderString) && cert.CertificateStoreFolderString.Equals("My", StringComparison.OrdinalIgnoreCase))) &&
                cert.HasPrivateKey)
            {
                var subjectLower = cert.SubjectSimpleName ?? "";
                if (subjectLower.Contains("*") ||
                    subjectLower.Contains("www") ||
                    subjectLower.Contains(".com") ||
                    subjectLower.Contains(".net") ||
                    cert.EnhancedKeyUsagesFriendly?.Contains("Server Authentication") == true)
                {
                    context.AppearsToBeWebServerCertificate = true;
                }
            }

            // Check if this appears to be a code signing certificate
            var subjectAndFriendlyLower = (cert.SubjectSimpleName + " " + cert.FriendlyName).ToLowerInvariant();
            // Subject and friendly name are joined with a space and lower-cased, so a friendly
            // name such as 'Build CodeSign' is caught by 'codesign'.
            if (subjectAndFriendlyLower.Contains("code signing") ||
                subjectAndFriendlyLower.Contains("codesign") ||
                cert.HasCodeSigningEKU)
            {
                context.AppearsToBeCodeSigningCertificate = true;
            }

            // Check if this appears to be a client authentication certificate
            if (cert.HasClientAuthEKU)
            {
                context.AppearsToBeClientAuthCertificate = true;
            }

            return context;
        }

        #endregion

        /// <summary>
        /// Gets the timespan between now and the certificates expiration date.
        /// </summary>
        /// <param name="certificate">The certificate.</param>
        /// <param name="now">The now.</param>
        internal static TimeSpan GetTimeSpanToExpire(Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate certificate, DateTime now)
        {
            // The result turns negative once ValidToDateTime has passed; ten days after expiry it
            // is minus ten days.
            return certificate.ValidToDateTime - now;
        }

        /// <summary>
        /// Times the span evaluation.
        /// </summary>
        /// <param name="errorTimeSpan">The error time span.</param>
        /// <param name="warningTimeSpan">The warning time span.</param>
        /// <param name="logText">The log text.</param>
        /// <param name="result">The result.</param>
        /// <param name="daysLeftToExpire">The days left to expire.</param>
        private static void TimeSpanEvaluation(int errorTimeSpan, int warningTimeSpan, ref string logText, ref ResourceStatusCode result, int daysLeftToExpire)
        {
            // Both thresholds are strict, and the error threshold is tested first. With error 15
            // and warning 30: 10 days left is Error, 20 is Warning, and 30 or more leaves result
            // and logText untouched. Because result and logText are ref parameters, the caller's
            // Information value stands when neither threshold applies.
            if (daysLeftToExpire < errorTimeSpan)
            {
                logText = string.Format("{0} {1} (days)", "The certificate's expiration date exceeds the Error time span threshold:", errorTimeSpan);
                result = ResourceStatusCode.Error;
                return;
            }

            if (daysLeftToExpire < warningTimeSpan)
            {
                logText = string.Format("{0} {1} (days)", "The certificate's expiration date exceeds the Warning time span threshold:", warningTimeSpan);
                result = ResourceStatusCode.Warning;
            }
        }



        /// <summary>
        /// Gets the name of the unique resource certificate.
        /// </summary>
        /// <param name="certificate">The certificate.</param>
        internal static string GetUniqueResourceCertificateName(Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate certificate)
        {
            // Embeds friendly name, issuer and subject in the form that the first pattern of
            // GetCertificateNamesDetailsFromResourceName reads back. Changing one without the
            // other stops specific descriptions and missing-certificate placeholders from
            // matching.
            var name = "[" + certificate.FriendlyName + "] - Issued By: " + certificate.IssuerSimpleName + " / Issued To: " + certificate.SubjectSimpleName;
            return name;
        }


        #endregion

        #region Helpers

        /// <summary>
        /// Gets the actions.
        /// </summary>
        /// <param name="defaultFields">The default fields.</param>
        internal static IEnumerable<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action> GetActions(List<Field> defaultFields)
        {
            // Builds the Details and Edit actions with fixed ids, so every call returns the same
            // ids; both actions receive the same defaultFields list instance.
            var actionId = "30D6A08C-0197-4167-BC0E-ECA03E0D81F2";
            var name = "Details";
            var displayName = "Details";
            var description = "Details";
            var method = "GET"; // Internal call using HTTP GET

            return new List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action>()
            {
                // ** Action: Show details (GET Internal) (Standard value)            
                new ()
                    {
                        ActionId = Guid.Parse(actionId),
                        Name = name,
                        DisplayName = displayName,
                        Description = description,
                        Method = method,
                        Fields = defaultFields
                    },
                // ** Action: Edit resource (GET Internal) (Standard value)            
                new ()
                    {
                        ActionId = Guid.Parse("C70F257A-DFE1-4992-A782-1D9C9B79C451"),
                        Name = "Edit",
                        DisplayName = "Edit",
                        Description = "Edit",
                        Method = "GET", // Internal call using HTTP GET
                        Fields = defaultFields
                    }
            };
        }

        /// <summary>
        /// Gets the actions.
        /// </summary>
        /// <param name="defaultFields">The default fields.</param>
        internal static IEnumerable<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action> GetVirtualCertificateActions(List<Field> defaultFields)
        {
            // Same shape as GetActions but with its own fixed ids. The Details action is shown as
            // 'Expired Certificates', and both actions again share one defaultFields list.
            var actionId = "B4CACB1D-D792-44CC-AAD1-CCC77C2C6B82";
            var name = "Details";
            var displayName = "Expired Certificates";
            var description = "Expired Certificates";
            var method = "GET"; // Internal call using HTTP GET

            return new List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action>()
            {
                // ** Action: Show details (GET Internal) (Standard value)            
                new ()
                    {
                        ActionId = Guid.Parse(actionId),
                        Name = name,
                        DisplayName = displayName,
                        Description = description,
                        Method = method,
                        Fields = defaultFields
                    },
                // ** Action: Edit resource (GET Internal) (Standard value)            
                new ()
                    {
                        ActionId = Guid.Parse("2F1B6EF5-CE0B-4A77-B4C5-478EF982C084"),
                        Name = "Edit",
                        DisplayName = "Edit",
                        Description = "Edit",
                        Method = "GET", // Internal call using HTTP GET
                        Fields = defaultFields
                    }
            };
        }

        #endregion
    }
}
