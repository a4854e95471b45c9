namespace Gallerel.MonitoringAgent.DynamicsCRMHost {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.5.0.0")]
    internal sealed partial class App : global::System.Configuration.ApplicationSettingsBase {
        private static App defaultInstance = ((App)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new App())));

        public static App Default {
            get {
                return defaultInstance;
            }
        }
    }
}
