namespace Gallerel.Libraries.Model.Config.SystemParameters
{
    /// <summary>
    /// System parameter model for dashboard plugin iframe sandbox capabilities.
    /// </summary>
    public class DashboardPluginSettings
    {
        /// <summary>
        /// Gets or sets a value indicating whether plugin scripts are allowed at all.
        /// </summary>
        public bool AllowScripts { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether plugins may load script from an external source.
        /// </summary>
        public bool AllowExternalScripts { get; set; } = false;

        /// <summary>
        /// Gets or sets a value indicating whether plugins may run inline script written in the configuration field.
        /// </summary>
        public bool AllowInlineScripts { get; set; } = false;

        /// <summary>
        /// Gets or sets a value indicating whether plugins may load external content through iframes.
        /// </summary>
        public bool AllowExternalContent { get; set; } = false;

        /// <summary>
        /// Gets or sets a value indicating whether plugins may make external calls (fetch, XMLHttpRequest, WebSocket).
        /// </summary>
        public bool AllowExternalCalls { get; set; } = false;
    }
}
