/*
 * Starts the process either as a Windows service or as a console program. When it is not
 * user-interactive, Main hands a LogicAppsHost to ServiceBase.Run. In a console with arguments, it
 * applies each /setenvironment= argument to the settings file and never starts the service. With
 * no arguments, it registers a console control handler, runs Init and blocks. Two events form a
 * handshake: the handler sets TerminationRequestedEvent and waits on TerminationCompletedEvent,
 * which Main sets only after stopping the service.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;

namespace Gallerel.MonitoringAgent.LogicAppsHost
{
    internal static class Service
    {
        //
        // Event set when the process is terminated.
        //
        private static readonly ManualResetEvent TerminationRequestedEvent =
            new ManualResetEvent(false);

        //
        // Event set when the process terminates.
        //
        private static readonly ManualResetEvent TerminationCompletedEvent =
            new ManualResetEvent(false);
        /// <summary>
        /// Kept in a static field so the delegate passed to native code stays referenced and is not
        /// garbage collected while Windows can still call it.
        /// </summary>
        private static readonly HandlerRoutine ConsoleCtrlHandler = ConsoleCtrlCheck;


        [DllImport("Kernel32")]
        public static extern bool SetConsoleCtrlHandler(HandlerRoutine Handler, bool Add);

        /// <summary>
        /// The values follow the Win32 console control codes: 0, 1 and 2, then 5 and an implicit 6
        /// for shutdown.
        /// </summary>
        public enum CtrlTypes
        {
            CTRL_C_EVENT = 0,
            CTRL_BREAK_EVENT,
            CTRL_CLOSE_EVENT,
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT
        }

        public delegate bool HandlerRoutine(CtrlTypes CtrlType);

        private static void Main(string[] args)
        {
            // A non-interactive process is the one launched by the service control manager.
            if (Environment.UserInteractive == false)
            {
                var servicesToRun = new ServiceBase[] { new LogicAppsHost() };
                ServiceBase.Run(servicesToRun);
            }
            else
            {
                try
                {
                    //
                    //Console Application
                    //
                    LogicAppsHost serviceToRun = null;

                    Console.WriteLine("Gallerel Monitoring Agent Logic Apps {0}", Assembly.GetExecutingAssembly().GetName().Version);
                    Console.WriteLine("In console mode");

                    // Any argument switches to settings-edit mode; arguments that do not match the
                    // prefix are ignored.
                    if (args != null && args.Count() > 0)
                    {
                        const string spElements = "/setenvironment=";
                        // Equals 16, the length of the prefix, which is the offset where the value
                        // starts.
                        var spLenght = spElements.Length;

                        foreach (var arg in args)
                        {
                            // The match is case-insensitive and the prefix must lead the argument,
                            // as the value is cut at a fixed offset of 16.
                            if(arg.ToLower().StartsWith("/setenvironment=", StringComparison.Ordinal))
                            {
                                // Only the comparison is lowercased, so the value keeps its case:
                                // /SetEnvironment="Prod" gives "Prod" after Substring(16), then
                                // Prod once the quotes are removed. Each match rewrites the file,
                                // so the last one wins.
                                LogicAppsHost.SetEnvironment(arg.Substring(spLenght).Replace("\"", ""));
                                Console.WriteLine($"Updated Environment to " + arg.Substring(spLenght).Replace("\"", ""));
                            }
                        }
                    
                        Console.WriteLine("Press any key to quit");

                        // Waits for a key whether or not any argument matched.
                        Console.ReadKey(true);
                    }
                    else
                    {
                        // Registered before the service starts so that any of the handled console
                        // events leads to the stop sequence below.
                        SetConsoleCtrlHandler(ConsoleCtrlHandler, true);
                        Console.Write("Starting the service... ");
                        serviceToRun = new LogicAppsHost();
                        serviceToRun.Init(); //Calling the InIT method.

                        Console.WriteLine("OK!");
                        Console.WriteLine("Press CTRL+C, CTRL+BREAK or suppress the application to exit");

                        // Blocks the main thread until ConsoleCtrlCheck sets the event.
                        TerminationRequestedEvent.WaitOne();

                        Console.Write("Stopping the service... ");
                        serviceToRun?.Stop();
                        Console.WriteLine("OK!");


                        // Releases the handler thread waiting in ConsoleCtrlCheck, so it returns
                        // only after the stop has finished.
                        TerminationCompletedEvent.Set();
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("");
                    Console.WriteLine("Unhandled exception thrown: ");
                    Console.Error.WriteLine(e.ToString());
                    Console.WriteLine("Press any key to quit");
                    Console.ReadKey(true);
                    // Rethrown only after a key press, so the message stays on screen before the
                    // process ends.
                    throw;
                }
            }
        }

        //
        // Console events handler.
        //
        private static bool ConsoleCtrlCheck(CtrlTypes ctrlType)
        {
            // All five listed types set the same event; any other value skips the switch but still
            // waits below.
            switch (ctrlType)
            {
                case CtrlTypes.CTRL_C_EVENT:
                    TerminationRequestedEvent.Set();
                    break;
                case CtrlTypes.CTRL_BREAK_EVENT:
                    TerminationRequestedEvent.Set();
                    break;
                case CtrlTypes.CTRL_CLOSE_EVENT:
                    TerminationRequestedEvent.Set();
                    break;
                case CtrlTypes.CTRL_LOGOFF_EVENT:
                    TerminationRequestedEvent.Set();
                    break;
                case CtrlTypes.CTRL_SHUTDOWN_EVENT:
                    TerminationRequestedEvent.Set();
                    break;
            }

            // Wait for the shutdown process to complete.
            TerminationCompletedEvent.WaitOne();

            // Returning true reports the event as handled to Windows.
            return true;
        }
    }
}
