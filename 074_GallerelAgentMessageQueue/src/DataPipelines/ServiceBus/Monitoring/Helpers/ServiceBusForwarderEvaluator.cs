/*
 * Applies Auto-Forward rules to a monitored Service Bus resource by changing its StatusCode and
 * LogText in place. TryEvaluateDeadLetterForwarder raises a Warning when dead-lettered messages
 * remain on an entity that forwards them elsewhere. EvaluateActiveForwarder reacts to active
 * messages on a forwarding entity according to the configured AutoForwardEvaluation level. Both
 * return a signal telling the caller whether to stop evaluating that resource. The sizeNoun
 * argument is spliced into the log text to name the limit that may have been exceeded.
 */
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Models;

using CommonResourceStatusCodeDto = Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers
{
    /// <summary>
    /// Shared evaluation of <b>Auto-Forward</b> / <b>Auto-Dead-Letter-Forward</b>
    /// activity for Service Bus Subscriptions.
    /// </summary>
    public static class ServiceBusForwarderEvaluator
    {
        /// <summary>
        /// Evaluates dead-letter messages against a configured
        /// Auto-Dead-Letter-Forward destination. Returns <c>true</c> when the
        /// resource has been finalized (caller should stop evaluating).
        /// </summary>
        public static bool TryEvaluateDeadLetterForwarder(
            Resource resource,
            string forwardDeadLetteredMessagesTo,
            long deadLetterMessageCount,
            string sizeNoun)
        {
            // An existing Error is never downgraded here. Returning false lets the caller keep
            // evaluating.
            if (resource.StatusCode == CommonResourceStatusCodeDto.Error)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(forwardDeadLetteredMessagesTo) && deadLetterMessageCount > 0)
            {
                // Sets Warning whatever the prior non-Error status was, and overwrites any earlier
                // LogText.
                resource.StatusCode = CommonResourceStatusCodeDto.Warning;
                resource.LogText = "Dead letter messages exist even though the entity has a 'Forward Dead Lettered Messages To' property set; there may be a temporary issue with the 'Forward Dead Lettered Messages To' entity. Please ensure the target entity exists, is not disabled, is available and accessible, and that there are no quota limits or maximum " + sizeNoun + " exceeded";
                return true;
            }

            return false;
        }

        /// <summary>
        /// Evaluates active messages against a configured <c>ForwardTo</c> destination.
        /// Returns the outcome: <see cref="ForwardEvaluationOutcome.Stop"/> when
        /// the caller should stop evaluating further properties, or
        /// <see cref="ForwardEvaluationOutcome.Continue"/> to keep going.
        /// </summary>
        public static ForwardEvaluationOutcome EvaluateActiveForwarder(
            Resource resource,
            string forwardTo,
            long activeMessageCount,
            string sizeNoun,
            AutoForwardEvaluation level)
        {
            if (string.IsNullOrEmpty(forwardTo))
            {
                return ForwardEvaluationOutcome.Continue;
            }

            // UseThresholds hands the decision to the caller's threshold checks, so forwarding
            // alone decides nothing.
            if (level == AutoForwardEvaluation.UseThresholds)
            {
                return ForwardEvaluationOutcome.Continue;
            }

            // A forwarding entity with no active messages stops evaluation without changing the
            // resource, so the caller's later checks are skipped.
            if (activeMessageCount <= 0)
            {
                return ForwardEvaluationOutcome.Stop;
            }

            switch (level)
            {
                case AutoForwardEvaluation.Ok:
                    // The Ok level keeps the status as it is and only explains it in LogText when
                    // the resource is still OK.
                    if (resource.StatusCode == CommonResourceStatusCodeDto.OK)
                    {
                        resource.LogText = "Active message(s) exist on a 'Forward To' entity; treated as OK per the configured Auto-Forward level.";
                    }

                    break;
                case AutoForwardEvaluation.Warning:
                    // Compares enum values by their order and only escalates. For example, status
                    // OK with 3 active messages becomes Warning with the forward text, while an
                    // existing Error stays unchanged.
                    if (resource.StatusCode < CommonResourceStatusCodeDto.Warning)
                    {
                        resource.StatusCode = CommonResourceStatusCodeDto.Warning;
                        resource.LogText = ActiveForwarderLogText(sizeNoun);
                    }

                    break;
                case AutoForwardEvaluation.Error:
                    if (resource.StatusCode < CommonResourceStatusCodeDto.Error)
                    {
                        resource.StatusCode = CommonResourceStatusCodeDto.Error;
                        resource.LogText = ActiveForwarderLogText(sizeNoun);
                    }

                    break;
            }

            // Any level value not handled by the switch also stops here, leaving the resource
            // unchanged.
            return ForwardEvaluationOutcome.Stop;
        }

        private static string ActiveForwarderLogText(string sizeNoun)
        {
            return "Active messages exist even though the entity has a 'Forward To' property set; there may be a temporary issue with the 'Forward To' entity. Please ensure the target entity exists, is not disabled, is available and accessible, and that there are no quota limits or maximum " + sizeNoun + " exceeded";
        }
    }
}
