namespace Gallerel.Libraries.Model.Config.SystemParameters;

/// <summary>
/// Only AllowScripts is on by default. Inline scripts, external content, external scripts and fetch
/// calls stay off until they are set explicitly.
/// </summary>
public class DashboardPluginSettings
{
    /// <summary>
    /// DashboardPlugin content is allowed to consume scripts (being loaded)?
    /// Additional restrictions will apply to Allow Inline Scripts and External Sources.
    /// </summary>
    public bool AllowScripts { get; set; } = true; // Defaults to true. Allowed.

    /// <summary>
    /// DashboardPlugin content is allowed to consume Inline scripts aka typing "script" code directly into plugin text area?
    /// </summary>
    public bool AllowInlineScripts { get; set; }

    /// <summary>
    /// DashboardPlugin content is allowed to consume External content?
    /// </summary>
    public bool AllowExternalContent { get; set; }

    /// <summary>
    /// DashboardPlugin content is allowed to consume External Scripts being loaded from URL etc.
    /// Example: <script src="https://code.jquery.com/jquery-3.7.1.min.js" />
    /// </summary>
    public bool AllowExternalScripts { get; set; }

    /// <summary>
    /// DashboardPlugin content is allowed to call fetch from the used plugin type. 
    /// Security must be defined inline in content.
    /// </summary>
    public bool AllowExternalCalls { get; set; }

}
