using System;
using System.Configuration;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;

using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Models;
using Gallerel.Service.CloudLoggerService;
using Gallerel.Service.CloudLoggerService.Models;
using Gallerel.Service.CloudLoggerService.Models.Settings;

using SettingsModel = Gallerel.Service.CloudLoggerService.Models.Settings.SettingsModel;


namespace Gallerel.Service.CloudLoggerServiceHost {

    public class CloudLoggerServiceHost : SimpleServiceBase {

        private Core _core;
        /// <summary>
        /// Hides the base class settings field. Init and the loggers work on this field, not on the
        /// base one.
        /// </summary>
        new private IServiceSettings _settings;
        private readonly bool _isUserInteractive;

        private System.ComponentModel.IContainer components = null;


        public CloudLoggerServiceHost() : base("Cloud Logger Service") {
            // Captured once at construction. Init copies it into every settings object it builds,
            // so a service started by the Service Control Manager carries the non-interactive
            // flag.
            this._isUserInteractive = Environment.UserInteractive;

            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }


        protected override void OnStart(string[] args) {
            // In case we start as a service, we need to update settings on OnStart since OnStart(..) is called by Windows.
            // Update settings IsUserInteractive according to indata from service setup, Windows Services console or Started from SQL Server.
            this.Init();
        }


        protected override void OnStop() {
            // Assumes Init succeeded. If Init threw, _core is still null and this call fails.
            this._core.Stop();
        }


        /// <summary>
        /// Called from OnStart when running as a service and directly from Main in console mode.
        /// Settings must exist before Core is created, because Core takes them by reference.
        /// </summary>
        public override void Init() {

            try {
                // ** Settings **
                this._settings = new ExtendedServiceSettings {
                    ServiceName = base.ServiceName,
                    IsUserInteractive = this._isUserInteractive,
                };

                // Read Settings
                var settings = Core.ReadFromSettingsFileJson<SettingsModel>();

                // Update Settings version to Version in AssemblyInfo
                string oldVersion = settings.Version;
                // The version is compared before and after the refresh, so the file is only
                // rewritten when the refresh actually changed the version.
                settings = Core.RefreshToLatestVersion(settings);

                // If version was updated, save corrected json-file.
                if(oldVersion != settings.Version) {
                    Core.WriteToSettingsFileJson(settings);
                }

                // Update Settings to service settings
                ServiceApi.UpdateServiceSettingsFromModel(ref this._settings, settings);

                // ** Start polling **
                this._core = new Core(ref this._settings);
            }
            catch(ConfigurationErrorsException e) {
                // Logs through a logger built on whatever settings exist at the point of failure,
                // then rethrows so the service start fails instead of running half-configured.
                new Gallerel.Libraries.Service.Loggers.Log4NetLogger(ref this._settings, null).LogError(@"Failed to start the service due to a configuration error", e);
                throw;
            }
            catch(Exception e) {
                
                // Same as above for any other failure, including a missing or unreadable settings
                // file.
                new Gallerel.Libraries.Service.Loggers.Log4NetLogger(ref this._settings, null).LogError(@"Failed to start the service due to a error", e);
                throw;
            }
        }


        protected override void Dispose(bool disposing) {
            if(disposing && (this.components != null)) {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }


        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
        }

    }


    public static class Service {

        public enum CtrlTypes {
            /// <summary>Sent when the process receives a CTRL+C signal.</summary>
            CTRL_C_EVENT = 0,
            /// <summary>Sent when the process receives a CTRL+BREAK signal.</summary>
            CTRL_BREAK_EVENT,
            /// <summary>Sent when the console window of the process is closed.</summary>
            CTRL_CLOSE_EVENT,
            /// <summary>Sent when the system is logging off.</summary>
            /// <remarks>This signal does not indicate which user is logging off, so no assumptions can be made.</remarks>
            CTRL_LOGOFF_EVENT = 5,
            /// <summary>Sent when the system is shutting down.</summary>
            CTRL_SHUTDOWN_EVENT
        }

        public delegate bool HandlerRoutine(CtrlTypes CtrlType);

        private static readonly ManualResetEvent TerminationRequestedEvent = new ManualResetEvent(false);
        /// <summary>
        /// Released by Main only after the host has stopped; ConsoleCtrlCheck blocks on it so the
        /// process is not torn down while the engine is still stopping.
        /// </summary>
        private static readonly ManualResetEvent TerminationCompletedEvent = new ManualResetEvent(false);
        private static readonly HandlerRoutine ConsoleCtrlHandler = ConsoleCtrlCheck;

        [DllImport("Kernel32")]
        public static extern bool SetConsoleCtrlHandler(HandlerRoutine Handler, bool Add);


        /// <summary>
        /// Runs on a thread the system creates for the signal. Every handled signal only requests
        /// termination, then the handler waits until Main has finished stopping, and returning true
        /// marks the signal as handled.
        /// </summary>
        static bool ConsoleCtrlCheck(CtrlTypes ctrlType) {
            switch(ctrlType) {
                    // A signal that the system sends to all processes attached to a console when the user presses CTRL+C,
                    // or when the GenerateConsoleCtrlEvent function specifies the CTRL_C_EVENT signal.
                    // If the user presses CTRL+C while a console application is performing another task
                    // (such as waiting for keyboard input), the handler is invoked in a new thread.
                    case CtrlTypes.CTRL_C_EVENT:
                        TerminationRequestedEvent.Set();
                        break;

                    // A signal that the system sends to all processes attached to a console when the user presses CTRL+BREAK, or
                    // when the GenerateConsoleCtrlEvent function specifies the CTRL_BREAK_EVENT signal.
                    // If the user presses CTRL+BREAK while a console application is performing another task
                    // (such as waiting for keyboard input), the handler is invoked in a new thread.
                    case CtrlTypes.CTRL_BREAK_EVENT:
                        TerminationRequestedEvent.Set();
                        break;

                    // A signal that the system sends to all processes attached to a console when the user
                    // closes the console (either by clicking Close on the console window's window menu,
                    // or by clicking the End Task button command from Task Manager).
                    case CtrlTypes.CTRL_CLOSE_EVENT:
                        TerminationRequestedEvent.Set();
                        break;

                    // A signal that the system sends to all console processes when a user is logging off.
                    // This signal does not indicate which user is logging off, so no assumptions can be made.
                    case CtrlTypes.CTRL_LOGOFF_EVENT:
                        // http://msdn.microsoft.com/en-us/library/windows/desktop/ms683242%28v=vs.85%29.aspx
                        // "A signal that the system sends to all console processes when the system is shutting down."
                        // Fall Thru
                    case CtrlTypes.CTRL_SHUTDOWN_EVENT:
                        TerminationRequestedEvent.Set();
                        break;
                }

            // Signal that we're are done and can exit
            TerminationCompletedEvent.WaitOne();

            return true;
        }


        private static void Main(string[] args) {

            // If we're not running as a user-interactive application, start the service in a normal. way
            if(!Environment.UserInteractive) {
                // STARTS the CloudLoggerServiceHost as a normal background/Windows Service
                ServiceBase.Run(new CloudLoggerServiceHost());
                return;
            }

            // In All other cases we want to start the application as a regular console-application.
            try {
                // Declared before Init so that a host whose Init throws is never stopped; the
                // exception goes to the catch block instead.
                CloudLoggerServiceHost serviceHost = null;
                Console.WriteLine(@"Gallerel Service Cloud Logger Service {0}", Assembly.GetExecutingAssembly().GetName().Version);
                Console.WriteLine(@"In console mode");

                // Registers a handler for CTRL+C, CTRL+BREAK, CLOSE, LOGOFF and SHUTDOWN so the service can be stopped properly.
                SetConsoleCtrlHandler(ConsoleCtrlHandler, true);

                Console.Write(@"Starting the service... ");
                serviceHost = new CloudLoggerServiceHost();
                serviceHost.Init();
                Console.WriteLine(@"OK!");

                Console.WriteLine(@"Press CTRL+C, CTRL+BREAK or suppress the application to exit");
                // Blocks the main thread until one of the console signals arrives through
                // ConsoleCtrlCheck.
                TerminationRequestedEvent.WaitOne();

                Console.Write(@"Stopping the service... ");
                serviceHost?.Stop();
                Console.WriteLine(@"OK!");

                // Signal that we're are done and can exit
                TerminationCompletedEvent.Set();
            }
            catch(Exception e) {
                Console.WriteLine(@"");
                Console.WriteLine(@"Unhandled exception thrown: ");
                Console.Error.WriteLine(e.ToString());
                Console.WriteLine(@"Press any key to quit");
                Console.ReadKey(true);
                // Rethrown after the key press so the process still ends with the original
                // exception.
                throw;
            }
        }

    }

}
