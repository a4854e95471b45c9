/*
 * Entry point that chooses between console mode and Windows service mode. In service mode it hands
 * a LogicAppsHost to the service controller. In console mode, any arguments only update the
 * environment setting and then wait for a key, while no arguments starts the host through Init. In
 * that case the main thread blocks on TerminationRequestedEvent until a console control event
 * arrives, then stops the host and sets TerminationCompletedEvent. The control handler sets the
 * first event and then waits on the second, so it returns only after the stop has finished.
 */
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;

namespace Gallerel.Agent.LogicAppsHost
{
    static class Service
    {
        private static readonly ManualResetEvent TerminationRequestedEvent;
        private static readonly ManualResetEvent TerminationCompletedEvent;
        /// <summary>
        /// Kept in a static field so the delegate is not garbage-collected while native code still
        /// holds its pointer.
        /// </summary>
        private static HandlerRoutine ConsoleCtrlHandler;

        /// <summary>
        /// The values follow the Windows console control codes, where 3 and 4 are skipped, so
        /// logoff is 5 and shutdown is 6.
        /// </summary>
        public enum CtrlTypes
        {
            CTRL_C_EVENT = 0,
            CTRL_BREAK_EVENT,
            CTRL_CLOSE_EVENT,
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT
        }

        [DllImport("Kernel32", EntryPoint = "SetConsoleCtrlHandler")]
        public static extern bool SetConsoleCtrlHandler(HandlerRoutine Handler, bool Add);
        public delegate bool HandlerRoutine(CtrlTypes CtrlType);

        static Service()
        {
            TerminationRequestedEvent = new ManualResetEvent(false);
            TerminationCompletedEvent = new ManualResetEvent(false);
        }

        private static void Main(string[] args)
        {
            // https://learn.microsoft.com/en-us/dotnet/framework/network-programming/tls

            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

            if (System.Environment.UserInteractive)
            {
                try
                {
                    LogicAppsHost service = null;

                    System.Console.WriteLine("Gallerel Agent Azure Logic Apps {0}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
                    System.Console.WriteLine("In console mode");                    

                    // With arguments, only settings are changed and no service is started;
                    // arguments that are not recognized are ignored.
                    if (args != null && args.Count() > 0)
                    {
                        // The prefix is 16 characters, so "/SetEnvironment=Test" yields "Test".
                        var offset = "/setenvironment=".Length;
                        foreach (var arg in args)
                        {
                            // The argument is lowercased only for the match, and the value is cut
                            // from the original argument, so it keeps its case.
                            if (arg.ToLower().StartsWith("/setenvironment=", System.StringComparison.Ordinal))
                            {
                                LogicAppsHost.SetEnvironment(arg.Substring(offset).Replace("\"", "")); // in case shell or PoSH interpret leading quotes and pass them along as part of the parameter.
                                System.Console.WriteLine("Updated Environment to " + arg.Substring(offset).Replace("\"", ""));
                            }
                        }

                        System.Console.WriteLine("Press any key to quit");
                        System.Console.ReadKey(true);
                    }
                    else
                    {
                        // The handler is registered before Init so that a control event during
                        // startup still sets the request event.
                        ConsoleCtrlHandler = new HandlerRoutine(ConsoleCtrlCheck);
                        SetConsoleCtrlHandler(ConsoleCtrlHandler, true);

                        System.Console.Write("Starting the service... ");
                        service = new LogicAppsHost();
                        service.Init();
                        System.Console.WriteLine("OK!");

                        System.Console.WriteLine("Press CTRL+C, CTRL+BREAK or suppress the application to exit");
                        TerminationRequestedEvent.WaitOne();

                        System.Console.Write("Stopping the service... ");
                        // The cast calls ServiceBase's public Stop, which leads to the host's
                        // OnStop.
                        if (service != null) ((System.ServiceProcess.ServiceBase)service).Stop();
                        System.Console.WriteLine("OK!");
                        // Releases the handler thread that is waiting in ConsoleCtrlCheck.
                        TerminationCompletedEvent.Set();
                    }
                }
                catch (System.Exception ex)
                {
                    System.Console.WriteLine("");
                    System.Console.WriteLine("Unhandled exception thrown: ");
                    System.Console.Error.WriteLine(ex.ToString());
                    System.Console.WriteLine("Press any key to quit");
                    System.Console.ReadKey(true);

                    // Rethrown after the key press so the process still ends with the unhandled
                    // exception.
                    throw;
                }
            }
            else
            {
                // Not interactive, so the process was started by the service controller.
                var servicesToRun = new System.ServiceProcess.ServiceBase[]
                {
                    new LogicAppsHost()
                };

                System.ServiceProcess.ServiceBase.Run(servicesToRun);
            }
        }
        /// <summary>
        /// Runs on a thread created by the system for each control event. Each listed type sets the
        /// request event, and returning true marks the event as handled.
        /// </summary>
        private static bool ConsoleCtrlCheck(CtrlTypes ctrlType)
        {
            switch (ctrlType)
            {
                case CtrlTypes.CTRL_C_EVENT:
                    TerminationRequestedEvent.Set();
                    break;

                case CtrlTypes.CTRL_BREAK_EVENT:
                    TerminationRequestedEvent.Set();
                    break;

                    // user is closing the console application
                case CtrlTypes.CTRL_CLOSE_EVENT:
                    TerminationRequestedEvent.Set();
                    break;
                // user logs off or shuts down windows
                case CtrlTypes.CTRL_LOGOFF_EVENT:
                case CtrlTypes.CTRL_SHUTDOWN_EVENT:
                    TerminationRequestedEvent.Set();
                    break;

                default:
                    break;
            }

            // Every event type, listed or not, waits here until Main has stopped the host.
            TerminationCompletedEvent.WaitOne();
            return true;
        }
    }
}
