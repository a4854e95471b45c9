/*
 * Exposes one shared, thread-synchronized settings object derived from ApplicationSettingsBase; it
 * declares no setting properties of its own, so it carries only what the base class provides.
 */
using System.CodeDom.Compiler;
using System.Configuration;


namespace Gallerel.MonitoringAgent.WindowsServerHost
{

    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.11.0.0")]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal sealed class App : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the new instance so access from several threads is serialized, and
        /// Default returns this same wrapper every time.
        /// </summary>
        private static App defaultInstance = ((App)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new App())));
        
        public static App Default {
            get {
                return defaultInstance;
            }
        }
    }
}
