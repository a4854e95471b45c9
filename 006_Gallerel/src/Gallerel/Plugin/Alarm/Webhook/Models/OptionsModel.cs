using Gallerel.Libraries.Model.Config.SystemParameters;

namespace Gallerel.Plugin.Alarm.Webhook.Models;

/// <summary>
/// The alarm's specific options, as the options form (SchemaOptionsJsonHelper) stores them: an
/// empty URL and UseDefaultSendOn keep the default plugin's values.
/// </summary>
public class OptionsModel
{
    public string URL { get; set; }

    public bool Compress { get; set; }

    public List<HTTPHeader> HTTPHeaders { get; set; }

    public bool UseDefaultSendOn { get; set; }

    public bool SendOnOK { get; set; }

    public bool SendOnWarning { get; set; }

    public bool SendOnError { get; set; }

    public bool SendOnUnavailable { get; set; }

    public bool SendOnSourceError { get; set; }

    public Authentication Authentication { get; set; }
}
