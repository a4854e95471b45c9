/*
 * Fills a QueuedAlarm's AlarmName and MonitorViews from the JSON in its Data field. Describe
 * parses Data once and walks it with small case-insensitive helpers. These return null for
 * anything missing or of the wrong JSON type, so a malformed or partial payload leaves fields
 * empty instead of throwing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Surfaces what an alarm breached, from the data the webhook posted WITH the alarm.
///
/// Name and status read straight out of the posted JSON rather than through the runtime object model
/// (Gallerel.Models.Alarm -> AlarmObject -> Status), so the new columns are filled even when that
/// deserialization fails on a view it cannot make sense of.
///
/// MonitorViews come from AlarmObject, which is what Status is computed from, so the Monitor View and
/// the overall Status on a row cannot disagree.
/// </summary>
public static class QueuedAlarmDataReader
{
	public static void Describe(QueuedAlarm item)
	{
		if (item == null) { return; }

		//A fresh list every time, so viewing and refreshing a queued alarm cannot duplicate entries.
		item.MonitorViews = [];

		// MonitorViews has already been reset above, so Data that cannot be parsed, or is not a
		// JSON object, leaves an empty list.
		var payload = Parse(item.Data);
		if (payload == null) { return; }

		// An AlarmName that is already set is kept; only an empty one is filled from Alarm.Name.
		if (string.IsNullOrEmpty(item.AlarmName))
		{
			item.AlarmName = Text(Child(payload, "Alarm"), "Name");
		}

		var monitorViews = Child(payload, "AlarmObject")?.GetValue("MonitorViews", System.StringComparison.OrdinalIgnoreCase) as JArray;
		if (monitorViews == null) { return; }

		//Children<JObject>() skips views without an object behind them.
		foreach (var view in monitorViews.Children<JObject>())
		{
			//Prefer the copy.
			var status = Child(view, "StatusCode");

			// Example: a view {"MonitorViewId":3,"StatusCode":{"StatusCode":2,"Name":"Error"}}
			// gives StatusCode 2 and StatusName Error. With "StatusCode":2 it gives StatusCode 2
			// and no StatusName.
			item.MonitorViews.Add(new QueuedAlarmMonitorView
			{
				MonitorViewId = Number(view, "MonitorViewId"),
				Name = Text(view, "Name"),
				StatusCode = status != null ? Number(status, "StatusCode") : Number(view, "StatusCode"),
				StatusName = status != null ? Text(status, "Name") : null,
			});
		}
	}

	private static JObject Parse(string json)
	{
		if (string.IsNullOrWhiteSpace(json)) { return null; }

		try
		{
			return JToken.Parse(json) as JObject;
		}
		catch (JsonException)
		{
			return null;
		}
	}

	private static JObject Child(JObject parent, string name)
	{
		return parent?.GetValue(name, System.StringComparison.OrdinalIgnoreCase) as JObject;
	}

	private static string Text(JObject parent, string name)
	{
		var token = parent?.GetValue(name, System.StringComparison.OrdinalIgnoreCase);
		// Only JSON strings count, so a number such as 5 under Name yields null, not "5".
		return token?.Type == JTokenType.String ? token.Value<string>() : null;
	}

	private static int? Number(JObject parent, string name)
	{
		var token = parent?.GetValue(name, System.StringComparison.OrdinalIgnoreCase);
		// Only integer tokens count, so 2.0 or "2" yields null.
		return token?.Type == JTokenType.Integer ? token.Value<int>() : null;
	}
}
