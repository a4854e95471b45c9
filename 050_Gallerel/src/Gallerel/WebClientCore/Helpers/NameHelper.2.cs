/*
 * Turns processing-state, direction and event-direction enum values into display text and Font
 * Awesome icon HTML for the web client. GetProcessingStateIcon picks an HTML template for each
 * state and puts the colours it chooses straight into the string. It leaves {0} and {1} for a
 * final string.Format, which fills in the state text from GetProcessingStateText and a foreground
 * colour. The other methods are plain lookups with a fallback value. GetEventDirectionText joins a
 * base name with one comma-separated entry for each of the listed flags that is set.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using System.Collections.Concurrent;

namespace Gallerel.WebClientCore.Helpers
{
	public class NameHelper
	{
		/// <summary>
		/// The optional log status only changes colours. It can turn the foreground white, and it
		/// swaps the inner symbol's colours when it matches the state's own status; a null status
		/// keeps the defaults.
		/// </summary>
		public static string GetProcessingStateIcon(ProcessingState processingState, LogStatusCodeType? logStatusCodeType = null)
		{
			var foregroundColor = "black";

			// Any status other than OK or Warning, such as Error or ECS, makes the {1} placeholder
			// white; a null status keeps it black.
			if (logStatusCodeType.HasValue && (logStatusCodeType != LogStatusCodeType.OK && logStatusCodeType != LogStatusCodeType.Warning))
				foregroundColor = "white";

			string statusCodeResult;

			if (processingState == ProcessingState.Processed)
			{
				var circleColor = "success";
				var circleBackgroundColor = "white";

				// An ECS status swaps the colours of the check mark, giving a white symbol on a
				// success-coloured disc instead of a success-coloured symbol on white.
				if (logStatusCodeType.HasValue && logStatusCodeType == LogStatusCodeType.ECS)
				{
					circleColor = "white";
					circleBackgroundColor = "success";
				}

				// The doubled braces come out of interpolation as literal {0} and {1}, so the
				// later string.Format can fill them; any other literal brace added to this
				// template has to be escaped for both steps.
				statusCodeResult = $"<span class=\"fa-layers n-icon-1-5\" title=\"{{0}}\"><i class=\"fas fa-circle text-{{1}}-50\" data-fa-mask=\"far fa-gear\" data-fa-transform=\"shrink-3 right-6\" style=\"left: -0.25em;\"></i><i class=\"fas fa-circle text-{circleBackgroundColor}\" data-fa-transform=\"shrink-4 right-4\"></i><i class=\"fa fa-check-circle text-{circleColor}\" data-fa-transform=\"shrink-4 right-4\"></i></span>";
			}
			else if (processingState == ProcessingState.CompletedWithWarnings)
			{
				var circleColor = "warning";
				var circleBackgroundColor = "white";

				// A Warning status swaps the triangle's colours, giving a white symbol on a
				// warning-coloured triangle.
				if (logStatusCodeType.HasValue && logStatusCodeType == LogStatusCodeType.Warning)
				{
					circleColor = "white";
					circleBackgroundColor = "warning";
				}

				statusCodeResult = $"<span class=\"fa-layers n-icon-1-5\" title=\"{{0}}\"><i class=\"fas fa-triangle text-{{1}}-50\" data-fa-mask=\"far fa-gear\" data-fa-transform=\"shrink-3 right-5\" style=\"left: -0.25em;\"></i><i class=\"fas fa-triangle text-{circleBackgroundColor}\" data-fa-transform=\"shrink-4 right-3\" style=\"top: 0.025em;\"></i><i class=\"fa fa-exclamation-triangle text-{circleColor}\" data-fa-transform=\"shrink-4 right-3\" style=\"top: 0.025em;\"></i></span>";
			}
			else if (processingState == ProcessingState.Failed)
			{
				var circleColor = "danger";
				var circleBackgroundColor = "white";

				// An Error status swaps the cross's colours, giving a white symbol on a
				// danger-coloured disc.
				if (logStatusCodeType.HasValue && logStatusCodeType == LogStatusCodeType.Error)
				{
					circleColor = "white";
					circleBackgroundColor = "danger";
				}

				statusCodeResult = $"<span class=\"fa-layers n-icon-1-5\" title=\"{{0}}\"><i class=\"fas fa-circle text-{{1}}-50\" data-fa-mask=\"far fa-gear\" data-fa-transform=\"shrink-3 right-6\" style=\"left: -0.25em;\"></i><i class=\"fas fa-circle text-{circleBackgroundColor}\" data-fa-transform=\"shrink-4 right-4\"></i><i class=\"fa fa-times-circle text-{circleColor}\" data-fa-transform=\"shrink-4 right-4\"></i></span>";
			}
			else if (processingState == ProcessingState.Reindexing)
			{
				var circleColor = "info";

				// Reindexing has no background layer, so a Reindexed status only turns the sync
				// symbol white.
				if (logStatusCodeType.HasValue && logStatusCodeType == LogStatusCodeType.Reindexed)
					circleColor = "white";

				// Built by concatenation rather than interpolation, so {0} and {1} are written
				// with single braces here.
				statusCodeResult = "<span class=\"fa-layers n-icon-1-5\" title=\"{0}\"><i class=\"fas fa-circle text-{1}-30\" data-fa-mask=\"far fa-gear\" data-fa-transform=\"shrink-3 right-6\" style=\"left: -0.25em;\"></i><i class=\"fas fa-sync-alt text-" + circleColor + "\" data-fa-transform=\"shrink-4 right-4\"></i></span>";
			}
			else if (processingState == ProcessingState.Counted)
			{
				// Counted ignores the log status for its symbol; only the {1} foreground can still
				// change.
				var circleColor = "black-50";

				statusCodeResult = "<span class=\"fa-layers n-icon-1-5\" title=\"{0}\"><i class=\"fas fa-circle text-{1}-30\" data-fa-mask=\"far fa-gear\" data-fa-transform=\"shrink-3 right-6\" style=\"left: -0.25em;\"></i><i class=\"far fa-plus-circle text-" + circleColor + "\" data-fa-transform=\"shrink-4 right-4\"></i></span>";
			}
			else
			{
				// Any state not matched above gets a single gear icon.
				statusCodeResult = "<span class=\"fa-layers n-icon-1-5\" title=\"{0}\"><i class=\"far fa-gear text-{1}-30\" style=\"left: -0.25em;\"></i></span>";
			}

			// For example, Failed with Error gives the title "Event processing failed", an outer
			// disc with text-white-50, and a white cross on a danger disc.
			return string.Format(statusCodeResult, GetProcessingStateText(processingState), foregroundColor);
		}

		/// <summary>
		/// Supplies the tooltip text for GetProcessingStateIcon and falls back to "Event
		/// unprocessed" for any state not matched.
		/// </summary>
		public static string GetProcessingStateText(ProcessingState processingState)
		{
			string statusCodeResult;

			if (processingState == ProcessingState.Processed)
			{
				statusCodeResult = ("Event processed");
			}
			else if (processingState == ProcessingState.CompletedWithWarnings)
			{
				statusCodeResult = ("Event processed with warnings");
			}
			else if (processingState == ProcessingState.Failed)
			{
				statusCodeResult = ("Event processing failed");
			}
			else if (processingState == ProcessingState.Reindexing)
			{
				statusCodeResult = ("Event is set to be reindexed");
			}
			else if (processingState == ProcessingState.Counted)
			{
				statusCodeResult = ("Event counted");
			}
			else
			{
				statusCodeResult = ("Event unprocessed");
			}

			return statusCodeResult;
		}

		/// <summary>
		/// Uses the same order of checks and the same fallback as GetProcessingStateText, so a new
		/// state needs a branch in each of the three state methods or it ends up in the fallback.
		/// </summary>
		public static string GetProcessingStateTitle(ProcessingState processingState)
		{
			string statusCodeResult;

			if (processingState == ProcessingState.Processed)
			{
				statusCodeResult = ("Processed");
			}
			else if (processingState == ProcessingState.CompletedWithWarnings)
			{
				statusCodeResult = ("Completed With Warnings");
			}
			else if (processingState == ProcessingState.Failed)
			{
				statusCodeResult = ("Failed");
			}
			else if (processingState == ProcessingState.Reindexing)
			{
				statusCodeResult = ("Reindexing");
			}
			else if (processingState == ProcessingState.Counted)
			{
				statusCodeResult = ("Counted");
			}
			else
			{
				statusCodeResult = ("Unprocessed");
			}

			return statusCodeResult;
		}

		/// <summary>
		/// Returns an empty string for a direction value that none of the branches names, rather
		/// than a fallback label.
		/// </summary>
		public static string GetDirectionText(Direction direction)
		{
			var directionText = "";
			if (direction == Direction.Receive)
			{
				directionText = "Receive";
			}
			else if (direction == Direction.Send)
			{
				directionText = "Send";
			}

			else if (direction == Direction.TwoWayReceive)
			{
				directionText = "Two way receive";
			}

			else if (direction == Direction.TwoWaySend)
			{
				directionText = "Two way send";
			}
			else if (direction == Direction.None)
			{
				directionText = "None";
			}
			else if (direction == Direction.Unknown)
			{
				directionText = "Unknown";
			}


			return directionText;
		}

		public static string GetEventDirectionText(EventDirection? eventDirection)
		{
			var directionText = "";

			// A null direction gives an empty string.
			if (eventDirection.HasValue)
			{
				// Bits outside 0x7FF are cleared first, so both the switch and the flag checks
				// below see only the masked value.
				eventDirection &= (EventDirection)0x7FF;

				if (eventDirection.HasValue)
				{
					// The switch only matches whole values; a value with extra bits matches no
					// case and leaves the base text empty, so the list may then start with ", ".
					switch (eventDirection)
					{
						case EventDirection.ExternalIncoming:
							directionText = "External Incoming";
							break;
						case EventDirection.ExternalRequestIncoming:
							directionText = "External Incoming Request";
							break;
						case EventDirection.ExternalResponseIncoming:
							directionText = "External Incoming Response";
							break;
						case EventDirection.ExternalOutgoing:
							directionText = "External Outgoing";
							break;
						case EventDirection.ExternalRequestOutgoing:
							directionText = "External Outgoing Request";
							break;
						case EventDirection.ExternalResponseOutgoing:
							directionText = "External Outgoing Response";
							break;
						case EventDirection.InternalIncoming:
							directionText = "Internal Incoming";
							break;
						case EventDirection.InternalOutgoing:
							directionText = "Internal Outgoing";
							break;
						case EventDirection.ProcessIncoming:
							directionText = "Process Incoming";
							break;
						case EventDirection.ProcessOutgoing:
							directionText = "Process Outgoing";
							break;
						default:
							directionText = "";
							break;
					}
				}

				// Each set flag is added after a comma. A composite flag counts only when all of
				// its bits are set, and a value named by the switch is listed again here, so
				// ExternalIncoming shows up both in the base text and after a comma.
				if (eventDirection.Value.HasFlag(EventDirection.IncomingRequest))
					directionText += ", Incoming Request";

				if (eventDirection.Value.HasFlag(EventDirection.OutgoingRequest))
					directionText += ", Outgoing Request";

				if (eventDirection.Value.HasFlag(EventDirection.IncomingResponse))
					directionText += ", Incoming Response";

				if (eventDirection.Value.HasFlag(EventDirection.OutgoingResponse))
					directionText += ", Outgoing Response";

				if (eventDirection.Value.HasFlag(EventDirection.ExternalIncoming))
					directionText += ", External Incoming";

				if (eventDirection.Value.HasFlag(EventDirection.ExternalOutgoing))
					directionText += ", External Outgoing";

				if (eventDirection.Value.HasFlag(EventDirection.Incoming))
					directionText += ", Incoming";

				if (eventDirection.Value.HasFlag(EventDirection.Outgoing))
					directionText += ", Outgoing";

				if (eventDirection.Value.HasFlag(EventDirection.Request))
					directionText += ", Request";

				if (eventDirection.Value.HasFlag(EventDirection.Response))
					directionText += ", Response";

				if (eventDirection.Value.HasFlag(EventDirection.External))
					directionText += ", External";

				if (eventDirection.Value.HasFlag(EventDirection.Internal))
					directionText += ", Internal";

				if (eventDirection.Value.HasFlag(EventDirection.Process))
					directionText += ", Process";
			}

			return directionText;
		}
	}
}
