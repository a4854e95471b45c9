/*
 * Hosts the update service either under the Windows service control manager or as a console
 * program, chosen by whether the session is interactive. In console mode Main registers a native
 * console control handler, starts the host via Init, waits for termination, then stops it. The two
 * static events coordinate that shutdown: ConsoleCtrlCheck sets the request event and then blocks
 * the control-handler thread on the completion event. Main sets that event only after stopping the
 * host, so the process is not torn down mid-shutdown.
 */
using Gallerel.Libraries.Common;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Gallerel.Libraries.Service;
using System.Net;

namespace Gallerel.Service.UpdateServiceHost
{
    public static class Service
    {
        /// <summary>
        /// Signature matches the native console control handler callback; returning true marks the
        /// event as handled.
        /// </summary>
        public delegate bool HandlerRoutine(CtrlTypes CtrlType);

        /// <summary>
        /// Values mirror the Windows console control codes; the implicit ones give 1, 2 and 6, and
        /// codes 3 and 4 have no member.
        /// </summary>
        public enum CtrlTypes
        {
            CTRL_C_EVENT = 0,
            CTRL_BREAK_EVENT,
            CTRL_CLOSE_EVENT,
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT
        }

        private static readonly ManualResetEvent TerminationRequestedEvent = new ManualResetEvent(false);
        private static readonly ManualResetEvent TerminationCompletedEvent = new ManualResetEvent(false);
        /// <summary>
        /// Kept in a static field so the delegate stays reachable for as long as native code may
        /// call it.
        /// </summary>
        private static readonly HandlerRoutine ConsoleCtrlHandler = ConsoleCtrlCheck;
        
        [DllImport("Kernel32", EntryPoint = "SetConsoleCtrlHandler")]
        public static extern bool SetConsoleCtrlHandler(HandlerRoutine Handler, bool Add);
        
        private static void Main(string[] args)
        {
            // Set before either mode starts, so it applies process-wide to connections made
            // through ServicePointManager.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // Detect if this program is running as a console or as a service
            if (Environment.UserInteractive == false)
            {
                // Run as service
                var ServicesToRun = new System.ServiceProcess.ServiceBase[] { new UpdateServiceHost() };
                // Run blocks until the service stops; the return keeps the console path from
                // running afterwards.
                System.ServiceProcess.ServiceBase.Run(ServicesToRun);
                return;
            }

            // Console App
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLogo();
            Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine($"Gallerel Install and Update - {version}", ConsoleColor.Green);
            
            Console.WriteLine();
            Console.WriteLine(" In console mode");

            // Registered before startup, so a Ctrl+C before UseControlledTermination is routed to
            // ConsoleCtrlCheck instead of killing the process outright.
            SetConsoleCtrlHandler(ConsoleCtrlHandler, true);

            try
            {
                Gallerel.Libraries.Common.Gallerel.ConsoleApp.UseControlledTermination();

                // Manually create the service host
                Console.Write(" Starting the service... ");

                var serviceManager = new UpdateServiceHost();

                // Manually start the Service
                serviceManager.Init();

                Console.WriteLine("OK!");

                Console.WriteLine(" Press CTRL+C, CTRL+BREAK or suppress the application to exit");
                Console.WriteLine("");

                // Blocks until termination is requested; nothing below runs before that. A request
                // already caught by ConsoleCtrlCheck skips the wait.
                if (!TerminationRequestedEvent.WaitOne(0))
                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.WaitOnTermination();

                Console.Write(" Stopping the service... ");

                // Manually stop the Service
                serviceManager?.Stop();

                Console.WriteLine("OK!");

                Gallerel.Libraries.Common.Gallerel.ConsoleApp.PostTermination();
                // Releases ConsoleCtrlCheck, which is left blocked waiting for this after it
                // signals termination.
                TerminationCompletedEvent.Set();
            }
            catch (Exception Err)
            {
                Console.WriteLine(string.Empty);
                Console.WriteLine("Unhandled exception thrown: ");

                Console.Error.WriteLine(Err.ToString());

                Console.WriteLine("Press any key to quit");
                Console.ReadKey(true);
                // Rethrown after the key press so the exception still propagates out of Main.
                throw;
            }
        }

        private static bool ConsoleCtrlCheck(CtrlTypes ctrlType)
        {
            // Every listed code leads to the same termination request; the separate cases differ
            // only in grouping.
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
            // Holds the handler thread until Main finishes stopping the host; for a close event
            // Windows ends the process once the handler returns, so returning early would cut the
            // stop short.
            TerminationCompletedEvent.WaitOne();
            return true;
        }
    }
}
