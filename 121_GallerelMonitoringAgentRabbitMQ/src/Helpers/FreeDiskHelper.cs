/*
 * Rates a node's free disk space against its disk limit, using a margin in megabytes from the
 * settings.
 */
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.RabbitMQ.Utils.Model;
using Gallerel.MonitoringAgent.RabbitMQ.Models.Settings;

namespace Gallerel.MonitoringAgent.RabbitMQ.Helpers
{
	public static class FreeDiskHelper
	{
		public const long Kilobyte = 1024;
		public const long Megabyte = 1024 * 1024;

		/// <summary>
		/// Only Fixed evaluation is checked. Any other type returns Ok with empty log text. Null
		/// settings return Unknown. The node's limit plus the margin forms the threshold. For
		/// example, with a 50 MB limit and ErrorLimit 100, free space under 150 MB is an Error.
		/// </summary>
		internal static ResourceStatusCode EvaluateFreeDisk(Limit settings, Node node, out string logText)
		{
			logText = "";
			var status = ResourceStatusCode.Ok;

			if (settings != null)
			{
				if (settings.EvaluationType == EvaluationType.Fixed)
				{
					// The error margin is tested first, so a node below both thresholds reports
					// Error and not Warn.
					if (node.DiskSpaceFree < node.DiskSpaceLimit + (settings.ErrorLimit * Megabyte))
					{
						logText = "Error, the disk space free is below the threshold of " + Doubles.ConvertByteSizeToString(settings.ErrorLimit * Megabyte, 1) + 
							" from disk limit " + Doubles.ConvertByteSizeToString(node.DiskSpaceLimit, 1);
						status = ResourceStatusCode.Error;
					}
					else if (node.DiskSpaceFree < node.DiskSpaceLimit + (settings.WarningLimit * Megabyte))
					{
						logText = "Warning, the disk space free is below the threshold of " + Doubles.ConvertByteSizeToString(settings.WarningLimit * Megabyte, 1) +
							" from disk limit " + Doubles.ConvertByteSizeToString(node.DiskSpaceLimit, 1);
						status = ResourceStatusCode.Warn;
					}
				}
			}
			else
			{
				logText = "The monitoring settings are not correct, verify that the free disk threshold is properly set";
				status = ResourceStatusCode.Unknown;
			}

			return status;
		}
	}
}
