/*
 * Builds the display pieces for an event: an HTML icon string for its processing state, short and
 * long labels for that state, and labels for its direction. GetProcessingStateIcon picks an icon
 * template for each state and tints it by an optional log status code. It then fills the tooltip
 * from GetProcessingStateText. The event-direction text first masks the value, then names exact
 * combinations through a switch, then appends a comma-separated label for each flag it finds. All
 * methods are static and keep no state, and enum values not listed fall back to an empty or
 * unprocessed label.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;

namespace Gallerel.WebClientCore.Helpers
{
    public class NameHelper
    {
        /// <summary>
        /// Returns markup whose {0} placeholder receives the tooltip and whose {1} receives the
        /// tint of the masked background layer; string.Format fills both at the end. Example:
        /// Processed with FailedProcess sets color to white and swaps the inner and outer colors.
        /// The result is a white check on a success-colored disc, over a text-white-50 gear mask,
        /// titled "Event processed".
        /// </summary>
        public static string GetProcessingStateIcon(ProcessingState processingState, LogStatusCodeType? logStatusCodeType = null)
        {
            var color = "black";

            // The mask layer turns white only when a status code is given and it is neither the
            // enum default nor AlmostFailedProcess; null, default and AlmostFailedProcess all keep
            // it black.
            if (logStatusCodeType != null && logStatusCodeType != default(LogStatusCodeType) && logStatusCodeType != LogStatusCodeType.AlmostFailedProcess)
            {
                color = "white";
            }

            var maskString = "data-fa-mask=\"far fa-gear\"";

            string htmlIcon;

            if (processingState == ProcessingState.Processed)
            {
                var outerShapeColor = "success";
                var innerShapeColor = "white";

                // A FailedProcess code inverts the processed icon, so the disc takes the state
                // color and the check mark turns white.
                if (logStatusCodeType != null && logStatusCodeType == LogStatusCodeType.FailedProcess)
                {
                    innerShapeColor = "success";
                    outerShapeColor = "white";
                }

                // Doubled braces come out of interpolation as {0} and {1}, so the template is
                // still a format string for the string.Format call at the end. That call relies on
                // the interpolated colors containing no braces.
                htmlIcon = $"<span class=\"fa-layers n-icon-1-5\" title=\"{{0}}\"><i class=\"fas fa-circle text-{{1}}-50\" {maskString} data-fa-transform=\"shrink-3 right-6\" style=\"left: -0.25em;\"></i><i class=\"fas fa-circle text-{innerShapeColor}\" data-fa-transform=\"shrink-4 right-4\"></i><i class=\"fa fa-circle-check text-{outerShapeColor}\" data-fa-transform=\"shrink-4 right-4\"></i></span>";
            }
            else if (processingState == ProcessingState.OkWithWarning)
            {
                var outerShapeColor = "warning";
                var innerShapeColor = "white";

                // Here the inverting code is AlmostFailedProcess, which also leaves the mask
                // black, so an inverted warning icon keeps a dark background layer.
                if (logStatusCodeType != null && logStatusCodeType == LogStatusCodeType.AlmostFailedProcess)
                {
                    innerShapeColor = "warning";
                    outerShapeColor = "white";
                }

                htmlIcon = $"<span class=\"fa-layers n-icon-1-5\" title=\"{{0}}\"><i class=\"fas fa-triangle text-{{1}}-50\" {maskString} data-fa-transform=\"shrink-3 right-5\" style=\"left: -0.25em;\"></i><i class=\"fas fa-triangle text-{innerShapeColor}\" data-fa-transform=\"shrink-4 right-3\" style=\"top: 0.025em;\"></i><i class=\"fa fa-triangle-exclamation text-{outerShapeColor}\" data-fa-transform=\"shrink-4 right-3\" style=\"top: 0.025em;\"></i></span>";
            }
            else if (processingState == ProcessingState.Failed)
            {
                var outerShapeColor = "danger";
                var innerShapeColor = "white";

                // For Failed the inverting code is OutOfSequence, which also turns the mask white.
                if (logStatusCodeType != null && logStatusCodeType == LogStatusCodeType.OutOfSequence)
                {
                    innerShapeColor = "danger";
                    outerShapeColor = "white";
                }

                htmlIcon = $"<span class=\"fa-layers n-icon-1-5\" title=\"{{0}}\"><i class=\"fas fa-circle text-{{1}}-50\" {maskString} data-fa-transform=\"shrink-3 right-6\" style=\"left: -0.25em;\"></i><i class=\"fas fa-circle text-{innerShapeColor}\" data-fa-transform=\"shrink-4 right-4\"></i><i class=\"fa fa-circle-xmark text-{outerShapeColor}\" data-fa-transform=\"shrink-4 right-4\"></i></span>";
            }
            else if (processingState == ProcessingState.Reindex)
            {
                var shapeColor = "info";

                // Reindex has a single glyph, so a Debug code only whitens it rather than swapping
                // two colors.
                if (logStatusCodeType != null && logStatusCodeType == LogStatusCodeType.Debug)
                {
                    shapeColor = "white";
                }

                htmlIcon = "<span class=\"fa-layers n-icon-1-5\" title=\"{0}\"><i class=\"fas fa-circle text-{1}-30\" " + maskString + " data-fa-transform=\"shrink-3 right-6\" style=\"left: -0.25em;\"></i><i class=\"fas fa-rotate text-" + shapeColor + "\" data-fa-transform=\"shrink-4 right-4\"></i></span>";
            }

            else if (processingState == ProcessingState.Counted)
            {
                // Counted ignores the status code for its glyph; only the mask layer tint can
                // change.
                string shapeColor = "black-50";

                htmlIcon = "<span class=\"fa-layers n-icon-1-5\" title=\"{0}\"><i class=\"fas fa-circle text-{1}-30\" " + maskString + " data-fa-transform=\"shrink-3 right-6\" style=\"left: -0.25em;\"></i><i class=\"far fa-circle-plus text-" + shapeColor + "\" data-fa-transform=\"shrink-4 right-4\"></i></span>";
            }
            else
            {
                // Unprocessed and any other state get a plain gear with no mask, still filled
                // through the same two placeholders.
                htmlIcon = "<span class=\"fa-layers n-icon-1-5\" title=\"{0}\"><i class=\"far fa-gear text-{1}-30\" style=\"left: -0.25em;\"></i></span>";
            }

            // The tooltip always comes from GetProcessingStateText, so the icon and the long text
            // stay in step.
            var htmlStyleFormatString = $"{GetProcessingStateText(processingState)}";
            return string.Format(htmlIcon, htmlStyleFormatString, color);
        }

        /// <summary>
        /// Long wording for a state, used as the icon tooltip; any value not listed falls through
        /// to "Event unprocessed".
        /// </summary>
        public static string GetProcessingStateText(ProcessingState processingState)
        {
            switch (processingState)
            {
                case ProcessingState.Processed:
                    return "Event processed";
                case ProcessingState.OkWithWarning:
                    return "Event processed with warnings";
                case ProcessingState.Failed:
                    return "Event processing failed";
                case ProcessingState.Reindex:
                    return "Event is set to be reindexed";
                case ProcessingState.Counted:
                    return "Event counted";
                case ProcessingState.Unprocessed:
                default:
                    return "Event unprocessed";
            }
        }

        /// <summary>
        /// Short-label counterpart of GetProcessingStateText, with the same fallback to the
        /// unprocessed wording.
        /// </summary>
        public static string GetProcessingStateTitle(ProcessingState processingState)
        {
            switch (processingState)
            {
                case ProcessingState.Processed:
                    return "Processed";
                case ProcessingState.OkWithWarning:
                    return "Completed With Warnings";
                case ProcessingState.Failed:
                    return "Failed";
                case ProcessingState.Reindex:
                    return "Reindexing";
                case ProcessingState.Counted:
                    return "Counted";
                case ProcessingState.Unprocessed:
                default:
                    return "Unprocessed";
            }
        }

        /// <summary>
        /// Maps each listed direction to a label; a value outside these cases returns an empty
        /// string.
        /// </summary>
        public static string GetDirectionText(Direction direction)
        {
            var directionText = "";

            switch (direction)
            {
                case Direction.Receive:
                    directionText = "Receive";
                    break;
                case Direction.Send:
                    directionText = "Send";
                    break;
                case Direction.TwoWayReceive:
                    directionText = "Two way receive";
                    break;
                case Direction.TwoWaySend:
                    directionText = "Two way send";
                    break;
                case Direction.None:
                    directionText = "None";
                    break;
                case Direction.Unknown:
                    directionText = "Unknown";
                    break;
            }

            return directionText;
        }

        /// <summary>
        /// Returns an empty string for null. Otherwise the exact-combination switch sets a base
        /// label and every flag check below appends its own ", label", so one value can yield
        /// several parts.
        /// </summary>
        public static string GetEventDirectionText(EventDirection? eventDirection)
        {
            var directionText = "";

            if (eventDirection != null)
            {
                // Only the bits kept by 0x7FF take part in the switch and the flag checks; other
                // bits are dropped from this local copy.
                eventDirection = eventDirection.Value & (EventDirection)0x7FF;

                // Cases compare whole values, so a value carrying any bit beyond a listed
                // combination matches no case and leaves the base label empty.
                switch (eventDirection)
                {
                    case EventDirection.ExternalIncomingInterface:
                        directionText = "External Incoming";
                        break;
                    case EventDirection.ExternalIncomingInterface | EventDirection.Request:
                        directionText = "External Incoming Request";
                        break;
                    case EventDirection.ExternalIncomingInterface | EventDirection.Response:
                        directionText = "External Incoming Response";
                        break;
                    case EventDirection.ExternalOutgoingInterface:
                        directionText = "External Outgoing";
                        break;
                    case EventDirection.ExternalOutgoingInterface | EventDirection.Request:
                        directionText = "External Outgoing Request";
                        break;
                    case EventDirection.ExternalOutgoingInterface | EventDirection.Response:
                        directionText = "External Outgoing Response";
                        break;
                    case EventDirection.InternalIncomingProcess:
                        directionText = "Internal Incoming";
                        break;
                    case EventDirection.InternalOutgoingProcess:
                        directionText = "Internal Outgoing";
                        break;
                    case EventDirection.IncomingProcess:
                        directionText = "Process Incoming";
                        break;
                    case EventDirection.OutgoingProcess:
                        directionText = "Process Outgoing";
                        break;
                    default:
                        directionText = "";
                        break;
                }

                // These checks run for every non-null value, whatever the switch chose, and append
                // in this fixed order. A flag that is itself a combination matches only when all
                // of its bits are set, because HasFlag requires that.
                if (eventDirection.Value.HasFlag(EventDirection.IncomingRequest))
                {
                    directionText += ", Incoming Request";
                }

                if (eventDirection.Value.HasFlag(EventDirection.OutgoingRequest))
                {
                    directionText += ", Outgoing Request";
                }

                if (eventDirection.Value.HasFlag(EventDirection.IncomingResponse))
                {
                    directionText += ", Incoming Response";
                }

                if (eventDirection.Value.HasFlag(EventDirection.OutgoingResponse))
                {
                    directionText += ", Outgoing Response";
                }

                if (eventDirection.Value.HasFlag(EventDirection.ExternalIncomingInterface))
                {
                    directionText += ", External Incoming";
                }

                if (eventDirection.Value.HasFlag(EventDirection.ExternalOutgoingInterface))
                {
                    directionText += ", External Outgoing";
                }

                if (eventDirection.Value.HasFlag(EventDirection.IncomingInterface))
                {
                    directionText += ", Incoming";
                }

                if (eventDirection.Value.HasFlag(EventDirection.OutgoingInterface))
                {
                    directionText += ", Outgoing";
                }

                if (eventDirection.Value.HasFlag(EventDirection.Request))
                {
                    directionText += ", Request";
                }

                if (eventDirection.Value.HasFlag(EventDirection.Response))
                {
                    directionText += ", Response";
                }

                if (eventDirection.Value.HasFlag(EventDirection.ExternalInterface))
                {
                    directionText += ", External";
                }

                if (eventDirection.Value.HasFlag(EventDirection.InternalInterface))
                {
                    directionText += ", Internal";
                }

                if (eventDirection.Value.HasFlag(EventDirection.Process))
                {
                    directionText += ", Process";
                }
            }

            return directionText;
        }
    }
}
