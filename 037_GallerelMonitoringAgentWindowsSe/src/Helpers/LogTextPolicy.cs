/*
 * Builds alert and diagnostic sentences for monitoring results by ending a condition in exactly
 * one period, then optionally adding a diagnostics hint and a next step. The specialized builders
 * only chain into BuildCondition with fixed guidance, so BuildRetrievalFailure yields the subject
 * sentence, the diagnostics hint and the access guidance.
 */
using Gallerel.MonitoringAgent.WindowsServer.Models;
using System;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
    /// <summary>
    /// Provides shared log-text formatting for agent-generated alerts and diagnostics.
    /// </summary>
    internal static class LogTextPolicy
    {
        internal static string BuildCondition(string currentCondition, string nextStep = null, bool includeDiagnostics = false)
        {
            // Null or blank input falls back to a default condition; otherwise trailing periods
            // are trimmed before one is added, so "Disk low.." becomes "Disk low.".
            var condition = (string.IsNullOrWhiteSpace(currentCondition) ? "Monitoring condition detected" : currentCondition.Trim().TrimEnd('.')) + ".";

            if (includeDiagnostics)
            {
                condition += " Open 'View Diagnostics' for additional information.";
            }

            if (!string.IsNullOrWhiteSpace(nextStep))
            {
                var normalizedNextStep = nextStep.Trim();

                // A final period is added only when missing, and the next step always comes last,
                // after any diagnostics hint.
                if (!normalizedNextStep.EndsWith("."))
                {
                    normalizedNextStep += ".";
                }

                condition = $"{condition} {normalizedNextStep}";
            }

            return condition;
        }

        internal static string BuildExceptionCondition(string currentCondition, string nextStep = null)
        {
            return BuildCondition(currentCondition, nextStep, includeDiagnostics: true);
        }

        internal static string BuildWithAccessGuidance(string currentCondition)
        {
            return BuildExceptionCondition(currentCondition, "Verify access permissions and monitoring configuration.");
        }

        internal static string BuildWithRetryGuidance(string currentCondition)
        {
            return BuildExceptionCondition(currentCondition, "Wait for the next collection cycle and verify server connectivity.");
        }

        internal static string BuildRetrievalFailure(string subject)
        {
            return BuildWithAccessGuidance($"Unable to retrieve {subject}");
        }
    }
}
