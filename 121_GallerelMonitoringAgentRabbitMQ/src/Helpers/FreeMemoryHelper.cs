/*
 * Rates a node's memory use against its RabbitMQ memory limit. In Fixed mode the warning and error
 * limits are megabytes of headroom. In Percent mode the warning and error quotas are percentages
 * of free memory. Null settings give Unknown. An unmatched evaluation type stays Ok with empty
 * text.
 */
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.RabbitMQ.Utils.Model;
using Gallerel.MonitoringAgent.RabbitMQ.Models.Data;
using Gallerel.MonitoringAgent.RabbitMQ.Models.Settings;

namespace Gallerel.MonitoringAgent.RabbitMQ.Helpers
{
	public static class FreeMemoryHelper
	{
		public const long Kilobyte = 1024;
		public const long Megabyte = 1024 * 1024;

		internal static ResourceStatusCode EvaluateFreeMemory(QuotaLimit settings, Node node, out string logText)
		{
			logText = "";
			var status = ResourceStatusCode.Ok;

			if (settings != null)
			{
				if (settings.EvaluationType == EvaluationType.Fixed)
				{
					// This is an Error when headroom falls under ErrorLimit MB. For example, with
					// a 1024 MB limit and ErrorLimit 100, use above 924 MB is an Error.
					if (node.MemoryUsed > node.MemoryLimit - (settings.ErrorLimit * Megabyte))
					{
						logText = "Error, the memory free is below the threshold of " + Doubles.ConvertByteSizeToString(settings.ErrorLimit * Megabyte, 1) +
							" of the memory limit " + Doubles.ConvertByteSizeToString(node.MemoryLimit, 1);
						status = ResourceStatusCode.Error;
					}
					else if (node.MemoryUsed > node.MemoryLimit - (settings.WarningLimit * Megabyte))
					{
						logText = "Warning, the memory free is below the threshold of " + Doubles.ConvertByteSizeToString(settings.WarningLimit * Megabyte, 1) +
							" of the memory limit " + Doubles.ConvertByteSizeToString(node.MemoryLimit, 1);
						status = ResourceStatusCode.Warn;
					}
				}
				else if (settings.EvaluationType == EvaluationType.Percent)
				{
					// The free percentage is 100 minus use as a percent of the limit. For example,
					// 900 used of 1000 gives 10% free, which is an Error if ErrorQuota is 15.
					if (100 - ((double)node.MemoryUsed / node.MemoryLimit) * 100 < settings.ErrorQuota)
					{
						logText = $"Error, the memory free is below the threshold of {settings.ErrorQuota}% of the RabbitMQ memory limit {Doubles.ConvertByteSizeToString(node.MemoryLimit, 1)}";
						status = ResourceStatusCode.Error;
					}
					else if (100 - ((double)node.MemoryUsed / node.MemoryLimit) * 100 < settings.WarningQuota)
					{
						logText = $"Warning, the memory free is below the threshold of {settings.WarningQuota}% of the RabbitMQ memory limit {Doubles.ConvertByteSizeToString(node.MemoryLimit, 1)}";
						status = ResourceStatusCode.Warn;
					}
				}
			}
			else
			{
				logText = "The monitoring settings are not correct, verify that the free memory threshold is properly set";
				status = ResourceStatusCode.Unknown;
			}

			return status;
		}
	}
}
