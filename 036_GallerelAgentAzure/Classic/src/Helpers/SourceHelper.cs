/*
 * Builds the Source snapshot the Azure agent reports. InitSource makes one with a fixed category
 * list and empty application and resource lists, and the Create methods turn Azure data and
 * SubscriptionSettings into Resource entries with a category id, a status code and a log text.
 * GetOrAddApplication finds or adds an application; the callers here name it after the
 * subscription display name, joined with a resource group by "/" where one applies. The
 * certificate, app registration, Key Vault and both container app methods add to source.Resources
 * themselves and return the application id they used last, or the one passed in when they added
 * nothing; the other Create methods return what they build. Further helpers format byte counts,
 * dates and pager links and test JSON text.
 */
using log4net;
using Microsoft.Graph.Models;
using Newtonsoft.Json.Linq;
using Gallerel.Agent.Azure.Models.Base;
using Gallerel.Agent.Azure.Models.Functions;
using SettingsModel = Gallerel.Agent.Azure.Models.SettingsModel;
using Gallerel.Agent.Azure.Models.Settings;
using Gallerel.Agent.Azure.Models.Settings.Abstracts;
using Gallerel.Agent.Azure.Models.ViewModels;
using Gallerel.Libraries.Azure.Models.ApiManagementServices;
using Gallerel.Libraries.Azure.Models.AppRegistrations;
using Gallerel.Libraries.Azure.Models.AppServices.Certificates;
using Certificate = Gallerel.Libraries.Azure.Models.AppServices.Certificates.Certificate;
using Gallerel.Libraries.Azure.Models.AppServices.Functions;
using Gallerel.Libraries.Azure.Models.AppServices.WebJobs;
using Gallerel.Libraries.Azure.Models.AppServices.WebSites;
using Gallerel.Libraries.Azure.Models.AppServices.WebSites.Config;
using Gallerel.Libraries.Azure.Models.ApplicationInsights.Components;
using Gallerel.Libraries.Azure.Models.ContainerApps;
using Gallerel.Libraries.Azure.Models.KeyVault;
using Gallerel.Libraries.Azure.Models.Subscriptions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Azure.Connections;
using Gallerel.Libraries.Contracts.DataContracts;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Gallerel.Agent.Azure.Helpers
{
    /// <summary>
    /// All members are static; the class only groups them.
    /// </summary>
    public class SourceHelper
    {
        /// <summary>
        /// One logger shared by all calls, used where a certificate or credential date cannot be
        /// evaluated.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger("Gallerel Monitoring Agent -(Azure)- SourceHelper");
        
        // Initialize Source Object with Categories
        internal static Source InitSource()
        {
            // Ids run from 1 to 30 but the list is not in id order, since 26 sits after 21; the
            // Create methods below set CategoryId to these numbers, so an id changed here must be
            // changed there too.
            var source = new Source
            {
                Categories = new List<Category>() { new Category() { CategoryId = 1, Description = string.Empty, Name = "Storage Account" },
                    new Category() { CategoryId = 2, Description = string.Empty, Name = "Web Job - Triggered" },
                    new Category() { CategoryId = 3, Description = string.Empty, Name = "Web Job - Continuous" },
                    new Category() { CategoryId = 4, Description = string.Empty, Name = "Storage - File Share"},
                    new Category() { CategoryId = 5, Description = string.Empty, Name = "Storage - Blob Container" },
                    new Category() { CategoryId = 6, Description = string.Empty, Name = "Storage - Queue" },
                    new Category() { CategoryId = 7, Description = string.Empty, Name = "Azure Subscription" },
                    new Category() { CategoryId = 8, Description = string.Empty, Name = "Resource Group" },
                    new Category() { CategoryId = 9, Description = string.Empty, Name = "Function" },
                    new Category() { CategoryId = 10, Description = string.Empty, Name = "Function - Failed Execution" },
                    new Category() { CategoryId = 11, Description = string.Empty, Name = "Web Site - Web App" },
                    new Category() { CategoryId = 12, Description = string.Empty, Name = "Web Site - Function App" },
                    new Category() { CategoryId = 13, Description = string.Empty, Name = "Event Grid Topic" },
                    new Category() { CategoryId = 14, Description = string.Empty, Name = "Event Grid Topic Subscription" },
                    new Category() { CategoryId = 15, Description = string.Empty, Name = "Event Hub" },
                    new Category() { CategoryId = 16, Description = string.Empty, Name = "Event Hub - Namespace" },
                    new Category() { CategoryId = 17, Description = string.Empty, Name = "Application Insights" },
                    new Category() { CategoryId = 18, Description = string.Empty, Name = "API Management Service" },
                    new Category() { CategoryId = 19, Description = string.Empty, Name = "API Management Service - API" },
                    new Category() { CategoryId = 20, Description = string.Empty, Name = "API Management Service - Logger" },
                    new Category() { CategoryId = 21, Description = string.Empty, Name = "API Management Service - Certificate" },
                    new Category() { CategoryId = 26, Description = string.Empty, Name = "API Management Service - Network Status" },
                    new Category() { CategoryId = 22, Description = string.Empty, Name = "Certificate" },
                    new Category() { CategoryId = 23, Description = string.Empty, Name = "Data Factory"},
                    new Category() { CategoryId = 24, Description = string.Empty, Name = "Data Factory Pipeline" },
                    new Category() { CategoryId = 25, Description = string.Empty, Name = "Data Factory Pipeline - Failed Run" },
                    new Category() { CategoryId = 27, Description = string.Empty, Name = "App Registration"},
                    new Category() { CategoryId = 28, Description = string.Empty, Name = "Key Vault"},
                    new Category() { CategoryId = 29, Description = string.Empty, Name = "Container App"},
                    new Category() { CategoryId = 30, Description = string.Empty, Name = "Container App - Environment"} },
                Applications = new List<Gallerel.Libraries.Contracts.DataContracts.Application>(),
                Resources = new List<Resource>()
            };
            // Applications and Resources start empty, and GetOrAddApplication derives new ids from
            // the Applications count, so a fresh source hands out ids from 1.
            return source;
        }

        
        /// <summary>
        /// Each step is a power of 1024 and the value is rounded to one decimal with Math.Round's
        /// default rounding to even; for example 1536 gives "1.5 KB", 500 gives "500 bytes", and
        /// 1048575 stays below the MB limit yet rounds to "1024 KB". Numbers are formatted with the
        /// current culture.
        /// </summary>
        internal static string ConvertBytesToHigher(double bytes)
        {
            if (bytes < 1024)
                return string.Format("{0} bytes", bytes);
            if (bytes < 1048576)
                return string.Format("{0} KB", Math.Round(bytes / 1024, 1));
            if (bytes < 1073741824)
                return string.Format("{0} MB", Math.Round(bytes / 1048576, 1));
            if (bytes < 1099511627776)
                return string.Format("{0} GB", Math.Round(bytes / 1073741824, 1));

            // Everything from 1 TB upward stays in TB, so 2 PB shows as "2048 TB".
            return string.Format("{0} TB", Math.Round(bytes / 1099511627776, 1));
        }

        internal static string GetFormattedDateTime(SettingsModel settingsModel, DateTime dateTime, bool includeTitle = true)
        {
            // Kept when the CultureInfo constructor throws, for example on a null name, since the
            // catch discards the exception.
            var culture = CultureInfo.CurrentCulture;
            try
            {
                culture = new CultureInfo(settingsModel.CultureInfo);
            }
            catch (Exception)
            {
            }

            // Formatting with the culture's DateTimeFormatInfo uses its general pattern, short
            // date followed by long time.
            return $"{dateTime.ToString(culture.DateTimeFormat)}";
        }
                

        /// <summary>
        /// Builds pager links around the current page: a previous arrow, page 1, an optional ".."
        /// gap, up to ten pages before and after the current one, another optional gap, the last
        /// page and a next arrow. Gaps use PageNumber -1 with the "disabled" class, and the current
        /// page gets "active". For page 15 of 40 the result is « (14), 1, .., 5 to 15, 16 to 25,
        /// .., 40, » (16).
        /// </summary>
        internal static List<Page> PageGeneration(int page, int numberOfPages)
        {
            List<Page> pages = new List<Page>
            {
                new Page { PageNumber = page - 1, DisplayName = "«", ActiveClass = 1 == page ? "disabled" : string.Empty },
                new Page { PageNumber = 1, DisplayName = "1", ActiveClass = 1 == page ? "active" : string.Empty }
            };

            // Before
            var before = page - 10;
            // The window spans ten pages on each side of the current page; before and after are
            // its ends and may fall outside 1 to numberOfPages.
            var after = page + 10;
            // The leading gap is shown only when at least one page lies between 1 and the window
            // start, that is when before is 3 or more.
            if (before > 2)
            {
                pages.Add(new Page { PageNumber = -1, DisplayName = "..", ActiveClass = "disabled" });
            }

            // When the window starts at or below 1, every page from 2 to the current one is
            // listed.
            if (before <= 0)
            {
                for (var cnt = 2; cnt <= page; cnt++)
                {
                    pages.Add(new Page { PageNumber = cnt, DisplayName = cnt.ToString(), ActiveClass = cnt == page ? "active" : string.Empty });
                }
            }
            else
            {
                // Starting at 2 when before is 1 keeps page 1 from being listed twice.
                for (var cnt = before == 1 ? 2 : before; cnt <= page; cnt++)
                {
                    // The last page is skipped here and added by the last-page step below, so it
                    // appears once and gets its active state there.
                    if (cnt == numberOfPages)
                        continue;

                    pages.Add(new Page { PageNumber = cnt, DisplayName = cnt.ToString(), ActiveClass = cnt == page ? "active" : string.Empty });
                }
            }

            //After
            if (page != numberOfPages)
            {
                // When the window reaches the end, pages run up to one short of the last page,
                // which the last-page step adds.
                if (after >= numberOfPages)
                {
                    for (var cnt = page + 1; cnt < numberOfPages; cnt++)
                    {
                        pages.Add(new Page { PageNumber = cnt, DisplayName = cnt.ToString(), ActiveClass = cnt == page ? "active" : string.Empty });
                    }
                }
                else
                {
                    for (var cnt = page + 1; cnt <= after; cnt++)
                    {
                        pages.Add(new Page { PageNumber = cnt, DisplayName = cnt.ToString(), ActiveClass = cnt == page ? "active" : string.Empty });
                    }
                }
            }

            // The trailing gap appears only when at least one page lies between the window end and
            // the last page.
            if (after < (numberOfPages - 1))
            {
                pages.Add(new Page { PageNumber = -1, DisplayName = "..", ActiveClass = "disabled" });
            }

            //Last
            if (numberOfPages > 1)
                if (pages.FirstOrDefault(p => p.PageNumber == numberOfPages) == null)
                    pages.Add(new Page { PageNumber = numberOfPages, DisplayName = numberOfPages.ToString(), ActiveClass = page == numberOfPages ? "active" : string.Empty });


            //Next
            pages.Add(new Page { PageNumber = page + 1, DisplayName = "»", ActiveClass = numberOfPages == page || numberOfPages == 0 ? "disabled" : string.Empty });

            // For page 1 of 1 the list is « (0, disabled), 1 (active), » (2, disabled); the arrows
            // keep their page numbers even when disabled.
            return pages;
        }

        /// <summary>
        /// Only text wrapped in braces or brackets after trimming is parsed, so a JSON scalar such
        /// as 42 or "text" returns false; a parse error from JToken.Parse also gives false.
        /// </summary>
        internal static bool IsValidJson(string strInput)
        {
            if (string.IsNullOrWhiteSpace(strInput)) 
                return false;

            strInput = strInput.Trim();
            if ((strInput.StartsWith("{") && strInput.EndsWith("}")) || //For object
                (strInput.StartsWith("[") && strInput.EndsWith("]")))
            {
                try
                {
                    JToken.Parse(strInput);
                    return true;
                }
                catch 
                {
                    return false;
                }
            }

            return false;
        }


        /// <summary>
        /// Each ref value is replaced only when the logger's credentials hold the matching key,
        /// "name" or "connectionString"; otherwise the caller's values stay as they were, as they
        /// also do when Properties is null.
        /// </summary>
        internal static void GetEventhubCredentialFromLogger(LoggerContract loggerContract, ref string credentialName, ref string credentialConnString)
        {
            if (loggerContract.Properties != null)
            {
                if (loggerContract.Properties.Credentials.TryGetValue("name", out string nameValue))
                {
                    credentialName = nameValue;
                }
                if (loggerContract.Properties.Credentials.TryGetValue("connectionString", out string credentialValue))
                {
                    credentialConnString = credentialValue;
                }
            }
        }

        /// <summary>
        /// The name is firstPart, or firstPart/secondPart, or firstPart/secondPart/thirdPart;
        /// thirdPart counts only when secondPart is set, so ("Prod", null, "x") gives "Prod". A new
        /// application gets Count + 1, so with three applications the new id is 4.
        /// </summary>
        internal static int GetOrAddApplication(Source source, string firstPart, string secondPart = null, string thirdPart = null)
        {
            var newApplicationName = firstPart;

            if (!string.IsNullOrEmpty(secondPart))
            {
                newApplicationName = $"{firstPart}/{secondPart}";
                if (!string.IsNullOrEmpty(thirdPart))
                {
                    newApplicationName = $"{firstPart}/{secondPart}/{thirdPart}"; ;
                }
            }
            // Existing names are looked up first, so repeated calls with the same parts return the
            // same id.
            var application = source.Applications.FirstOrDefault(app => app.Name.Compare(newApplicationName, true));
            if (application == null)
            {
                //Add entry
                application = new Gallerel.Libraries.Contracts.DataContracts.Application
                {
                    ApplicationId = source.Applications.Count + 1, //Current max for existing Consumers has to be logged, but this ensure uniqueness within this polling request!
                                                                   //This is ok, since each polling is made by unique Name.
                    Name = newApplicationName,
                    Description = string.Empty
                };

                // Adding to the list raises the count, so the next new name gets the next id.
                source.Applications.Add(application);
            }

            return application.ApplicationId;
        }

        /// <summary>
        /// A missing SubscriptionName is filled from DisplayName on the settings object itself, so
        /// later readers of this subscription see the filled name.
        /// </summary>
        internal static Resource CreateSubscriptionResource(int applicationId, SubscriptionSettings subscription)
        {
            if (string.IsNullOrEmpty(subscription.SubscriptionName))
            {
                subscription.SubscriptionName = subscription.DisplayName;
            }

            var resource = new Resource
            {
                ApplicationId = applicationId,
                CategoryId = 7, // Azure Subscription
                Name = subscription.SubscriptionName,
                StatusCode = ResourceStatusCode.OK,
                LogText = string.Empty,
                Description = subscription.Description
            };

            // A lookup failure outranks the subscription state: with an Exception set the status
            // is Unknown even for a disabled subscription, while a Disabled state alone gives
            // Offline.
            if (subscription.Exception != null)
            {
                resource.StatusCode = ResourceStatusCode.Unknown;
                resource.LogText = $"Failed to get subscription details for: {subscription.DisplayName}(Subscription Id: {subscription.SubscriptionId}). Message: {subscription.Exception.Message} ";
            }
            else if (subscription.State.Compare("Disabled", true))
            {
                resource.StatusCode = ResourceStatusCode.Offline;
                resource.LogText = "Subscription is Disabled";
            }

            return resource;
        }

        /// <summary>
        /// The group counts as found when an Azure group whose Id contains the subscription id has
        /// a name matching rg.Name; otherwise the status is Unknown and the log names the client id
        /// the agent used.
        /// </summary>
        internal static Resource CreateResourceGroupResource(List<ResourceGroup> resourceGroupsInAzure, int applicationId, SubscriptionSettings subscription, ResourceGroupSettings rg)
        {
            //Create Resource Group Resource
            var resource = new Resource
            {
                ApplicationId = applicationId,
                CategoryId = 8, // Resource Group
                Name = rg.Name,
                StatusCode = ResourceStatusCode.OK,
                LogText = string.Empty
            };

            var rgConfigurationExistsInAzure = resourceGroupsInAzure.Where(r => r.Id.Contains(subscription.SubscriptionId)).ToList().Any(rgInAzure => rgInAzure.Name.Compare(rg.Name, true));
            if (!rgConfigurationExistsInAzure)
            {
                resource.StatusCode = ResourceStatusCode.Unknown;
                resource.LogText = $"Resource group does not exist in Azure, or it is not accessible using client '{subscription.ClientId}'";
            }

            return resource;
        }

        /// <summary>
        /// The Kind decides the category; a kind containing neither "functionapp" nor "app" leaves
        /// CategoryId unset and the status OK.
        /// </summary>
        internal static Resource CreateWebSiteResource(List<Component> applicationInsights, List<AppSettings> _componentAppSettings, int applicationId, SubscriptionSettings subscription, WebSite webSite)
        {
            var resource = new Resource
            {
                ApplicationId = applicationId,
                Name = webSite.Name,
                StatusCode = ResourceStatusCode.OK,
                LogText = string.Empty
            };

            // "functionapp" is tested first because it also contains "app" and would otherwise be
            // classed as a web app.
            if (webSite.Kind.Contains("functionapp"))
            {


                ///*****FUNCTION******/
                resource.CategoryId = 12; // Web Site - Function App
                // For function apps the first failing check wins: not running gives Offline,
                // function monitoring switched off gives Unavailable, and only after that are the
                // app settings checked.
                if (webSite.Properties.State != "Running")
                {
                    resource.StatusCode = ResourceStatusCode.Offline;
                    resource.LogText = $"The site is not in the running state. Current state is: {webSite.Properties.State} ";
                }
                else if (!subscription.Functions.Enabled)
                {
                    resource.StatusCode = ResourceStatusCode.Unavailable;
                    resource.LogText = "Azure function monitoring is disabled in this subscription configuration";
                }
                else if (subscription.Functions.AzureMonitoringIsEnabled == true)
                {
                    // With monitoring enabled, the site's app settings are found by an Id
                    // containing the site id; no such entry, or no Application Insights
                    // instrumentation key in it, gives Unavailable.
                    AppSettings appSettings = null;
                    if (_componentAppSettings != null)
                    {
                        appSettings = _componentAppSettings.FirstOrDefault(c => c.Id.Contains(webSite.Id));
                    }
                    if (appSettings == null)
                    {
                        resource.StatusCode = ResourceStatusCode.Unavailable;
                        resource.LogText = "There is a problem to get the configuration for this web site, please review access rights";
                    }
                    else
                    {
                        // User has enabled REAL monitoring of Azure Function
                        if (string.IsNullOrEmpty(appSettings.APPINSIGHTS_INSTRUMENTATIONKEY))
                        {
                            resource.StatusCode = ResourceStatusCode.Unavailable;
                            resource.LogText = "The site does not seem to have Application Insights enabled. Azure function monitoring is currently limited";
                        }
                    }
                }
            }
            else if (webSite.Kind.Contains("app"))
            {
                /*****WEBSITE******/
                resource.CategoryId = 11; // Web Site - Web App
                // Web apps are judged only by their running state.
                if (webSite.Properties.State != "Running")
                {
                    resource.StatusCode = ResourceStatusCode.Offline;
                    resource.LogText = $"The site is not in the running state. Current state is: {webSite.Properties.State} ";
                }
            }

            return resource;

        }


        /// <summary>
        /// Returns the function resource (category 9) and, when function monitoring is enabled, a
        /// failed-execution resource (category 10) with the same name.
        /// </summary>
        internal static List<Resource> CreateFunctionResources(List<FunctionHistoryMetric> functionHistoryMetrics, int applicationId, SubscriptionSettings subscription, string resourceGroupName, Function function)
        {
            var results = new List<Resource>();

            // Applcation Insights for Azure Functions Evaluation
            var statusCode = ResourceStatusCode.OK;
            // These locals seed the function resource with OK and an empty text; the
            // failed-execution resource takes only the status.
            string logText = string.Empty;

            //Function Resource
            var resource = new Resource
            {
                ApplicationId = applicationId,
                CategoryId = 9, // Function
                Name = function.Properties.Name,
                StatusCode = statusCode,
                LogText = logText
            };

            //Disabled?
            if (function.Properties.IsDisabled)
            {
                // Disabled sets Offline, but an execution threshold below can still replace this
                // state and text.
                resource.LogText = "Disabled";
                resource.StatusCode = ResourceStatusCode.Offline;
            }

            results.Add(resource);

            //Do we need to check for Function Exceptions?
            if (subscription.Functions.AzureMonitoringIsEnabled == true)
            {
                // Starts OK with the "no problems" text; without a matching metric both resources
                // keep what they already have.
                Resource functionExecutionResource = new Resource
                {
                    ApplicationId = applicationId,
                    CategoryId = 10, // Function - Failed Execution
                    Name = function.Properties.Name,
                    StatusCode = statusCode,
                    LogText = "There are no problems within the monitoring lookback period"
                };

                //Find Function execution info
                var functionHistoryMetric = functionHistoryMetrics.FirstOrDefault(fm =>
                    fm.SubscriptionId.Compare(subscription.SubscriptionId) &&
                    fm.ResourceGroupName.Compare(resourceGroupName, true) &&
                    fm.WebSiteName.Compare(function.SiteName, true) &&
                    fm.FunctionName.Compare(function.Properties.Name, true));

                // Thresholds come from the first specific entry for the same function, group and
                // site that does not use global thresholds; otherwise the subscription's Functions
                // settings serve as the thresholds.
                ExecutionAndDurationSettings functionExecutionSpecificSettings = subscription.Functions.SpecificFunctions.FirstOrDefault(f => { return !f.UseGlobalThresholds && f.Name.Compare(function.Properties.Name, true) && f.ResourceGroupName.Compare(resourceGroupName, true) && f.WebSite.Compare(function.SiteName, true); });

                if (functionExecutionSpecificSettings == null)
                {
                    functionExecutionSpecificSettings = subscription.Functions;
                }

                if (functionHistoryMetric != null)
                {
                    // Failed executions mark only the failed-execution resource; the count and
                    // duration checks below mark the function resource itself.
                    if (functionHistoryMetric.FailedCount > 0)
                    {
                        functionExecutionResource.StatusCode = ResourceStatusCode.Offline;
                        functionExecutionResource.LogText = "One or more failed executions exist within the monitoring lookback period";
                    }

                    // A threshold of -1 switches its check off, and only the first matching check
                    // applies, in the order too many (error, then warning), too few, then too
                    // long. For example with MaxExecutionCountError 100, MaxExecutionCountWarning
                    // 50 and 70 executions, the function becomes Unavailable with "Too many
                    // executions".
                    if (functionExecutionSpecificSettings.MaxExecutionCountError > -1 && functionHistoryMetric.ExecutionCount > functionExecutionSpecificSettings.MaxExecutionCountError)
                    {
                        resource.StatusCode = ResourceStatusCode.Offline;
                        resource.LogText = "Too many executions exist within the monitoring lookback period";
                    }
                    else if (functionExecutionSpecificSettings.MaxExecutionCountWarning > -1 && functionHistoryMetric.ExecutionCount > functionExecutionSpecificSettings.MaxExecutionCountWarning)
                    {
                        resource.StatusCode = ResourceStatusCode.Unavailable;
                        resource.LogText = "Too many executions exist within the monitoring lookback period";
                    }
                    else if (functionExecutionSpecificSettings.MinExecutionCountError > -1 && functionHistoryMetric.ExecutionCount < functionExecutionSpecificSettings.MinExecutionCountError)
                    {
                        resource.StatusCode = ResourceStatusCode.Offline;
                        resource.LogText = "Too few executions exist within the monitoring lookback period";
                    }
                    else if (functionExecutionSpecificSettings.MinExecutionCountWarning > -1 && functionHistoryMetric.ExecutionCount < functionExecutionSpecificSettings.MinExecutionCountWarning)
                    {
                        resource.StatusCode = ResourceStatusCode.Unavailable;
                        resource.LogText = "Too few executions exist within the monitoring lookback period";
                    }
                    else if (functionExecutionSpecificSettings.DurationError > -1 && functionHistoryMetric.MaxDuration > functionExecutionSpecificSettings.DurationError)
                    {
                        resource.StatusCode = ResourceStatusCode.Offline;
                        resource.LogText = "One or more executions took too long time to execute within the monitoring lookback period";
                    }
                    else if (functionExecutionSpecificSettings.DurationWarning > -1 && functionHistoryMetric.MaxDuration > functionExecutionSpecificSettings.DurationWarning)
                    {
                        resource.StatusCode = ResourceStatusCode.Unavailable;
                        resource.LogText = "One or more executions took too long time to execute within the monitoring lookback period";
                    }
                }

                // Added even when no metric was found, so a monitored function always yields two
                // resources.
                results.Add(functionExecutionResource);
            }

            return results;
        }


        /// <summary>
        /// Each certificate whose Id contains the subscription id becomes a category 22 resource
        /// under the application "&lt;display name&gt;/&lt;resource group&gt;". The returned id is
        /// that of the last certificate's application, or the one passed in when no certificate was
        /// added.
        /// </summary>
        internal static int CreateCertificateResource(List<Certificate> certificates, Source source, int applicationId, SubscriptionSettings subscription)
        {
            // With certificate monitoring off, nothing is added and the input id comes back
            // unchanged.
            if (subscription.Certificates.Enabled)
            {
                // Contains is a substring test of the certificate's resource id against the
                // subscription id.
                List<Certificate> subscriptionCertificates = certificates.Where(c => c.Id.Contains(subscription.SubscriptionId)).ToList();
                if (subscriptionCertificates.Count > 0)
                {
                    foreach (var certificate in subscriptionCertificates)
                    {
                        // Add Entry for RG
                        applicationId = GetOrAddApplication(source, subscription.DisplayName, certificate.ResourceGroupName);

                        Resource resource = new Resource
                        {
                            ApplicationId = applicationId,
                            CategoryId = 22, // Certificate
                            Name = certificate.Name,
                            StatusCode = ResourceStatusCode.OK,
                            LogText = string.Empty
                        };

                        if (certificate.Properties != null)
                        {
                            // A MinValue expiration date counts as not set: it is only logged and
                            // the certificate stays OK.
                            if (certificate.Properties.ExpirationDate != DateTime.MinValue)
                            {
                                if (DateTime.UtcNow > certificate.Properties.ExpirationDate)
                                {
                                    resource.StatusCode = ResourceStatusCode.Offline;
                                    resource.LogText = "The Certificate has expired";
                                }
                                else
                                {
                                    // The warning test runs first and the error test second, so
                                    // the tighter error limit overrides it: with WarningLimit 30,
                                    // ErrorLimit 7 and 5 days left the result is Offline "less
                                    // than 7 days", while 20 days left gives Unavailable.
                                    if (DateTime.UtcNow.AddDays(subscription.Certificates.WarningLimit) > certificate.Properties.ExpirationDate)
                                    {
                                        resource.StatusCode = ResourceStatusCode.Unavailable;
                                        resource.LogText = $"The Certificate expires in less than {subscription.Certificates.WarningLimit} days";
                                    }
                                    if (DateTime.UtcNow.AddDays(subscription.Certificates.ErrorLimit) > certificate.Properties.ExpirationDate)
                                    {
                                        resource.StatusCode = ResourceStatusCode.Offline;
                                        resource.LogText = $"The Certificate expires in less than {subscription.Certificates.ErrorLimit} days";
                                    }
                                }
                            }
                            else
                            {
                                _log.Info($"Certificate Expiration Date for {certificate.Name} is {certificate.Properties.ExpirationDate}");

                            }
                        }
                        else
                        {
                            // Without properties nothing is evaluated and the resource is still
                            // added as OK.
                            _log.Warn($"Certificate properties are null. The certificate expiration date will not be evaluated for {certificate.Name}");
                        }

                        source.Resources.Add(resource);
                    }

                }
            }

            return applicationId;
        }

        /// <summary>
        /// Every app registration whose TenantId contains the subscription's tenant id becomes a
        /// category 27 resource under the application named after the subscription alone. Each
        /// starts Unavailable with a text listing what is missing, and client secrets, federated
        /// credentials, API scopes, certificates and assigned permissions can each move it to
        /// another state. When none match and InsufficientPrivileges is set, one "N/A" resource
        /// with status Unknown records that instead.
        /// </summary>
        internal static int CreateAppRegistrationResources(List<AppRegistration> appRegistrations, List<AppRegistrationCertificateList> certificates, Source source, int applicationId, SubscriptionSettings subscription)
        {
            if (subscription.AppRegistration.Enabled)
            {
                List<AppRegistration> tenantAppRegs = appRegistrations.Where(c => c.TenantId.Contains(subscription.TenantId)).ToList();
                if (tenantAppRegs.Count > 0)
                {
                    applicationId = GetOrAddApplication(source, subscription.DisplayName);
                    // Resources are collected here and added together after the loop.
                    var resources = new List<Resource>();

                    foreach (var appReg in tenantAppRegs)
                    {
                        if (appReg.Properties != null)
                        {
                            // This default LogText is matched later, by the word "Certificates"
                            // and by its exact text, so editing it changes those checks.
                            Resource resource = new Resource
                            {
                                ApplicationId = applicationId,
                                CategoryId = 27, // App Regs
                                Name = appReg.Name,
                                StatusCode = ResourceStatusCode.Unavailable,
                                LogText = "This App Registration has no client secrets, no federations, no API scopes, no Certificates or no configured API permissions"
                            };

                            // Check expiration date on App Registration
                            if (appReg.Properties.PasswordCredentials.Count > 0)
                            {
                                // Having client secrets starts the registration at OK; each
                                // secret's end date can then lower it.
                                resource.StatusCode = ResourceStatusCode.OK;
                                resource.LogText = string.Empty;

#pragma warning disable CS8629 // Nullable value type may be null.
                                foreach (var pass in appReg.Properties.PasswordCredentials)
                                {
                                    // A credential whose end date is null or MinValue is only
                                    // logged.
                                    if (pass.EndDateTime != null && pass.EndDateTime != DateTimeOffset.MinValue)
                                    {
                                        // An expired secret sets Offline and stops the loop, so
                                        // its text replaces any earlier warning.
                                        if (DateTimeOffset.UtcNow > pass.EndDateTime)
                                        {
                                            resource.StatusCode = ResourceStatusCode.Offline;
                                            resource.LogText = "One or more App Registration credentials have expired";
                                            break;
                                        }
                                        else
                                        {
                                            // Once Offline, later secrets cannot lower it to
                                            // Unavailable, and the error limit is tested before
                                            // the warning limit. For example with ErrorLimit 7 and
                                            // WarningLimit 30, a secret ending in 20 days gives
                                            // Unavailable, and a later one ending in 3 days gives
                                            // Offline.
                                            if (resource.StatusCode != ResourceStatusCode.Offline)
                                            {
                                                if (DateTime.UtcNow.AddDays(subscription.AppRegistration.ErrorLimit) > pass.EndDateTime)
                                                {
                                                    resource.StatusCode = ResourceStatusCode.Offline;
                                                    resource.LogText = $"One or more App Registration credentials expire in less than {subscription.AppRegistration.ErrorLimit} days.";
                                                }
                                                else if (DateTime.UtcNow.AddDays(subscription.AppRegistration.WarningLimit) > pass.EndDateTime)
                                                {
                                                    resource.StatusCode = ResourceStatusCode.Unavailable;
                                                    resource.LogText = $"One or more App Registration credentials expire in less than {subscription.AppRegistration.WarningLimit} days.";
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        _log.Info($"App Registration Expiration Date for {pass.DisplayName} is {pass.EndDateTime}");
                                    }
                                }
#pragma warning restore CS8629 // Nullable value type may be null.
                            }
                            else if (appReg.Properties.PasswordCredentials.Count == 0 && appReg.FederatedIdentityCredentials != null && appReg.FederatedIdentityCredentials.Count > 0)
                            {
                                // Reached only without client secrets; federated credentials alone
                                // count as OK.
                                resource.LogText = "This App Registration has no client secrets, but has federated identity credentials";
                                resource.StatusCode = ResourceStatusCode.OK;
                            }
                            else if (appReg.Api != null && appReg.Api.Oauth2PermissionScopes != null && appReg.Api.Oauth2PermissionScopes.Count > 0)
                            {
                                // Without secrets or federation, the API permission scopes decide:
                                // all disabled gives Offline, any enabled gives OK.
                                if (!appReg.Api.Oauth2PermissionScopes.Any(t => t.IsEnabled.Value))
                                {
                                    resource.StatusCode = ResourceStatusCode.Offline;
                                    resource.LogText = "This App Registration has no client secrets, is not federated and all API permission scopes are disabled";
                                }
                                else
                                {
                                    resource.StatusCode = ResourceStatusCode.OK;
                                    resource.LogText = "This App Registration has no client secrets, is not federated and at least one API permission scope is enabled";
                                }
                            }

                            // Certificate lists are matched to the registration by exact Id.
                            if (certificates != null && certificates.Count > 0)
                            {
                                var appRegCert = certificates.FirstOrDefault(c => c.Id == appReg.Id);

                                if (appRegCert != null)
                                {
                                    // Only the untouched default text contains "Certificates", so
                                    // a registration whose only credentials are certificates moves
                                    // from Unavailable to OK with its certificate count.
                                    if (resource.StatusCode == ResourceStatusCode.Unavailable && resource.LogText.Contains("Certificates"))
                                    {
                                        resource.StatusCode = ResourceStatusCode.OK;
                                        resource.LogText = $"This App Registration has {appRegCert.KeyCredentials.Count} certificates";
                                    }
                                    // Certificate messages are appended on new lines; an expired
                                    // certificate, or one inside the error limit, sets Offline and
                                    // stops the loop.
                                    foreach (KeyCredential cert in appRegCert.KeyCredentials)
                                    {
                                        if (DateTimeOffset.UtcNow > cert.EndDateTime)
                                        {
                                            resource.LogText = resource.LogText + "\r\nOne or more certificates has expired";
                                            resource.StatusCode = ResourceStatusCode.Offline;
                                            break;
                                        }
                                        else
                                        {
                                            if (DateTime.UtcNow.AddDays(subscription.AppRegistration.CertificateThresholds.ErrorLimit) > cert.EndDateTime)
                                            {
                                                resource.LogText = resource.LogText + $"\r\nOne or more certificates are about to expire according to the Error Monitoring threshold '{subscription.AppRegistration.CertificateThresholds.ErrorLimit}' days ";
                                                resource.StatusCode = ResourceStatusCode.Offline;
                                                break;
                                            }
                                            else
                                            {
                                                if (DateTime.UtcNow.AddDays(subscription.AppRegistration.CertificateThresholds.WarningLimit) > cert.EndDateTime)
                                                {
                                                    // A warning raises the status to Unavailable only
                                                    // when the current code's underlying value is lower,
                                                    // and the warning text is appended once for each
                                                    // such certificate.
                                                    if (resource.StatusCode < ResourceStatusCode.Unavailable)
                                                    {
                                                        resource.StatusCode = ResourceStatusCode.Unavailable;
                                                    }
                                                    resource.LogText = resource.LogText + $"\r\nOne or more certificates are about to expire according to the Warning Monitoring threshold '{subscription.AppRegistration.CertificateThresholds.WarningLimit}' days ";
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Do not display a warning if all is perfectly fine. Limitation of Graph API. Must use roles to do that logic. 
                            //Until then the warning can be hidden to reduce noise in the event log
                            if (resource.StatusCode == ResourceStatusCode.Unavailable && (resource.LogText == "This App Registration has no client secrets, no federations, no API scopes, no Certificates or no configured API permissions" && appReg.AssignedPermissions.Count > 0))
                            {
                                // When the default text survived every check and the registration
                                // has assigned permissions, the permissions phrase is cut and the
                                // status set to OK, leaving "This App Registration has no client
                                // secrets, no federations, no API scopes, no Certificates".
                                resource.LogText = resource.LogText.Replace(" or no configured API permissions", string.Empty);
                                resource.StatusCode = ResourceStatusCode.OK;
                            }

                            resources.Add(resource);
                        }
                        else
                        {
                            // A registration without properties is logged and gets no resource.
                            _log.Warn($"AppRegistration properties are null. The expiration date will not be evaluated for {appReg.Name}");
                        }
                    }
                    source.Resources.AddRange(resources);

                }
                else
                {
                    //Do we have access rights to view AppRegs?

                    //Add current state if "insufficient privileges occured"

                    if (subscription.AppRegistration.InsufficientPrivileges)
                    {
                        // The placeholder is added only when InsufficientPrivileges is set;
                        // otherwise a tenant without registrations adds nothing.
                        applicationId = GetOrAddApplication(source, subscription.DisplayName);

                        var resource = new Resource
                        {
                            ApplicationId = applicationId,
                            CategoryId = 27, // App Regs
                            Name = "N/A",
                            StatusCode = ResourceStatusCode.Unknown,
                            LogText = "The App Registration in use has insufficient privileges to read information about App Registrations. Please contact the System Administrator to resolve this issue"
                        };

                        source.Resources.Add(resource);
                    }
                }
            }

            // Returns the subscription's application id when registrations were found or the
            // placeholder added, else the id passed in.
            return applicationId;
        }

        /// <summary>
        /// Each Key Vault of the subscription that holds keys or secrets becomes a category 28
        /// resource under "&lt;display name&gt;/&lt;resource group&gt;"; vaults with neither are
        /// skipped. The key and secret states come from GetResourceState, and the returned id is
        /// that of the last added vault's application, or the input id.
        /// </summary>
        internal static int CreateKeyVaultResources(List<KeyVaultResourceDto> keyVaults, Source source, int applicationId, SubscriptionSettings subscription)
        {
            if (subscription.KeyVault.Enabled)
            {
                var subscriptionResources = keyVaults.Where(c => c.SubscriptionId.Compare(subscription.SubscriptionId, true)).ToList();
                if (subscriptionResources.Count > 0)
                {
                    foreach (var item in subscriptionResources)
                    {
                        var keys = item.Keys != null && item.Keys.Count > 0;
                        var secrets = item.Secrets != null && item.Secrets.Count > 0;

                        Resource resource = null;
                        // When the vault has neither keys nor secrets, resource stays null and
                        // both branches below are skipped.
                        if ((keys || secrets))
                        {
                            // Add Entry for RG
                            applicationId = GetOrAddApplication(source, subscription.DisplayName, item.ResourceGroupName);

                            resource = new Resource
                            {
                                ApplicationId = applicationId,
                                CategoryId = 28, // Key Vault
                                Name = item.Name,
                                StatusCode = ResourceStatusCode.OK,
                                LogText = string.Empty
                            };

                            source.Resources.Add(resource);
                        }

                        if (keys)
                        {
                            // The keys' state sets the text and status first.
                            var result = GetResourceState(item.Keys.Select(i => (KeyVaultKeySecretBase)i).ToList(), "Key");

                            resource.LogText = result.LogText;
                            resource.StatusCode = result.StatusCode;


                        }

                        if (secrets)
                        {
                            var result = GetResourceState(item.Secrets.Select(i => (KeyVaultKeySecretBase)i).ToList(), "Secret");

                            // Secret text follows any key text after a newline, and the status
                            // with the larger underlying value of the two codes is kept.
                            if (!string.IsNullOrEmpty(resource.LogText))
                            {
                                resource.LogText = resource.LogText + "\n";
                            }

                            resource.LogText = resource.LogText + result.LogText;

                            resource.StatusCode = (ResourceStatusCode)Math.Max((int)resource.StatusCode, ((int)result.StatusCode));
                        }
                    }
                }
            }

            (string LogText, ResourceStatusCode StatusCode) GetResourceState(List<KeyVaultKeySecretBase> items, string itemType)
            {
                // Reads the limits from the captured subscription; items with a null or MinValue
                // expiry are ignored, so an empty text with OK means no item is near expiry.
                var LogText = string.Empty;
                var StatusCode = ResourceStatusCode.OK;

                // Evaluate expiration date of item
                foreach (var item in items)
                {
                    if (item.ExpiresOn != null && item.ExpiresOn != DateTimeOffset.MinValue)
                    {
                        // An expired item sets Offline and stops the scan, so its text replaces
                        // any earlier one.
                        if (DateTimeOffset.UtcNow > item.ExpiresOn)
                        {
                            StatusCode = ResourceStatusCode.Offline;
                            LogText = $"One or more Key Vault {itemType}s have expired.";
                            break;
                        }
                        else
                        {
                            // Once Offline, later items matter only if expired. With ErrorLimit 7
                            // and WarningLimit 30, an item ending in 10 days gives Unavailable,
                            // and a later one ending in 3 days gives Offline.
                            if (StatusCode != ResourceStatusCode.Offline)
                            {
                                if (DateTime.UtcNow.AddDays(subscription.KeyVault.ErrorLimit) > item.ExpiresOn)
                                {
                                    StatusCode = ResourceStatusCode.Offline;
                                    LogText = $"One or more Key Vault {itemType}s expire in less than {subscription.KeyVault.ErrorLimit} days.";
                                    continue;
                                }
                            }

                            if (StatusCode != ResourceStatusCode.Offline)
                            {
                                if (DateTime.UtcNow.AddDays(subscription.KeyVault.WarningLimit) > item.ExpiresOn)
                                {
                                    StatusCode = ResourceStatusCode.Unavailable;
                                    LogText = $"One or more Key Vault {itemType}s expire in less than {subscription.KeyVault.WarningLimit} days.";
                                }
                            }
                        }
                    }
                }

                return (LogText, StatusCode);
            }

            return applicationId;
        }

        /// <summary>
        /// Application Insights components are reported OK; only the name and application are set.
        /// </summary>
        internal static Resource CreateApplicationInsightResource(int applicationId, SubscriptionSettings subscription, Component ai)
        {
            return new Resource
            {
                ApplicationId = applicationId,
                CategoryId = 17, // Application Insights
                Name = ai.Name,
                StatusCode = ResourceStatusCode.OK,
                LogText = string.Empty
            };
        }

        /// <summary>
        /// Builds an Unknown resource for a web job that could not be matched to a subscription and
        /// returns it without adding it to a source. Triggered and continuous jobs get categories 2
        /// and 3; any other type leaves CategoryId unset.
        /// </summary>
        internal static Resource CreateAndAddUnavailableResourceForWebJobs(int applicationId, WebJob webJob)
        {
            var resource = new Resource
            {
                StatusCode = ResourceStatusCode.Unknown,
                ApplicationId = applicationId, //Need to log new app >= (subscriptionApplicationId+1)
                Description = string.Empty,
                Name = webJob.Properties.Name,
                LogText = $"Could not match a subscription for {webJob.Properties.Name}",
            };

            if (webJob.Properties.Type.Compare(WebJobType.Triggered, true))
            {
                resource.CategoryId = 2; // Web Job - Triggered
            }
            else if (webJob.Properties.Type.Compare(WebJobType.Continuous, true))
            {
                resource.CategoryId = 3; // Web Job - Continuous
            }

            return resource;
        }

        /// <summary>
        /// Each container app of the subscription becomes a category 29 resource under "&lt;display
        /// name&gt;/&lt;resource group&gt;". Only a RunningStatus of exactly "Running" is OK; any
        /// other value, shown as the log text, gives Offline. Returns the last app's application
        /// id, or the input id when none matched.
        /// </summary>
        internal static int CreateContainerAppResources(List<ContainerApp> containerApps, Source source, int applicationId, SubscriptionSettings subscription)
        {
            if (subscription.ContainerApps.Enabled)
            {
                var containerAppsInSubscription = containerApps.Where(c => c.SubscriptionId.Compare(subscription.SubscriptionId, true)).ToList();
                if (containerAppsInSubscription.Count > 0)
                {

                    foreach (var item in containerAppsInSubscription)
                    {
                        Resource resource = null;

                        //Add Resource Group as Application
                        applicationId = GetOrAddApplication(source, subscription.DisplayName, item.ResourceGroupName);

                        resource = new Resource
                        {
                            ApplicationId = applicationId,
                            CategoryId = 29, // Container App
                            Name = item.Name,
                            StatusCode = item.Properties.RunningStatus == "Running" ? ResourceStatusCode.OK : ResourceStatusCode.Offline,
                            LogText = item.Properties.RunningStatus
                        };

                        source.Resources.Add(resource);
                    }
                }
            }
            return applicationId;
        }

        /// <summary>
        /// Each container app environment of the subscription becomes a category 30 resource under
        /// "&lt;display name&gt;/&lt;resource group&gt;". It is Unavailable when no container app
        /// with the same subscription id has an EnvironmentId ending with the environment's name.
        /// </summary>
        internal static int CreateContainerAppEnvironmentResources(List<ContainerApp> containerApps, List<Gallerel.Libraries.Azure.Models.ContainerApps.Environment> containerAppEnvironments, Source source, int applicationId, SubscriptionSettings subscription)
        {
            if (subscription.ContainerApps.Enabled)
            {
                var containerAppsInSubscription = containerAppEnvironments.Where(c => c.SubscriptionId.Compare(subscription.SubscriptionId, true)).ToList();
                if (containerAppsInSubscription.Count > 0)
                {
                    foreach (var environment in containerAppsInSubscription)
                    {
                        Resource resource = null;

                        //Add Resource Group as Application
                        applicationId = GetOrAddApplication(source, subscription.DisplayName, environment.ResourceGroupName);

                        // Starts OK; only the emptiness check below can change it.
                        resource = new Resource
                        {
                            ApplicationId = applicationId,
                            CategoryId = 30, // Container App - Environment
                            Name = environment.Name,
                            StatusCode = ResourceStatusCode.OK,
                            LogText = string.Empty
                        };


                        // Check if any Container App exists in this environment
                        var containerAppsInEnvironment = containerApps.Where(c => c.SubscriptionId == environment.SubscriptionId && c.Properties.EnvironmentId.EndsWith(environment.Name));
                        if (containerAppsInEnvironment == null || containerAppsInEnvironment.Count() == 0)
                        {
                            resource.StatusCode = ResourceStatusCode.Unavailable;
                            resource.LogText = "There is no Container App in this Environment.";
                        }

                        source.Resources.Add(resource);
                    }
                }
            }

            // Returns the last environment's application id, or the input id when none matched.
            return applicationId;
        }
    }
}
