/*
 * Entry point for the web services host, which runs either as a Windows service or in an
 * interactive console. When started by the service control manager it hands a WebServicesHost to
 * ServiceBase.Run. In a console it either applies /setenvironment= arguments and quits, or starts
 * the host, waits for a termination signal through ConsoleApp, then stops it. A console control
 * handler and two shared ManualResetEvents let a control signal request termination and then block
 * until termination is marked complete.
 */
namespace Gallerel.MonitoringAgent.WebServicesHost
{
    using System;
    using System.Reflection;
    using System.ServiceProcess;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Linq;
    using Gallerel.Libraries.Common.Gallerel;
    using Gallerel = Gallerel.Libraries.Common.Gallerel;

    public static class Service
    {
        #region Methods

        /// <summary>
        /// Set by ConsoleCtrlCheck for the listed control signals. It starts unsignalled, and
        /// nothing resets it once set.
        /// </summary>
        private static readonly ManualResetEvent TerminationRequestedEvent = new ManualResetEvent(false);
        /// <summary>
        /// ConsoleCtrlCheck blocks on this event after requesting termination.
        /// </summary>
        private static readonly ManualResetEvent TerminationCompletedEvent = new ManualResetEvent(false);

        /// <summary>
        /// Passing true for Add registers the handler. A delegate passed here must stay referenced
        /// for as long as it is registered, or the garbage collector can reclaim it.
        /// </summary>
        [DllImport("Kernel32")]
        public static extern bool SetConsoleCtrlHandler(HandlerRoutine Handler, bool Add);

        public delegate bool HandlerRoutine(CtrlTypes CtrlType);

        /// <summary>
        /// The values follow the Windows console control codes: 0, 1, 2 by increment, then 5 and 6.
        /// </summary>
        public enum CtrlTypes
        {
            CTRL_C_EVENT = 0,
            CTRL_BREAK_EVENT,
            CTRL_CLOSE_EVENT,
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT
        }

        private static void Main(string[] args)
        {
            // Enable Tlsv1.1 and Tlsv1.2
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            
            // UserInteractive is false when the process runs under the service control manager.
            if (!Environment.UserInteractive)
            {
                ServiceBase[] ServicesToRun = new ServiceBase[]
                {
                    new WebServicesHost()
                };
                ServiceBase.Run(ServicesToRun);
            }
            else
            {
                try
                {
                    var version = Assembly.GetExecutingAssembly().GetName().Version;
                    
                    Gallerel.ConsoleApp.WriteLogo();
                    Gallerel.ConsoleApp.WriteLine($"Monitoring Agent - Web Services {version}", ConsoleColor.Green);
                    Console.WriteLine();

                    Console.WriteLine(" In console mode");

                    // Any arguments switch to the configuration-only path, and the service is not
                    // started in that run.
                    if (args != null && args.Count() > 0)
                    {
                        // The prefix is 16 characters long. For /SetEnvironment="Prod",
                        // Substring(16) yields "Prod" with its quotes, and Replace strips them to
                        // Prod.
                        var startPos = "/setenvironment=".Length;

                        foreach (var argument in args)
                        {
                            // Lowercasing before the ordinal match makes only the prefix
                            // case-insensitive. The value is cut from the original argument, so it
                            // keeps its case. Arguments without the prefix are ignored.
                            if (argument.ToLower().StartsWith("/setenvironment=", StringComparison.Ordinal))
                            {
                                WebServicesHost.SetEnvironment(argument.Substring(startPos).Replace("\"", ""));
                                Console.WriteLine("Updated Environment to " + argument.Substring(startPos).Replace("\"", ""));
                            }
                        }

                        Console.WriteLine("Press any key to quit");
                        Console.ReadKey(true);
                    }
                    else
                    {
                        // Needed to be able to get the CTRL+C signal.
                        Gallerel.ConsoleApp.UseControlledTermination();

                        Console.Write(" Starting the service... ");
                        WebServicesHost SS = new WebServicesHost();
                        SS.Init();

                        ConsoleApp.WriteLine("OK!", ConsoleColor.Green);
                        Console.WriteLine(" Press CTRL+C, CTRL+BREAK or suppress the application to exit");
                        Console.WriteLine("");

                        // Wait for the termination
                        ConsoleApp.WaitOnTermination();

                        Console.Write(" Stopping the service... ");

                        if (SS != null)
                        {
                            SS.Stop();
                        } 
                        Console.WriteLine("OK!");

                        ConsoleApp.PostTermination();
                    }

                }
                catch (Exception ex)
                {
                    Console.WriteLine("");
                    Gallerel.ConsoleApp.WriteLine("Unhandled exception thrown: ", ConsoleColor.Red);
                    Gallerel.ConsoleApp.WriteLine(ex.ToString(), ConsoleColor.Red);
                    Gallerel.ConsoleApp.WriteLine("Press any key to quit", ConsoleColor.White);
                    Console.ReadKey(true);
                    // The exception is rethrown only after the user presses a key, so the error
                    // stays readable before the process ends with it.
                    throw;
                }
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
                case CtrlTypes.CTRL_CLOSE_EVENT:
                    TerminationRequestedEvent.Set();
                    break;
                case CtrlTypes.CTRL_LOGOFF_EVENT:
                case CtrlTypes.CTRL_SHUTDOWN_EVENT:
                    TerminationRequestedEvent.Set();
                    break;
            }
            // The handler does not return until completion is signalled, even after setting the
            // request event. Returning true tells Windows the signal was handled.
            TerminationCompletedEvent.WaitOne();

            return true;
        }

        #endregion Methods
    }
}
