/*
 * Entry point: runs IBMMQHost as a Windows service when not interactive, otherwise as a console
 * application. In console mode with arguments, each /setenvironment= argument is passed to
 * IBMMQHost.SetEnvironment, and the program waits for a key without starting the host. Without
 * arguments it starts the host with Init and blocks until the console library reports termination.
 * It then stops the host through ServiceBase.Stop. The console control handler sets a request
 * event, then blocks until a completion event is set.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;

namespace Gallerel.MonitoringAgent.IBMMQHost
{ 
    public static class Service
    {
        /// <summary>
        /// Event for theapplication to terminate.
        /// </summary>
        private static readonly ManualResetEvent TerminationRequestedEvent;

        /// <summary>
        /// event that's used to stall the CTRL handler's thread until
        /// Termination has completed
        /// </summary>
        private static readonly ManualResetEvent TerminationCompletedEvent;

        private static void Main(string[] args)
        {
            // Set before any host is built, so the console branch also uses the system default TLS
            // protocols from the start.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
            // UserInteractive is false when the process runs under the service control manager.
            if (!Environment.UserInteractive)
            {
                var ServicesToRun = new ServiceBase[]
                {
                    new IBMMQHost()
                };
                ServiceBase.Run(ServicesToRun);
            }
            else
            {
                try
                {
                    var v = Assembly.GetExecutingAssembly().GetName().Version;

                    Libraries.Common.Gallerel.ConsoleApp.WriteLogo();
                    Libraries.Common.Gallerel.ConsoleApp.WriteLine($"Monitoring Agent - IBM MQ {v}", ConsoleColor.Green);
                    Console.WriteLine();
                    Console.WriteLine(" In console mode");

                    if (args != null && args.Count() > 0)
                    {
                        // Length of the prefix, used to cut off everything up to and including the
                        // '='.
                        var lenght = "/setenvironment=".Length;

                        foreach (var param in args)
                        {
                            // ToLower makes the prefix match case-insensitive, so
                            // /SetEnvironment="Test" passes Test once quotes are stripped;
                            // arguments without the prefix are ignored.
                            if (param.ToLower().StartsWith("/setenvironment=", StringComparison.Ordinal))
                            {
                                IBMMQHost.SetEnvironment(param.Substring(lenght).Replace("\"", string.Empty));
                                Console.WriteLine("Updated Environment to " + param.Substring(lenght).Replace("\"", string.Empty));
                            }
                        }

                        Console.WriteLine("Press any key to quit");
                        Console.ReadKey(true);
                    }
                    else
                    {

                        // Called before the host is built, with WaitOnTermination and
                        // PostTermination later in the same run.
                        Libraries.Common.Gallerel.ConsoleApp.UseControlledTermination();

                        Console.Write(" Starting the service... ");

                        var h = new IBMMQHost();
                        // An exception from Init propagates to the catch below, so the stop
                        // sequence is skipped.
                        h.Init();

                        Libraries.Common.Gallerel.ConsoleApp.WriteLine("OK!", ConsoleColor.Green);

                        Console.WriteLine(" Press CTRL+C, CTRL+BREAK or suppress the application to exit");
                        Console.WriteLine(string.Empty);
                        // Blocks this thread until the library signals termination, while the host
                        // keeps running.
                        Libraries.Common.Gallerel.ConsoleApp.WaitOnTermination();

                        Console.Write(" Stopping the service... ");
                        (h as ServiceBase).Stop();

                        Console.WriteLine("OK!");
                        Libraries.Common.Gallerel.ConsoleApp.PostTermination();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from startup or shutdown is printed in full, then the program
                    // waits for a key so the console stays open.
                    Console.WriteLine(string.Empty);
                    Libraries.Common.Gallerel.ConsoleApp.WriteLine("Unhandled exception thrown: ", ConsoleColor.Red);
                    Libraries.Common.Gallerel.ConsoleApp.WriteLine(ex.ToString(), ConsoleColor.Red);
                    Libraries.Common.Gallerel.ConsoleApp.WriteLine("Press any key to quit", ConsoleColor.White);
                    Console.ReadKey(true);
                }
            }
        }

        #region static Service()
        static Service()
        {
            // Both events start unset, so waits on them block until Set is called.
            TerminationRequestedEvent = new ManualResetEvent(false) /* not set */;
            TerminationCompletedEvent = new ManualResetEvent(false) /* not set */;
        }
        #endregion static Service()

        #region ConsoleCtrlHandler()
        /// <summary>
        /// The values match the Windows console control codes: C is 0, BREAK 1, CLOSE 2, then
        /// LOGOFF is 5 and SHUTDOWN 6 by implicit increment.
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

        /// <summary>
        /// Registers or removes a HandlerRoutine; the delegate must stay referenced while
        /// registered, because native code holds only a function pointer to it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Kernel32", EntryPoint = "SetConsoleCtrlHandler")]
        public static extern bool /* Boolean */ SetConsoleCtrlHandler(HandlerRoutine Handler, bool Add);

        /// <summary>
        /// Each listed control type sets the request event, and any other value sets nothing. The
        /// handler thread then blocks on the completion event and returns true, telling Windows the
        /// signal was handled.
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
                case CtrlTypes.CTRL_CLOSE_EVENT:
                    TerminationRequestedEvent.Set();
                    break;
                case CtrlTypes.CTRL_LOGOFF_EVENT:
                case CtrlTypes.CTRL_SHUTDOWN_EVENT:
                    TerminationRequestedEvent.Set();
                    break;
            }

            TerminationCompletedEvent.WaitOne();
            return true;
        }
        #endregion ConsoleCtrlHandler
    }
}
