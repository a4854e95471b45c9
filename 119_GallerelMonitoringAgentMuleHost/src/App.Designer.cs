namespace Gallerel.MonitoringAgent.MuleHost {
    /// <summary>
    ///     Provides an application profile for the project.
    /// </summary>
    /// <remarks>
    ///     This code is dynamically regenerated each time the project is built. Do not edit or attempt to change the
    ///     contents of this file manually.
    /// </remarks>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator",
        "17.11.0.0")]
    internal sealed partial class App : global::System.Configuration.ApplicationSettingsBase {
        private static App defaultInstance = (App)global::System.Configuration.ApplicationSettingsBase.Synchronized(new App());

        /// <summary>
        ///     Gets the default settings instance.
        /// </summary>
        public static App Default => defaultInstance;
    }
}
