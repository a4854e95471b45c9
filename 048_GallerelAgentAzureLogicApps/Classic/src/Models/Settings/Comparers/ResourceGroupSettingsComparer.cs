/*
 * Equality of resource group settings. Equals compares the name, the three switches and the
 * repetition and count limits. It treats the trigger, the action filter list and the failed-run
 * settings as equal only when both sides hold the same object. GetHashCode uses the name and
 * switches only, all of which Equals also compares, so equal settings hash alike.
 */
using System.Collections.Generic;

using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Agent.AzureLogicApps.Models.Settings.Comparers
{
    /// <summary>
    /// Two resource group settings are the same when name, switches and log settings match; the
    /// log settings' trigger, actions and failed-run parts are compared by reference, as
    /// SubscriptionSettingsComparer does for the subscription's.
    /// </summary>
    public class ResourceGroupSettingsComparer : IEqualityComparer<ResourceGroupSettings>
    {
        public bool Equals(ResourceGroupSettings x, ResourceGroupSettings y)
        {
            // The same reference, including two nulls, is equal at once; exactly one null is
            // unequal below.
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            // Because the nested parts are compared by reference, two groups with identical
            // trigger settings are unequal when each was deserialized separately into its own
            // object.
            return Strings.Compare(x.Name, y.Name, false)
                && x.Enabled == y.Enabled
                && x.EnableLogging == y.EnableLogging
                && x.UseResourceGroupSettings == y.UseResourceGroupSettings
                && x.Repetitions1stLevel == y.Repetitions1stLevel
                && x.MaxActionsLogEvents == y.MaxActionsLogEvents
                && x.MaxRepetitionsLogEvents == y.MaxRepetitionsLogEvents
                && ReferenceEquals(x.TriggerSetting, y.TriggerSetting)
                && ReferenceEquals(x.ActionsSettings, y.ActionsSettings)
                && ReferenceEquals(x.FailedRun, y.FailedRun);
        }

        public int GetHashCode(ResourceGroupSettings obj)
        {
            if (obj is null)
            {
                // A null setting hashes to 0.
                return 0;
            }

            // The limits and the reference-compared parts are left out of the hash; each step
            // multiplies by 16777619 and xors in the next field.
            int hash = obj.Enabled.GetHashCode();
            hash = (hash * 16777619) ^ (obj.Name ?? string.Empty).GetHashCode();
            hash = (hash * 16777619) ^ obj.EnableLogging.GetHashCode();
            hash = (hash * 16777619) ^ obj.UseResourceGroupSettings.GetHashCode();
            return hash;
        }
    }
}
