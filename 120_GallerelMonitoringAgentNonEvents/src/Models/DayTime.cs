/*
 * Pairs a weekday with a time of day kept as unparsed text.
 */
using System;

namespace Gallerel.MonitoringAgent.NonEvents.Models
{
	public class DayTime
	{
		public DayOfWeek DayOfWeek { get; set; }

		public string Time { get; set; }
	}
}
