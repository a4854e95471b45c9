/*
 * Groups monitor events for one resource in a List, with Previous and Next events held apart from
 * it.
 */
using System;
using System.Collections.Generic;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Model.Log;

[Serializable]
public class MonitorEventInTimeSpan
{
	public MonitorEvent Previous { get; set; }
	public MonitorEvent Next { get; set; }

	public List<MonitorEvent> List { get; set; }

	public Resource Resource { get; set; }
}
