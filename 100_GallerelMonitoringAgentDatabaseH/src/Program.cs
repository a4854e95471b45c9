/*
 * Starts a database monitoring host, either as a console program or as a Windows service depending
 * on whether the process runs interactively. In console mode, any command-line arguments lead to a
 * path that only applies /setenvironment= values and then exits without starting the host. With no
 * arguments, it creates the host, calls Init, waits for a termination signal, and then calls Stop
 * and PostTermination in that order. When not interactive, the Service Control Manager runs the
 * host. Two manual-reset events let a console control handler request termination and then wait
 * until cleanup is reported as done.
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Reflection;
using System.ServiceProcess;

namespace Gallerel.MonitoringAgent.DatabaseHost
{
    using Gallerel.Libraries.Common;
    using Gallerel = Gallerel.Libraries.Common.Gallerel;

    public static class Service
    {
        /// <summary>
        /// The control handler sets this for each of the five listed events; because it is
        /// manual-reset, it stays signaled once set.
        /// </summary>
        private static readonly ManualResetEvent TerminationRequestedEvent = new ManualResetEvent(false);
        /// <summary>
        /// ConsoleCtrlCheck blocks on this before returning, so whoever sets it decides when the
        /// handler thread may return.
        /// </summary>
        private static readonly ManualResetEvent TerminationCompletedEvent = new ManualResetEvent(false);

        /// <summary>
        /// The values match the Windows console control codes passed to a handler registered
        /// through SetConsoleCtrlHandler.
        /// </summary>
        public enum CtrlTypes
        {
            CTRL_C_EVENT = 0,
            CTRL_BREAK_EVENT = 1,
            CTRL_CLOSE_EVENT = 2,
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT = 6
        }

        public delegate bool HandlerRoutine(CtrlTypes CtrlType);

        [DllImport("Kernel32")]
        public static extern bool SetConsoleCtrlHandler(HandlerRoutine Handler, bool Add);

        private static void Main(string[] args)
        {
            // Lets the operating system choose the TLS version for connections made through
            // ServicePointManager.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;

            if (Environment.UserInteractive)
            {
                try
                {
                    var version = Assembly.GetExecutingAssembly().GetName().Version;

                    Gallerel.ConsoleApp.WriteLogo();
                    Gallerel.ConsoleApp.WriteLine($"Monitoring Agent - Database {version}", ConsoleColor.Green);

                    Console.WriteLine();
                    Console.WriteLine(" In console mode");

                    // Any argument at all, matching or not, takes this branch, so the host is
                    // never started when arguments are given.
                    if (args != null && args.Count() > 0)
                    {
                        // Offset of the value, 16 characters. For "/SetEnvironment=\"Prod\"", the
                        // lowered text matches, Substring(16) keeps the original case and gives
                        // "\"Prod\"", and removing the quotes leaves Prod.
                        int readFromPos = "/setenvironment=".Length;

                        foreach (var argument in args)
                        {
                            // The match ignores case and looks at the start of the argument. Each
                            // matching argument stores its value again, so the last one wins.
                            if (argument.ToLower().StartsWith("/setenvironment=", StringComparison.Ordinal))
                            {
                                DatabaseHost.SetEnvironment(argument.Substring(readFromPos).Replace("\"", ""));
                                Console.WriteLine("Updated Environment to " +argument.Substring(readFromPos).Replace("\"", ""));
                                continue;
                            }
                        }

                        // Wait for the user to quit the app 
                        Console.WriteLine("Press any key to quit");
                        Console.ReadKey(true);
                        return;
                    }

                    Gallerel.ConsoleApp.UseControlledTermination();

                    Console.Write(" Starting the service... ");

                    var service = new DatabaseHost();
                    // If Init throws, the catch below reports the error and rethrows, so Stop is
                    // never reached.
                    service.Init();

                    Gallerel.ConsoleApp.WriteLine("OK!", ConsoleColor.Green);
                    Console.WriteLine(" Press CTRL+C, CTRL+BREAK or suppress the application to exit");
                    Console.WriteLine("");

                    // Wait for the user to quit the app 
                    Gallerel.ConsoleApp.WaitOnTermination();

                    Console.Write(" Stopping the service... ");
                    service?.Stop();
                    Console.WriteLine("OK!");

                    Gallerel.ConsoleApp.PostTermination();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("");
                    Gallerel.ConsoleApp.WriteLine("Unhandled exception thrown: ", ConsoleColor.Red);
                    Gallerel.ConsoleApp.WriteLine(ex.ToString(), ConsoleColor.Red);
                    Gallerel.ConsoleApp.WriteLine("Press any key to quit", ConsoleColor.White);
                    Console.ReadKey(true);
                    // Rethrows after the key press and keeps the original stack trace, so the
                    // process still ends with the failure.
                    throw;
                }
            }
            else
            {
                // Blocks while the service runs and hands start and stop control to the Service
                // Control Manager.
                ServiceBase.Run(new ServiceBase[]
                {
                    new DatabaseHost()
                });
            }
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
                // User is trying to close the app via the Console so inform termination handler that it needs to clean it self.
                case CtrlTypes.CTRL_CLOSE_EVENT: // User closes console
                    TerminationRequestedEvent.Set();
                    break;
                case CtrlTypes.CTRL_LOGOFF_EVENT:
                case CtrlTypes.CTRL_SHUTDOWN_EVENT: // System is shutting down
                    TerminationRequestedEvent.Set();
                    break;
            }

            // Whatever code arrives, the handler waits here until TerminationCompletedEvent is set
            // and then returns true to report the event as handled. Codes not listed skip the
            // switch but still wait.
            TerminationCompletedEvent.WaitOne();
            return true;
        }
    }
}
