using System;

using Azure.Messaging.ServiceBus;

using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings;

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Extensions
{
	public static class Extensions
	{
		/// <summary>
		/// Returns null when the option, its key list or the name is missing, or when no key
		/// matches; the namespace match ignores case.
		/// </summary>
		public static string GetSASKeyConnectionStringByNamespaceName(this ServiceBusOption sbOption, string namespaceName)
		{
			if (sbOption == null || sbOption.SASKeys == null || sbOption.SASKeys.Count == 0 || String.IsNullOrEmpty(namespaceName))
				return null;

			// Find returns the first match, so with duplicate namespace names the earliest entry
			// wins.
			return sbOption.SASKeys.Find(x => x.NamespaceName.Equals(namespaceName, StringComparison.OrdinalIgnoreCase))?.ConnectionString;
		}

		public static ServiceBusMessage SetCustomMessageProperties(this ServiceBusMessage message, string key, string value)
		{
			if (String.IsNullOrEmpty(key))
			{
				// The text passed here becomes the parameter name of the exception, not its
				// message.
				throw new ArgumentNullException("Custom property key can't be empty");
			}

			// Null or whitespace values are skipped, and an existing key is never overwritten, so
			// the first value set for a key stays.
			if (!String.IsNullOrWhiteSpace(value) && !message.ApplicationProperties.ContainsKey(key))
				message.ApplicationProperties.Add(key, value);

			return message;
		}

		// Replace "/" with "~" in the source string before sending to SB
		public static string ToOriginalNameWithTilde(this string source)
		{
			if (String.IsNullOrEmpty(source))
			{
				throw new ArgumentNullException(nameof(source));
			}

			// Every slash is replaced, so "a/b/c" becomes "a~b~c".
			if (!source.Contains("/")) return source;
			else
				return source.Replace("/", "~");
		}

		// Replace every "~" with "/" in the source string
		public static string ToNameWithForwardSlash(this string source)
		{
			if (String.IsNullOrEmpty(source))
			{
				throw new ArgumentNullException(nameof(source));
			}

			// Every tilde is restored, so "a~b~c" becomes "a/b/c" and the two conversions
			// round-trip for several slashes.
			int lastIndexOfTilde = source.LastIndexOf('~');

			if (lastIndexOfTilde == -1) return source;

			var result = source.Replace("~", "/");
			return result;
		}

		public static string DeadLetteringOnMessageExpirationIcon(this bool value)
		{
			return value ? "fa-check-circle text-success" : "fa-bell-exclamation text-warning";
		}

		public static string DeadLetteringOnMessageExpirationStatusTitle(this bool value)
		{
			return value ? "DeadLetteringOnMessageExpiration is true" : "Possible data loss";
		}

		public static string DeadLetteringOnMessageExpirationTitle(this bool value)
		{
			return value ? "Undeliverable and expired messages will arrive to the dead letter sub queue" : "Undeliverable and expired messages will NOT arrive to the dead letter sub queue";
		}

		/// <summary>
		/// Throws on a null path. With no slash the parent is empty; "t/s/x" gives ("t/s", "x").
		/// </summary>
		public static (string path, string name) SplitPath(this string path)
		{
			// Find the last "/" (forward slash) in the path
			int lastIndexOfSlash = path.LastIndexOf('/');

			// If no forward slash found, return the path as the name, and no parent path
			if (lastIndexOfSlash == -1)
			{
				return ("", path);  // Return empty parent and the path as name
			}

			// Split the path into parent and child based on the last forward slash
			string parentPath = path.Substring(0, lastIndexOfSlash);  // Everything before the last forward slash
			string childName = path.Substring(lastIndexOfSlash + 1);  // Everything after the last forward slash

			return (parentPath, childName);  // Return the parent path and child name as a tuple
		}

		public static string FormatTimeSpan(this TimeSpan timeSpan)
		{
			// A span with as many days as TimeSpan.MaxValue is treated as unlimited; spans just
			// below that still print, e.g. 1.02:03:04.
			if (timeSpan.Days >= TimeSpan.MaxValue.Days)
				return "Never expire";

			// Milliseconds are dropped, and a negative span prints a sign on each part.
			return string.Format("{0}.{1:D2}:{2:D2}:{3:D2}",
					timeSpan.Days,
					timeSpan.Hours,
					timeSpan.Minutes,
					timeSpan.Seconds);
		}



		public static string GetEvaluationTypeText(this EvaluationType evaluationType)
		{
			switch (evaluationType)
			{
				case EvaluationType.None:
					return "None";
				case EvaluationType.Percent:
					return "Percentage";
				case EvaluationType.Fixed:
					return "Fixed";
				case EvaluationType.ComesFirst:
					return "Comes first";
				default:
					// Values outside the known members give an empty string rather than throwing.
					return string.Empty;
			}
		}

	}
}
