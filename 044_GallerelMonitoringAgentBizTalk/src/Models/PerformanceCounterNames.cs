/*
 * Names the performance counters for the message delivery and message publishing throttling states
 * and for the duration of each state.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models
{
    public static class PerformanceCounterNames
    {
        public const string MESSAGE_DELIVERY_THROTTLING_STATE = "Message delivery throttling state";

        public const string MESSAGE_DELIVERY_THROTTLING_STATE_DURATION =
            "Message delivery throttling state duration";

        public const string MESSAGE_PUBLISHING_THROTTLING_STATE = "Message publishing throttling state";

        public const string MESSAGE_PUBLISHING_THROTTLING_STATE_DURATION =
            "Message publishing throttling state duration";

        /// <summary>
        /// Each display name is its counter name with " throttling state" removed: for example,
        /// "Message delivery throttling state" becomes "Message delivery".
        /// </summary>
        public const string MESSAGE_DELIVERY_THROTTLING_STATE_DISPLAY_NAME = "Message delivery";
        public const string MESSAGE_PUBLISHING_THROTTLING_STATE_DISPLAY_NAME = "Message publishing";
    }
}
