/*
 * Turns Azure API Management data (the service itself, its APIs, loggers, certificates and network
 * connectivity) into Resource status records for one application. Each Create method keeps the
 * input items whose Id or names match the subscription and the service, builds one Resource per
 * item starting at OK with empty log text, and then lowers the status with checks that run in
 * order. Logger checks chain three helpers: IsValidResourceId pulls the target from the logger's
 * resource ID, EventHubExists looks it up among the supplied event hubs, and IsEventHubEnabled
 * reads its status. The only shared state is the static log.
 */
using Gallerel.Agent.Azure.Models.Settings;
using Gallerel.Libraries.Azure.Models.ApiManagementServices;
using Gallerel.Libraries.Azure.Models.EventHubs;
using Gallerel.Libraries.Contracts.DataContracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Gallerel.Agent.Azure.Models.ApiManagement;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Azure.Connections;
using log4net;

namespace Gallerel.Agent.Azure.Helpers
{
    public static class APIManagementServiceHelper
    {
        /// <summary>
        /// Written to only by EventHubExists, when looking up an event hub throws.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger("APIManagementServiceHelper");

        internal static Resource CreateApiMgmServiceResource(int applicationId, ApiManagementService apiMgmtService)
        {
            var resource = new Resource
            {
                ApplicationId = applicationId,
                CategoryId = 18, // Constants.ResourceCategoryId.SERVICE_API_MANAGEMENT
                Name = apiMgmtService.Name,
                StatusCode = ResourceStatusCode.OK,
                LogText = string.Empty
            };

            // Plain string inequality, so the match is ordinal and case-sensitive; any other
            // state, for example "Failed", gives Error with the state appended to the log text.
            if ((apiMgmtService.Properties.ProvisioningState != "Succeeded") && 
                (apiMgmtService.Properties.ProvisioningState != "Updating"))
            {
                resource.StatusCode = ResourceStatusCode.Error;
                resource.LogText = "The API Management Service potentially has a bad provisioning state: " + apiMgmtService.Properties.ProvisioningState;
            }

            return resource;
        }

        internal static List<Resource> CreateAPIResources(
            SubscriptionSettings subscription, 
            List<API> apis, 
            ApiManagementService apiMgmtService, 
            int applicationId)
        {
            var resources = new List<Resource>();

            // Plain substring tests: the subscription id, resource group and service name each
            // only have to appear somewhere in the API's Id.
            foreach (var api in apis.Where(c => c.Id.Contains(subscription.SubscriptionId)
                                                && c.Id.Contains(apiMgmtService.ResourceGroupName)
                                                && c.Id.Contains(apiMgmtService.Name)))
            {
                var resource = new Resource
                {
                    ApplicationId = applicationId,
                    CategoryId = 19, // Constants.ResourceCategoryId.SERVICE_API_MANAGEMENT_API,
                    Name = $"{api.Properties.DisplayName} ({api.Name})",
                    StatusCode = ResourceStatusCode.OK,
                    LogText = string.Empty,
                    Description = api.Properties.Description
                };

                if (!api.Properties.IsCurrent)
                {
                    resource.LogText = "API is not current";
                    resource.StatusCode = ResourceStatusCode.Error;
                }

                resources.Add(resource);
            }

            // Second pass. Looks up the subscription's configured entry for this service, compared
            // by name through the Compare extension; without an entry, only the APIs found in the
            // first pass are returned.
            var serviceResourcesToCheck = subscription.APIManagements.Services.FirstOrDefault(s => s.Name.Compare(apiMgmtService.Name, true));

            if (serviceResourcesToCheck != null)
            {
                foreach (var specificAPI in serviceResourcesToCheck.SpecificConfigurations)
                {
                    // Configured names are matched against the part in parentheses, so they must
                    // equal the API's Name, not its display name. Placeholders join the list being
                    // searched, so a configured name that repeats is also checked against the
                    // placeholder added for it earlier.
                    if (!resources.Any(r => GetApiNameFromResourceName(r.Name).Compare(specificAPI.Name, true)))
                    {
                        resources.Add(new Resource
                        {
                            ApplicationId = applicationId,
                            CategoryId = 19, // Constants.ResourceCategoryId.SERVICE_API_MANAGEMENT_API,
                            Name = specificAPI.Name,
                            StatusCode = ResourceStatusCode.Critical,
                            LogText = "Service API is no longer available in Azure. Contact your system administrator to fix the problem or remove this entry from the global remote configuration"
                        });
                    }
                }
            }

            return resources;
        }


        // Extracts a name from a string based on a specific pattern. In particular, it searches for the last occurrence of parentheses in the input string and extracts the content within those parentheses.
        public static string GetApiNameFromResourceName(string resourceName)
        {
            // Captures the last parenthesised group that has no "(" after it. "Orders (v1)
            // (orders-api)" yields "orders-api", and "A (b) c" yields "b".
            var regex = new Regex(@"\(([^)]*)\)[^(]*$");
            var match = regex.Match(resourceName);

            if (match.Success && match.Groups.Count > 0)
            {
                return match.Groups[1].Value;
            }

            // A name with no parentheses, such as a placeholder from CreateAPIResources, comes
            // back whole and so still compares against configured names.
            return resourceName;
        }

        internal static IEnumerable<Resource> CreateApiMgmServiceLoggerResources(SubscriptionSettings subscription, ApiManagementService apiMgmtService, List<LoggerContract> loggers, int applicationId, List<EventHub> eventHubs)
        {
            var resources = new List<Resource>();

            // Loggers are filtered by subscription and resource group only; the service name is
            // not tested.
            foreach (var logger in loggers.Where(c => c.Id.Contains(subscription.SubscriptionId) &&
                                           (c.Id.Contains(apiMgmtService.ResourceGroupName))
                                                ))
            {

                var resource = new Resource
                {
                    ApplicationId = applicationId,
                    CategoryId = 20, // Constants.ResourceCategoryId.SERVICE_API_MANAGEMENT_LOGGER,
                    Name = logger.Name,
                    StatusCode = ResourceStatusCode.OK,
                    LogText = string.Empty
                };


                // When the || is false, both sides have run, so resourceGroupName and targetName
                // are definitely assigned in the else branch. The whitespace test runs first, so a
                // blank ID never reaches the parser.
                if (string.IsNullOrWhiteSpace(logger.Properties.ResourceId) || !IsValidResourceId(logger.Properties.ResourceId, out var resourceGroupName, out var targetName))
                {
                    resource.LogText = "Configuration error: the Resource ID is missing or has an invalid configuration. Please contact the System Administrator to update this configuration";
                    resource.StatusCode = ResourceStatusCode.Error;
                }
                else
                {
                    // A missing hub, or a lookup that threw, is reported as Critical and names the
                    // target and group parsed from the resource ID.
                    if (!EventHubExists(subscription, logger, eventHubs, resourceGroupName, targetName, out var eh))
                    {
                        resource.LogText = $"Target Event Hub: '{targetName}' from Resource ID does not exist. Ensure the configuration is valid and the Resource Group: '{resourceGroupName}' with the target Event Hub entity is included in the Monitoring";
                        resource.StatusCode = ResourceStatusCode.Critical;
                    }
                    else if (!IsEventHubEnabled(eh))
                    {
                        if (resource.StatusCode < ResourceStatusCode.Critical)
                        {
                            resource.LogText = "Event Hub is Disabled: " + targetName + " ";
                            resource.StatusCode = ResourceStatusCode.Error;
                        }
                    }
                }
                
                

                resources.Add(resource);
            }

            return resources;

        }

        /// <summary>
        /// Returns true only when an event hub in the subscription and resource group has a name
        /// that matches targetName.
        /// </summary>
        private static bool EventHubExists(SubscriptionSettings subscription, LoggerContract loggerContract, List<EventHub> eventHubs, string resourceGroupName, string targetName,
            out EventHub eh)
        {
            eh = null;

            try
            {
                // The subscription id is matched case-sensitively and the resource group
                // case-insensitively, by lowering both sides.
                var eventHubsFinal = eventHubs.Where(e => e.Id.Contains(subscription.SubscriptionId) && e.Id.ToLower().Contains(resourceGroupName.ToLower())).ToList();

                eh = eventHubsFinal.FirstOrDefault(e => e.Name.Compare(targetName, true));

                if (eh == null)
                {
                    // On a miss the out value is a stub that carries only the target name, so it
                    // is not null.
                    eh = new EventHub { Name = targetName };
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                // Any exception, for example from a null Id, is logged with the logger's name and
                // counted as "not found". The caller then marks the logger Critical.
                _log.Error("There is a problem evaluating the target Event Hub entity for Event Hub Logger: '" + loggerContract.Name + "'", e);
                return false;
            }


        }

        private static bool IsEventHubEnabled(EventHub eventHub)
        {
            // Only an event hub whose status compares equal to "Active" counts as enabled;
            // IsEventHubEnabled reads Properties.Status directly.
            return eventHub.Properties.Status.Compare("Active", true);
        }

        internal static List<Resource> CreateApiCertificateResources(SubscriptionSettings subscription, ApiManagementService apiMgmtService, List<Certificate> apiCertificates, int applicationId)
        {
            var resources = new List<Resource>();

            foreach (var apiCertificate in apiCertificates.Where(c => c.Id.Contains(subscription.SubscriptionId) &&
                                                                      (c.Id.Contains(apiMgmtService.ResourceGroupName))
                                                                ))
            {

                // Uses the segment after the last '/', for example ".../certificates/my-cert"
                // gives "my-cert"; an Id with no '/' is used whole.
                var certificateName = apiCertificate.Id;

                if (apiCertificate.Id.Contains("/"))
                    certificateName = apiCertificate.Id.Substring(apiCertificate.Id.LastIndexOf("/") + 1);


                var resource = new Resource
                {
                    ApplicationId = applicationId,
                    CategoryId = 21, // Constants.ResourceCategoryId.SERVICE_API_MANAGEMENT_CERTIFICATE,
                    Name = certificateName,
                    StatusCode = ResourceStatusCode.OK,
                    LogText = string.Empty
                };


                // The three checks run in order and each later match overwrites the one before.
                // With WarningLimit 30 and ErrorLimit 7, a certificate expiring in 20 days ends as
                // Error. One expiring in 5 days matches both and ends as Critical with the
                // ErrorLimit text. One already past expiry ends as "Certificate has expired".
                if (DateTime.UtcNow.AddDays(subscription.Certificates.WarningLimit) > apiCertificate.Properties.ExpirationDate)
                {
                    resource.LogText = $"Certificate is about to expire according to current error threshold: {subscription.Certificates.WarningLimit}";
                    resource.StatusCode = ResourceStatusCode.Error;
                }
                // Any extra ErrorThresholdInDays configured
                if (DateTime.UtcNow.AddDays(subscription.Certificates.ErrorLimit) > apiCertificate.Properties.ExpirationDate)
                {
                    resource.LogText = $"Certificate is about to expire according to current error threshold: {subscription.Certificates.ErrorLimit}";
                    resource.StatusCode = ResourceStatusCode.Critical;
                }
                // Fail if expired
                if (apiCertificate.Properties.ExpirationDate < DateTime.UtcNow)
                {
                    resource.LogText = "Certificate has expired";
                    resource.StatusCode = ResourceStatusCode.Critical;
                }

                resources.Add(resource);
            }

            return resources;

        }


        internal static List<Resource> CreateApiNetworkStatusResources(SubscriptionSettings subscription, ApiManagementService apiMgmtService, List<NetworkStatusContractByLocation> ApiNetworkStatuses, int applicationId)
        {
            var resources = new List<Resource>();

            // A null or empty list gives an empty result instead of throwing.
            if (ApiNetworkStatuses != null && ApiNetworkStatuses.Count > 0)
            {
                // Unlike the other methods, this one matches the subscription, resource group and
                // service name as separate fields with Compare, not by substring tests on an Id.
                foreach (var apiMgmtNetworkStatus in ApiNetworkStatuses.Where(c => c.SubscriptionId.Compare(subscription.SubscriptionId) &&
                                                                         c.ResourceGroupName.Compare(apiMgmtService.ResourceGroupName) &&
                                                                         c.ServiceName.Compare(apiMgmtService.Name)))
                {
                    
                    // We can have multiple entries for network status by location depending on the number of different Dependencies the Service API have
                    foreach (var networkStatus in apiMgmtNetworkStatus.NetworkStatus.ConnectivityStatus)
                    {
                        
                        var resource = new Resource
                        {
                            ApplicationId = applicationId,
                            CategoryId = 26, // Constants.ResourceCategoryId.SERVICE_API_MANAGEMENT_CONNECTIVITY_STATUS,
                            Name = networkStatus.Name + " [" + networkStatus.ResourceType + "@" + apiMgmtNetworkStatus.Location + "]",
                            StatusCode = ResourceStatusCode.OK,
                            LogText = string.Empty
                        };


                        // Any status other than "success" is treated as Critical.
                        if (!networkStatus.Status.Compare("success", true))
                        {
                            resource.LogText = "The curent status is not operational. Status: " + networkStatus.Status + " ";
                            resource.StatusCode = ResourceStatusCode.Critical;
                        }

                        // Don't let the last update interval overwrite a CriticalError status
                        if (DateTime.UtcNow.AddMinutes(-20) > DateTime.Parse(networkStatus.LastUpdated) && resource.StatusCode != ResourceStatusCode.Critical)
                        {
                            resource.LogText = "The service seems to have lost network connectivity to the resource inside the Virtual Network";
                            resource.StatusCode = ResourceStatusCode.Error;
                        }

                        resources.Add(resource);
                    }
                }
            }

            return resources;

        }

        /// <summary>
        /// Expects an ID such as
        /// "/subscriptions/{sub}/resourceGroups/{rg}/providers/Microsoft.EventHub/namespaces/{ns}/eventhubs/{hub}".
        /// The leading '/' gives an empty first segment, so the split has 11 parts, with {rg} at
        /// index 4 and {hub} at index 10.
        /// </summary>
        internal static bool IsValidResourceId(string resourceId, out string resourceGroupName,
            out string eventHubName)
        {
            resourceGroupName = string.Empty;
            eventHubName = string.Empty;

            try
            {
                var splitted = resourceId.Split('/');

                // Only the count of segments is checked; the text of the fixed segments is not. On
                // this path both outputs stay empty.
                if (splitted.Length != 11)
                    return false;

                resourceGroupName = splitted[4];
                eventHubName = splitted[10];

                return true;
            }
            catch
            {
                // A null resourceId throws inside the try and is reported as invalid.
                return false;
            }

        }
    }
}
