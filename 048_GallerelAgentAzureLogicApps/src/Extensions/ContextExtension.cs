/*
 * Extension methods that add entries to a string dictionary and return that same dictionary, so
 * calls can be chained. AddTrackedProperty keeps keys found in
 * DefaultContextProperties.KeysCaseInsensitive as given and prefixes every other key before
 * handing it to AddIfNotFound.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Contracts.LogRestApi;

namespace Gallerel.Agent.AzureLogicApps.Extensions
{
    public static class ContextExtension
    {
        public static Dictionary<string, string> AddTrackedProperty(this Dictionary<string, string> context, string key, string value)
        {
            if (DefaultContextProperties.KeysCaseInsensitive.Contains(key))
            {
                // Dictionary.Add throws if this key is already present, while prefixed keys are
                // skipped silently.
                context.Add(key, value);
            }
            else
            {
                context.AddIfNotFound("Tracked Property # " + key, value);
            }

            return context;
        }

        public static Dictionary<string, string> AddIfNotFound(this Dictionary<string, string> context, string key, string value)
        {
            if (!context.ContainsKey(key))
            {
                context.Add(key, value);
            }

            return context;
        }
    }
}
