/*
 * Root of the agent configuration: environment, culture and the list of subscriptions, each
 * holding resource groups and per-Logic-App settings. The lookup methods walk this tree:
 * subscription by id, then resource group by name, then Logic App by name, each through
 * Strings.Compare with its flag set. When a step finds nothing they return null or an empty
 * string. IsValidConfiguration walks the same tree and collects every problem it finds instead of
 * stopping at the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

using Gallerel.Agent.LogicApps.Models.Settings;

namespace Gallerel.Agent.LogicApps.Models
{
    public class SettingsModel
    {
        public string Environment { get; set; }
        public bool Debug { get; set; }
        public string Version { get; set; }

        public string CultureInfo { get; set; }
        public List<SubscriptionSettings> Subscriptions { get; set; }

        /// <summary>
        /// Returns null when no subscription has the id, or when that subscription has no group of
        /// that name, so callers must check for null.
        /// </summary>
        public ResourceGroupSettings GetResourceGroup(string subscriptionId, string resourceGroupName)
        {
            var subscription = Subscriptions.FirstOrDefault(s => Strings.Compare(s.SubscriptionId, subscriptionId, true));
            if (subscription != null)
            {
                return subscription.ResourceGroups.FirstOrDefault(rg => Strings.Compare(rg.Name, resourceGroupName, true));
            }
            else
                return null;
        }

        /// <summary>
        /// Returns the Logic App's ClearDateTime reformatted for CultureInfo, reusing
        /// GetResourceGroup for the first two steps of the lookup.
        /// </summary>
        public string GetLastClearDate(string subscriptionId, string resourceGroupName, string logicAppName)
        {
            LogicAppSettings logicApp = null;

            var resourceGroup = this.GetResourceGroup(subscriptionId, resourceGroupName);
            if (resourceGroup != null)
            {
                logicApp = resourceGroup.LogicAppsSettings.FirstOrDefault(la => Strings.Compare(la.Name, logicAppName, true));
            }

            // The result stays empty for a missing group or app, a blank ClearDateTime, or text
            // that DateTime.TryParse rejects.
            string lastClearDate = string.Empty;
            if (logicApp != null)
            {
                if (!string.IsNullOrWhiteSpace(logicApp.ClearDateTime))
                {
                    DateTime cleared;

                    // TryParse reads the text with the current culture. LogHelper then renders the
                    // value in the configured CultureInfo, so the output does not depend on how
                    // the value was written.
                    if (DateTime.TryParse(logicApp.ClearDateTime, out cleared))
                    {
                        lastClearDate = Helpers.LogHelper.GetCultureDateTimeFormat(this.CultureInfo, cleared);
                    }
                }
            }

            return lastClearDate;
        }

        /// <summary>
        /// Returns true only when no Error was added. errors is always a new list, empty when the
        /// configuration is valid, and lists the findings in tree order.
        /// </summary>
        public bool IsValidConfiguration(out List<Error> errors)
        {
            bool result = false;
            errors = new List<Error>();

            DateTime clearDateTime = DateTime.MinValue;
            Uri uriResult; 

            if (this.Subscriptions != null)
            {
                // Duplicates are found by lowercasing non-empty names and grouping them, so 'Prod'
                // and 'prod' form a group of two. However many duplicates exist, this raises a
                // single SUB-001. Unnamed entries are never counted. result holds only this
                // check's outcome; the return value comes from errors.
                result = this.Subscriptions.Where(t => !string.IsNullOrEmpty(t.Name)).GroupBy(x => x.Name.ToLower()).Any(g => g.Count() > 1);
                if (result)
                {
                    errors.Add(new Error()
                    {
                        Code = "SUB-001",
                        Title = "Duplicate error",
                        Message = $"Duplicates of Subscriptions (Name) are not allowed. Make sure to set unique names"
                    });
                }

                foreach (var subscription in this.Subscriptions)
                {
                    try
                    {
                        // Uri(string) throws for a null, empty or relative LogAPI because it needs
                        // an absolute URI. The catch turns that into SUB-003 and moves on to the
                        // groups.
                        uriResult = new Uri(subscription.Log.LogAPI);
                    }
                    catch (Exception)
                    {
                        errors.Add(new Error()
                        {
                            Code = "SUB-003",
                            Title = "Invalid",
                            Message = $"The Subscription configuration '{subscription.Name}' does not contain a valid URI for the LogAPI (invalid value='{subscription.Log.LogAPI}')"
                        });
                    }

                    // A null ResourceGroups or LogicAppsSettings list skips every check below it
                    // instead of failing.
                    if (subscription.ResourceGroups != null)
                    {
                        result = subscription.ResourceGroups.Where(t => !string.IsNullOrEmpty(t.Name)).GroupBy(x => x.Name.ToLower()).Any(g => g.Count() > 1);
                        if (result)
                        {
                            errors.Add(new Error()
                            {
                                Code = "RG-001",
                                Title = "Duplicate error",
                                Message = $"Duplicates of Resource groups (Name) are not allowed. Make sure to set unique names within the '{subscription.Name}' subscription"
                            });
                        }

                        // ResourceGroup
                        foreach (var resourceGroup in subscription.ResourceGroups)
                        {
                            if (resourceGroup.LogicAppsSettings != null)
                            {
                                // Uses the same lowercase grouping as SUB-001 but within one
                                // resource group, so equal app names in different groups are
                                // allowed.
                                result = resourceGroup.LogicAppsSettings.Where(t => !string.IsNullOrEmpty(t.Name)).GroupBy(x => x.Name.ToLower()).Any(g => g.Count() > 1);
                                if (result)
                                {
                                    errors.Add(new Error()
                                    {
                                        Code = "LA-001",
                                        Title = "Duplicate error",
                                        Message = $"Duplicates of 'Logic App Runs Clear Date Time configurations' (Name) are not allowed. Make sure to set unique names within the Resource group '{resourceGroup.Name}' in the '{subscription.Name}' subscription"
                                    });
                                }

                                // LogicApp
                                foreach (var logicApp in resourceGroup.LogicAppsSettings)
                                {
                                    // An empty ClearDateTime is allowed and means no clear date.
                                    // Only non-empty text that TryParse rejects gives LA-002, the
                                    // same parse GetLastClearDate relies on.
                                    if (!string.IsNullOrEmpty(logicApp.ClearDateTime) && !DateTime.TryParse(logicApp.ClearDateTime, out clearDateTime))
                                    {
                                        errors.Add(new Error()
                                        {
                                            Code = "LA-002",
                                            Title = "Invalid format",
                                            Message = $"Provided value for field 'Clear Data Time' is not valid (value='{logicApp.ClearDateTime}') for Logic App ({logicApp.Name}) in Resource group '{resourceGroup.Name}' in the '{subscription.Name}' subscription"
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // No errors == valid
            return errors.Count == 0;
        }

    }
}
