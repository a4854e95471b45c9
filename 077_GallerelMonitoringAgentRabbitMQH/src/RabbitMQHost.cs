using Gallerel.MonitoringAgent.RabbitMQ;
using Gallerel.MonitoringAgent.RabbitMQ.Models.Settings;

namespace Gallerel.MonitoringAgent.RabbitMQHost
{
  public partial class RabbitMQHost
  {
    /// <summary>
    /// Reads the whole model, changes only Environment and writes the whole model back; the host
    /// reads it on its next start.
    /// </summary>
    public static void SetEnvironment(string environment)
    {
      var settings = ServiceApi.ReadFromSettingsFileJson<SettingsModel>();
      settings.Environment = environment;
      ServiceApi.WriteToSettingsFileJson(settings);
    }
  }
}
