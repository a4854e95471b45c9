/*
 * Builds a monitoring resource that reports the Dynamics CRM license status for one instance.
 * ConvertToResource creates a resource in the resources-in-use category with Normal status and
 * reads license information from the instance. It passes that information and the configured usage
 * limits to EvaluateStatus, which picks Error, Degraded, Normal or Unavailable along with the
 * matching log text. When no license information is present, the resource is marked Unavailable
 * and its log text is taken from any recorded license error.
 */
using System;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.DynamicsCRM.Models;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Data;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Helpers
{
    /// <summary>
    /// License helper methods.
    /// </summary>
    public static class LicenseInformationHelper
    {
        private const string NAME = "License";
        
        internal static Resource ConvertToResource(ref ExtendedServiceSettings _settings, DynamicsCRMObject crm)
        {
            // Starts as Normal with an empty description; both are replaced below depending on
            // whether license information was obtained.
            var resource = new Resource
            {
                Name = NAME,
                Description = "",
                CategoryId = DynamicsCRMCategories.ResourcesInUse,
                StatusCode = ResourceStatusCode.Normal,
                ApplicationId = crm.ApplicationId
            };

            //Adding information about Licences in Dynamics CRM.
            var license = new LicenseInformation(crm.DynamicsInstance);
            if (license != null)
            {
                resource.Description = "License Type : " + license.LicenseType;
                resource.StatusCode = EvaluateStatus(crm.LicenseUsage, license, out string logText);
                resource.LogText = logText;
            }
            else
            {
                resource.StatusCode = ResourceStatusCode.Unavailable;
                // A security exception that carries an inner exception produces a message naming
                // the instance and the inner message, pointing at the Organization Uri or
                // credentials; any other failure gets a generic message.
                if (crm.LicenseInformationError != null &&
                    crm.LicenseInformationError.Exception.GetType() ==
                    typeof(System.ServiceModel.Security.MessageSecurityException) &&
                    crm.LicenseInformationError.Exception.InnerException != null)
                {
                    resource.LogText = "The Monitor Agent could not logon and get license information from Dynamics CRM. Check the Organization Uri and credentials for instance with name '" +
                                    crm.Name + "'.\r\nError : '" + crm.LicenseInformationError.Exception.InnerException.Message +
                                    "', see diagnostic log for more information";
                }
                else
                {
                    resource.LogText =
                        "The Monitor Agent could not logon and get license information from Dynamics CRM, see diagnostic log for more information";
                }
            }

            return resource;
        }
        /// <summary>
        /// Compares license counts with the configured limits and returns Normal with empty log
        /// text when no limit is crossed or when the evaluation type is neither Used nor Free.
        /// </summary>
        internal static ResourceStatusCode EvaluateStatus(LicenseUsage licenseUsage, LicenseInformation licenseInformation, out string logText)
        {
            logText = "";
            var resourceStatusCode = ResourceStatusCode.Normal;

            if (licenseUsage != null)
            {
                if (licenseUsage.EvaluationType == LicenseEvaluationType.Used)
                {
                    // The comparisons are strict, so a count equal to a limit does not trigger it;
                    // with ErrorLimit 100 and WarningLimit 90, 95 used licenses give Degraded and
                    // 101 give Error.
                    if (licenseInformation.UsingCount > licenseUsage.ErrorLimit)
                    {
                        logText = $"Error the number of used licenses is above the threshold of {licenseUsage.ErrorLimit}";
                        resourceStatusCode = ResourceStatusCode.Error;
                    }
                    else if (licenseInformation.UsingCount > licenseUsage.WarningLimit)
                    {
                        logText = $"Warning the number of used licenses is above the threshold of {licenseUsage.WarningLimit}";
                        resourceStatusCode = ResourceStatusCode.Degraded;
                    }
                }

                if (licenseUsage.EvaluationType == LicenseEvaluationType.Free)
                {
                    // Free licenses are AvailableCount minus UsingCount; with 50 available, 45
                    // used, ErrorLimit 3 and WarningLimit 10, the 5 free licenses give Degraded,
                    // and 2 free would give Error.
                    if ((licenseInformation.AvailableCount - licenseInformation.UsingCount) < licenseUsage.ErrorLimit)
                    {
                        logText = $"Error the number of free licenses is below the threshold of {licenseUsage.ErrorLimit}";
                        resourceStatusCode = ResourceStatusCode.Error;
                    }
                    else
                    {
                        if ((licenseInformation.AvailableCount - licenseInformation.UsingCount) < licenseUsage.WarningLimit)
                        {
                            logText = $"Warning the number of free licenses is below the threshold of {licenseUsage.WarningLimit}";
                            resourceStatusCode = ResourceStatusCode.Degraded;
                        }
                    }
                }
            }
            else
            {
                // Without usage limits no evaluation is possible, so the status is Unavailable
                // rather than Normal.
                logText = "The settings for the Agent is not correct verify that the FreeLicenseLimit and UsedLicenseLimit are set";
                resourceStatusCode = ResourceStatusCode.Unavailable;
            }

            return resourceStatusCode;
        }
    }
}
