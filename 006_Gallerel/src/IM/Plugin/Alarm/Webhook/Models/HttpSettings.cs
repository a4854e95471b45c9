/*
 * Holds the webhook settings that HttpAlarm parses from JSON on each call.
 */
using Newtonsoft.Json;

namespace IM.Plugin.Alarm.Webhook.Models
{
  public class HttpSettings
  {
    public string WebClientURL { get; set; }
    public string URL { get; set; }
    public bool Compress { get; set; }
    public string TestURL { get; set; }
  }
}
