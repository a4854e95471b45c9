/*
 * Alarm plugin that posts an alarm as JSON, optionally compressed, to an HTTP endpoint set in the
 * plugin's settings. ExecuteAlarm and ExecuteTestAlarm both call Worker, which differs only in the
 * target URL and a "[Test] " message tag. Worker parses the settings into the shared _httpSettings
 * field, fills in alarm fields, sends a POST and records the outcome as AlarmHistory entries. Any
 * WebException from the response goes through HandleException, and GetExceptionFromDistribution
 * merges the collected errors into the returned AlarmDistribution. Because _httpSettings is
 * overwritten on every call, calls on the same instance share it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IM.Libraries.Plugins.Core.Alarms;
using IM.Libraries.Plugins.Core.Alarms.Models;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Plugin.Alarm.Webhook.Helpers;
using IM.Plugin.Alarm.Webhook.Helpers;
using IM.Plugin.Alarm.Webhook.Models;
using IM.Libraries.Plugins.Core.AlarmPlugin.Models;

namespace IM.Plugin.Alarm.Webhook
{
  public sealed class HttpAlarm : AlarmPluginDistribution
  {
    /// <summary>
    /// Replaced by LoadHttpSettings on every Worker call; HandleException reads the URLs from
    /// whatever was loaded last.
    /// </summary>
    private HttpSettings _httpSettings = new HttpSettings();
    
    #region Init

    public HttpAlarm()
    {

    }

    #endregion

    #region Plugin properties

    public override Guid PluginGUID
    {
      get
      {
        return Guid.Parse("CB6FBDFB-DDDE-4D4C-9714-A446CA573BCB");
      }
    }

    public override string Name
    {
      get
      {
        return "Webhook";
      }
    }

    public override string Description
    {
      get
      {
        return "Sends a alarm object in raw JSON or compressed GZIP base64 format to a specified HTTP Endpoint";
      }
    }

    public override string Version
    {
      get
      {
        Assembly assembly = Assembly.GetExecutingAssembly();
        // Reads the file version resource of the assembly file on disk; this is null if the file
        // has no version resource.
        FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(assembly.Location);
        return fvi.FileVersion;
      }
    }

    public override bool UsingStylesheet
    {
      get
      {
        return false;
      }
    }

    public override LightStylesheet Stylesheet
    {
      get
      {
        return null;
      }
    }

    public override string Settings
    {
      get
      {
        // Serializes the defaults as compact JSON; UpdateSettings returns this when it is given no
        // settings.
        var settings = JObject.FromObject(SettingsModel.DefaultSettingsModel());

        return settings.ToString(Formatting.None);
      }
    }

    public override string SettingsSchema => SchemaJsonHelper.GetSettingsSchema();

    #endregion

    public SettingsModel LoadHttpSettings(string jsonSettings)
    {
      // Invalid JSON throws here. A missing key makes SelectToken return null, so the matching
      // string setting becomes null.
      var stuff = JToken.Parse(jsonSettings);

      this._httpSettings.WebClientURL = (string)stuff.SelectToken("WebClientURL");
      this._httpSettings.URL = (string)stuff.SelectToken("URL");
      this._httpSettings.TestURL = (string)stuff.SelectToken("TestURL");
      // A JSON boolean cast to string gives "True" or "False", which bool.Parse accepts; a missing
      // Compress key passes null and throws.
      this._httpSettings.Compress = bool.Parse((string)stuff.SelectToken("Compress"));

      if (this._httpSettings.WebClientURL.Last() != '/')
      {
        this._httpSettings.WebClientURL = this._httpSettings.WebClientURL + @"/";
      }

      var model = new SettingsModel();

      return model;
    }

    /// <summary>
    /// Migrates stored settings: empty or whitespace input gets the defaults, and input without a
    /// Version gets Version "1". Because the model is re-serialized, only SettingsModel's
    /// properties are kept. Input that already has a Version is returned unchanged.
    /// </summary>
    public override string UpdateSettings(string settings)
    {
      // Update Model to Newest version
      if (string.IsNullOrWhiteSpace(settings))
      {
        return Settings;
      }
      else
      {
        var model = JsonConvert.DeserializeObject<SettingsModel>(settings);

        if (string.IsNullOrWhiteSpace(model.Version))
        {
          model.Version = "1";

          return JsonConvert.SerializeObject(model, Formatting.None);
        }
        else
          return settings;
      }
    }

    public override AlarmDistribution ExecuteAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings)
    {
      var result = Worker(alarm, settings, false);

      return result;
    }

    /// <summary>
    /// Sorts a failed response into three cases: a timeout, an HTTP error response, or any other
    /// transport failure. Each case adds the same message to the history list and to the exception
    /// list, keeping the two lists in step.
    /// </summary>
    private void HandleException(List<Exception> alarmExceptions, List<AlarmHistory> result, List<int> monitorViewIds, WebException ex, bool isTest)
    {
      var tag = isTest ? "[Test] " : "";
      var url = isTest ? this._httpSettings.TestURL : this._httpSettings.URL;

      var errorMessage = "";

      if (ex.Status == WebExceptionStatus.Timeout)
      {
        errorMessage = tag + "Webhook not delivered due to timeout. Exception: " + ex.Message + ", Endpoint: " + url;
        result.Add(AlarmHistory.Error(errorMessage, monitorViewIds));
        alarmExceptions.Add(new Exception(errorMessage));
      }
      else if (ex.Response != null)
      {
        // Requests made with WebRequest.CreateHttp return HttpWebResponse, so this cast holds.
        var statusCode = ((HttpWebResponse)ex.Response).StatusCode;

        try
        {
          // Read Body
          var responseStream = ((HttpWebResponse)ex.Response).GetResponseStream();
          var reader = new StreamReader(responseStream);
          var responseBody = reader.ReadToEnd();
        } catch (Exception)
        { }
        finally
        {
          // Closing the response in finally frees the connection even if reading the body fails.
          ex.Response.Close();
        }

        // A 401 gets its own "secured endpoint" message, while a 304 matches neither branch and
        // adds no entry.
        if (statusCode != HttpStatusCode.NotModified && statusCode != HttpStatusCode.Unauthorized)
        {
          errorMessage = $"{tag}Webhook not delivered. HTTP status code: {statusCode}, Endpoint: {url}";
          result.Add(AlarmHistory.Error(errorMessage, monitorViewIds));
          alarmExceptions.Add(new Exception(errorMessage));
        }
        else if (statusCode == HttpStatusCode.Unauthorized)
        {
          errorMessage = $"{tag}Webhook not delivered due to secured endpoint. HTTP status code: {statusCode}, Endpoint: {url}";
          result.Add(AlarmHistory.Error(errorMessage, monitorViewIds));
          alarmExceptions.Add(new Exception(errorMessage));
        }
      }
      else
      {
        errorMessage = tag + "Webhook not delivered. Exception: " + ex.Message + ", Endpoint: " + url;
        result.Add(AlarmHistory.Error(errorMessage, monitorViewIds));
        alarmExceptions.Add(new Exception(errorMessage));
      }
    }

    /// <summary>
    /// A null return means every step succeeded. Otherwise the messages are joined with " | " and
    /// the first exception becomes the inner one; for example, errors "A" and "B" give "Failed to
    /// send webhook alarm. Errors = A | B". The Count check matters because Aggregate without a
    /// seed throws on an empty list.
    /// </summary>
    private static Exception GetExceptionFromDistribution(List<Exception> alarmExceptions)
    {
      if (alarmExceptions.Count > 0)
      {
        string message = "";

        message = $"Failed to send webhook alarm. Errors = {alarmExceptions.Select(ex => GetAllMessages(ex)).Aggregate((current, next) => current + " | " + next)}";

        var exception = new Exception(message, alarmExceptions.First());
        return exception;
      }

      return null;
    }

    /// <summary>
    /// Walks the inner-exception chain recursively; for example, outer "X" with inner "Y" gives "X,
    /// Inner Error: Y,".
    /// </summary>
    private static string GetAllMessages(Exception ex)
    {
      if (ex.InnerException != null)
      {
        return $"{ex.Message}, Inner Error: {GetAllMessages(ex.InnerException)},";
      }

      return ex.Message;
    }

    public override AlarmDistribution ExecuteTestAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings)
    {
      var result = Worker(alarm, settings, true);

      return result;
    }

    private AlarmDistribution Worker(AlarmObject alarm, string settings, bool isTest)
    {
      // Only null is rejected here; an empty string gets past this check and fails later in
      // JToken.Parse.
      if (settings == null)
      {
        throw new ArgumentNullException($"HTTP Webhook Plugin: parameter 'settings' was null but must be set!");
      }

      LoadHttpSettings(settings);

      var tag = isTest ? "[Test] " : "";
      var url = isTest ? this._httpSettings.TestURL : this._httpSettings.URL;

      // A Created value left at default(DateTime) is treated as unset and replaced with the
      // current UTC time.
      if (alarm.Created == default(DateTime))
      {
        // For ESB, we dont provide the 'Created' field
        alarm.Created = DateTime.UtcNow;
      }

      // The WebClientURL set here already ends in a slash after LoadHttpSettings.
      alarm.WebClientUrl = this._httpSettings.WebClientURL;

      var result = string.Empty;
      var alarmExceptions = new List<System.Exception>();
      var users = new List<LightUser>();
      var histories = new List<AlarmHistory>();
      // These IDs are attached to every history entry, on success and on failure alike.
      var monitorViewIds = alarm.MonitorViews.Select(mv => mv.MonitorViewId).ToList();

      var dataToSend = JsonConvert.SerializeObject(alarm);
      var contentType = "application/json";

      // Compressed output is text rather than JSON, so the content type changes with it.
      if (this._httpSettings.Compress)
      {
        dataToSend = StringCompressor.CompressString(dataToSend);
        contentType = "text/plain";
      }


      var request = WebRequest.CreateHttp(url);
      request.Method = "POST";
      request.ContentType = contentType;

      try
      {
        // ContentLength must be the UTF-8 byte count, not the string length, because non-ASCII
        // characters take more than one byte.
        var postData = Encoding.UTF8.GetBytes(dataToSend);

        request.ContentLength = postData.Length;

        var httpWebRequest = request.GetRequestStream();

        httpWebRequest.Write(postData, 0, postData.Length);
        httpWebRequest.Close();
      }
      catch (Exception ex)
      {
        // A failure while writing the request reaches the caller as an exception instead of being
        // recorded as an error history.
        throw ex;
      }

      try
      {
        // For error status codes GetResponse throws a WebException, which is handled below; other
        // exception types go to the caller.
        using (var httpWebResponse = request.GetResponse())
        {
          var responseStream = httpWebResponse.GetResponseStream();

          using (var responseReader = new StreamReader(responseStream))
          {
            var response = (HttpWebResponse)httpWebResponse;

            // Reaching this line means the response came back without a WebException, and its
            // status code is logged.
            histories.Add(AlarmHistory.OK($"{tag}Webhook successfully delivered. HTTP status code: {response.StatusCode}, Endpoint: {url}", monitorViewIds));
          }
        }
      }
      catch (WebException ex)
      {
        HandleException(alarmExceptions, histories, monitorViewIds, ex, isTest);
      }

      // The history always holds the outcome, and Exception is null only when no error was
      // collected.
      var distrib = new AlarmDistribution()
      {
        History = histories,
        Exception = GetExceptionFromDistribution(alarmExceptions)
      };

      return distrib;
    }
  }
}
