using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;

namespace Gallerel.MonitoringAgent.MuleHost {
    public static class Service {
        #region Console Application
        /// <summary>
        /// Handshake between the console handler and Main: the first signals that exit was
        /// requested, the second that the service has stopped.
        /// </summary>
        private static readonly ManualResetEvent TerminationRequestedEvent = new ManualResetEvent(false);
        private static readonly ManualResetEvent TerminationCompletedEvent = new ManualResetEvent(false);
        private static readonly HandlerRoutine ConsoleCtrlHandler = ConsoleCtrlCheck;

        /// <summary>
        /// Values follow the Windows console control codes; 3 and 4 are not defined, hence the jump
        /// to 5.
        /// </summary>
        public enum CtrlTypes {
            CTRL_C_EVENT = 0,
            CTRL_BREAK_EVENT,
            CTRL_CLOSE_EVENT,
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT
        }

        public delegate bool HandlerRoutine(CtrlTypes CtrlType);

        [DllImport("Kernel32")]
        public static extern bool SetConsoleCtrlHandler(HandlerRoutine Handler, bool Add);

        private static bool ConsoleCtrlCheck(CtrlTypes ctrlType) {
            switch ( ctrlType ) {
                case CtrlTypes.CTRL_C_EVENT:
                    TerminationRequestedEvent.Set();
                    break;
                case CtrlTypes.CTRL_BREAK_EVENT:
                    TerminationRequestedEvent.Set();
                    break;
                case CtrlTypes.CTRL_CLOSE_EVENT:
                case CtrlTypes.CTRL_LOGOFF_EVENT:
                case CtrlTypes.CTRL_SHUTDOWN_EVENT:
                    TerminationRequestedEvent.Set();
                    break;
            }

            // Windows calls this handler on its own thread; it blocks until Main has stopped the
            // service, so the process is not ended mid-cleanup. Returning true marks the event
            // handled.
            TerminationCompletedEvent.WaitOne();

            return true;
        }
        #endregion

        #region Main Method
        private static void Main(string[] args) {
            if ( !Environment.UserInteractive ) {
                // running as service
                ServiceBase.Run(new ServiceBase[] { new MuleHost() });
            }
            else {
                // running as console app
                MuleHost service = null;

                try {
                    Console.WriteLine("Gallerel Monitoring Agent Mule {0}", Assembly.GetExecutingAssembly().GetName().Version);
                    Console.WriteLine("In console mode");

                    // Add run switch to change default setting for Environment
                    // /setenvironment="Development" Sett environment to Development
                    if ( args != null && args.Count() > 0 ) {
                        var flagLength = "/setenvironment=".Length;

                        foreach ( var arg in args ) {
                            // The match ignores case, and the value is everything after the first
                            // 16 characters with quotes removed, e.g. /SetEnvironment="Test" gives
                            // Test.
                            if ( arg.ToLower().StartsWith("/setenvironment=", StringComparison.Ordinal) ) {
                                MuleHost.SetEnvironment(arg.Substring(flagLength).Replace("\"", ""));

                                Console.WriteLine($"Updated Environment to {arg.Substring(flagLength).Replace("\"", "")}");
                            }
                        }

                        Console.WriteLine("Press any key to quit");
                        Console.ReadKey(true);
                    }
                    else {
                        // Registered before Init, so a termination request during start-up stays
                        // signalled and is acted on once start-up finishes.
                        SetConsoleCtrlHandler(ConsoleCtrlHandler, true);

                        Console.Write("Starting the service... ");

                        service = new MuleHost();
                        service.Init();

                        Console.WriteLine("OK!");
                        Console.WriteLine("Press CTRL+C, CTRL+BREAK or suppress the application to exit");

                        // wait for termination is requested
                        TerminationRequestedEvent.WaitOne();

                        Console.Write("Stopping the service... ");

                        service?.Stop();

                        Console.WriteLine("OK!");

                        // service cleanup is complete
                        TerminationCompletedEvent.Set();
                    }
                }
                catch ( Exception ex ) {
                    Console.WriteLine("");
                    Console.WriteLine("Unhandled exception thrown: ");
                    Console.Error.WriteLine(ex.ToString());
                    Console.WriteLine("Press any key to quit");
                    Console.ReadKey(true);

                    throw;
                }
            }
        }
        #endregion
    }
}
