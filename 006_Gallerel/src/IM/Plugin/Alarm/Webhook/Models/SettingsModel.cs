/*
 * Serializable settings shape with defaults. HttpAlarm uses it to produce default settings and to
 * fill in the Version when stored settings are migrated.
 */
using Newtonsoft.Json;

namespace IM.Plugin.Alarm.Webhook.Models
{
  public class SettingsModel
  {  
    public SettingsModel()
    {

    }

    /// <summary>
    /// Supplies the values returned by HttpAlarm.Settings when no settings have been stored.
    /// </summary>
    public static SettingsModel DefaultSettingsModel()
    {
      var model = new SettingsModel();

      model.WebClientURL = "http://localhost/Gallerel/Test/WebClient";
      model.Version = "1";
      model.URL = "https://webhook.example/logapi/api";
      model.Compress = false;
      model.TestURL = "https://webhook.example/test/logapi/api";

      return model;
    }
    
    #region Properties

    /// <summary>
    /// UpdateSettings sets this to "1" when it is missing.
    /// </summary>
    public string Version { get; set; }
    public string WebClientURL { get; set; }
    public string URL { get; set; }
    public bool Compress { get; set; }
    public string TestURL { get; set; }

    #endregion
  }
}
