/*
 * One custom HTTP header configured for webhook delivery requests.
 */
using Newtonsoft.Json;

namespace Gallerel.Plugin.Alarm.Webhook.Models;

public class HTTPHeader
{
    public string Key { get; set; }
    public string Value { get; set; }

    public bool Enabled { get; set; } = true;
}
