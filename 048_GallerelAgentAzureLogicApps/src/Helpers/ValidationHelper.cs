/*
 * Decides whether a workflow action should be logged by matching its name and tracked property
 * names against the regex filters of the enabled action filter settings.
 * ShouldLogAccordingToSetting walks those settings in order and returns on the first match. The
 * EvaluateRegex overloads do case-insensitive matching for single strings, lists and dictionary
 * keys.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System;
using static Gallerel.Agent.AzureLogicApps.Extensions.HelperExtensions;
using Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRuns;
using static Gallerel.Agent.AzureLogicApps.Models.Settings.LogSettingsBase;

namespace Gallerel.Agent.AzureLogicApps.Helpers
{
    public class ValidationHelper
    {
        public bool ShouldLogAccordingToSetting(List<ActionFilterSetting> originalActionFilterSettings, List<ActionFilterSetting> enabledActionFilterSettings, string actionName, List<string> trackedPropertyNames, WorkflowRun workflowRun)
        {
            // With no settings configured at all, there is no filtering and every action is
            // logged.
            if (originalActionFilterSettings == null || originalActionFilterSettings.Count == 0) return true;

            foreach (var item in enabledActionFilterSettings)
            {
                //Empty filter
                if (item.ActionFilters.Count == 0 && item.TrackedPropertiesFilters.Count == 0) return true;

                if (item.ActionFilters.Count > 0)
                {
                    // Underscores become spaces before matching, so "Send_email" is tested as
                    // "Send email" and the filter "send email" matches. A null or blank action
                    // name throws ArgumentNullException here.
                    if (EvaluateRegex(actionName.ReplaceUnderscoreWithWhiteSpace(), item.ActionFilters.Select(i => i.Filter).ToList())) return true;
                }

                if (item.TrackedPropertiesFilters.Count > 0)
                {
                    // It is enough for any tracked property name to match any filter.
                    if (EvaluateRegex(trackedPropertyNames, item.TrackedPropertiesFilters.Select(i => i.Filter).ToList())) return true;
                }
            }

            // Reached when settings exist but no enabled one matches, which includes an empty
            // enabled list.
            return false;
        }

        protected bool EvaluateRegex(List<string> trackedProperties, List<string> regExpressions)
        {
            // An empty filter list accepts everything; otherwise an empty name list gives false.
            // These regexes have no match timeout.
            if (regExpressions.Count == 0) return true;

            foreach (var data in trackedProperties)
            {
                foreach (var exp in regExpressions)
                {
                    Regex r = new Regex(exp, RegexOptions.IgnoreCase);

                    if (r.Match(data).Success) return true;
                }
            }

            return false;
        }

        protected bool EvaluateRegex(Dictionary<string, string> trackedProperties, List<string> regExpressions)
        {
            // Only keys are matched, never values, and a null or empty dictionary matches nothing.
            if (trackedProperties == null || trackedProperties.Count == 0) return false;

            foreach (var item in trackedProperties.Distinct())
            {
                if (EvaluateRegex(item.Key, regExpressions)) return true;
            }

            return false;
        }

        protected bool EvaluateRegex(string data, List<string> regExpressions)
        {
            // This is checked before the filter count, so empty input is rejected even when the
            // filter list is empty.
            if (string.IsNullOrEmpty(data)) return false;

            var timeout = TimeSpan.FromMilliseconds(10);

            if (regExpressions.Count == 0) return true;

            foreach (var exp in regExpressions)
            {
                // A match that runs past the 10 ms timeout throws RegexMatchTimeoutException
                // instead of returning false.
                Regex r = new Regex(exp, RegexOptions.IgnoreCase, timeout);

                if (r.Match(data).Success) return true;
            }

            return false;
        }
    }
}
