/*
 * Entry point that runs the SQL host either under the Windows service control manager or, when
 * started interactively, as a console program. In console mode, any command-line arguments turn
 * the run into a settings-only one that applies /setenvironment= values and exits without starting
 * the host. Otherwise it registers a console control handler, calls Init and blocks on
 * TerminationRequestedEvent. The handler sets that event and then waits on
 * TerminationCompletedEvent, which Main sets only after Stop, so the handler does not return
 * before the host has stopped.
 */
using System;
using System.Linq;
using System.Threading;

namespace Gallerel.MonitoringAgent.SQLHost
{
    public static class Service
    {
        static readonly ManualResetEvent TerminationRequestedEvent = new ManualResetEvent(false);
        static readonly ManualResetEvent TerminationCompletedEvent = new ManualResetEvent(false);
        /// <summary>
        /// Kept in a static field so the delegate handed to native code stays referenced for the
        /// life of the process.
        /// </summary>
        static readonly HandlerRoutine ConsoleCtrlHandler = ConsoleCtrlCheck;

        [System.Runtime.InteropServices.DllImport("Kernel32")]
        public static extern bool SetConsoleCtrlHandler(HandlerRoutine Handler, bool Add);

        static void Main(string[] args)
        {
            // UserInteractive is false when the service control manager starts the process, which
            // then drives the host through ServiceBase.Run.
            if (!Environment.UserInteractive)
            {
                System.ServiceProcess.ServiceBase[] ServicesToRun = new System.ServiceProcess.ServiceBase[] {
                            new Gallerel.MonitoringAgent.SQLHost.SQLHost()
                        };

                System.ServiceProcess.ServiceBase.Run(ServicesToRun);
            }
            else
            {
                try
                {
                    Gallerel.MonitoringAgent.SQLHost.SQLHost service = null;

                    Console.WriteLine("Gallerel Monitoring Agent SQL {0}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
                    Console.WriteLine("In console mode");

                    if (args != null &&  args.Count() > 0)
                    {
						string environmentNameCommand = "/setenvironment=";

						int environmentNameCommandLength = environmentNameCommand.Length;

                        foreach (string activeArgument in args)
                        {
                            // Matching uses the lowercased argument, but the value is cut from the
                            // original. So "/SetEnvironment=\"Test\"" sets Environment to Test,
                            // with the quotes removed and its case kept.
                            if (activeArgument.ToLower().Contains(environmentNameCommand))
                            {
                                Gallerel.MonitoringAgent.SQLHost.SQLHost.SetEnvironment(activeArgument.Substring(environmentNameCommandLength).Replace("\"", ""));

                                Console.WriteLine("Updated Environment to " + activeArgument.Substring(environmentNameCommandLength).Replace("\"", ""));
                            }
                        }

                        // Any argument, matching or not, ends the run here without starting the
                        // host.
                        Console.WriteLine("Press any key to quit");
                        Console.ReadKey(true);

                        return;
                    }

                    SetConsoleCtrlHandler(ConsoleCtrlHandler, true);

                    Console.Write("Starting the service... ");

                    service = new Gallerel.MonitoringAgent.SQLHost.SQLHost();

                    service.Init();

                    Console.WriteLine("OK!");

                    Console.WriteLine("Press CTRL+C, CTRL+BREAK or suppress the application to exit");

                    // Blocks until the control handler signals one of the console events.
                    TerminationRequestedEvent.WaitOne();

                    Console.Write("Stopping the service... ");

                    if (service != null)
                    {
                        service.Stop();
                    }

                    Console.WriteLine("OK!");

                    // Releases the control handler, which has been blocked since it set the
                    // request event and returns true only after this.
                    TerminationCompletedEvent.Set();
                }
                catch(Exception ex)
                {
                    Console.WriteLine("");
                    Console.WriteLine("Unhandled exception thrown: ");
                    Console.Error.WriteLine(ex.ToString());
                    Console.WriteLine("Press any key to quit");
                    Console.ReadKey(true);
                    // Rethrows after the key press so the failure still propagates out of Main.
                    throw;
                }
               
            }


        }

        public delegate bool HandlerRoutine(CtrlTypes CtrlType);

        public enum CtrlTypes
        {
            CTRL_C_EVENT = 0,
            CTRL_BREAK_EVENT = 1,
            CTRL_CLOSE_EVENT = 2,
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT = 6
        }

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

            // Every listed event type requests termination the same way; any other value skips the
            // Set but still waits here.
            TerminationCompletedEvent.WaitOne();

            return true;
        }
    }
}
