/*
 * Starts the log file parser host either as a Windows service or as a console program. When run by
 * the service controller, the host is handed to ServiceBase.Run. When run interactively, it prints
 * a banner with the assembly version. With any arguments, it only applies each /setenvironment=
 * value and exits. With none, it initialises the host, waits for a termination signal, then stops
 * it.
 */
using System;
using System.Reflection;
using System.Linq;
using Gallerel.MonitoringAgent.LogFileParserHost;
using Gallerel.Libraries.Common;
using System.Net;

namespace Gallerel.MonitoringAgent.LogFileParserHost
{
    public class Service
    {
        private static void Main(string[] args)
        {
            // SystemDefault lets the operating system choose the TLS versions for this process's
            // ServicePointManager connections.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;

            // UserInteractive is false when the service controller starts the process, so this
            // branch runs only from a console or debugger.
            if (Environment.UserInteractive)
            {
                try
                {
                    Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLogo();
                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine(string.Format("Monitoring Agent - Log File Parser {0}", version), ConsoleColor.Green);
                    Console.WriteLine();
                    Console.WriteLine("In console mode");

                    // Arguments switch the program to settings mode, where the host is never
                    // started.
                    if (args != null && args.Count() > 0)
                    {
                        int prefixLength = "/setenvironment=".Length;

                        foreach (var item in args)
                        {
                            if (item.ToLower().Contains("/setenvironment="))
                            {
                                // The value is everything after the switch with quotes
                                // stripped, e.g. /setenvironment="Prod" gives Prod; the match
                                // above ignores case.
                                var newEnvironment = item.Substring(item.ToLower().IndexOf("/setenvironment=", StringComparison.Ordinal) + prefixLength).Replace("\"", String.Empty);

                                // Called once for each matching argument, in argument order.
                                LogFileParserHost.SetEnvironment(newEnvironment);
                                Console.WriteLine("Updated Environment to " + newEnvironment);
                            }
                        }
                    }
                    else
                    {
                        Gallerel.Libraries.Common.Gallerel.ConsoleApp.UseControlledTermination();

                        // Start the service in between.
                        Console.Write("Starting the service... ");

                        // Init is called directly rather than through the service controller, so
                        // the host runs inside this console process.
                        LogFileParserHost service = new LogFileParserHost();
                        service.Init();

                        Console.Write("OK!\r\n");
                        Console.WriteLine(" Press CTRL+C, CTRL+BREAK or suppress the application to exit");

                        // Blocks until one of the signals hooked by UseControlledTermination
                        // arrives, which is why that call comes before the host is started.
                        Gallerel.Libraries.Common.Gallerel.ConsoleApp.WaitOnTermination();

                        Console.Write(" Stopping the service... ");
                        if (service != null)
                            service.Stop();
                        Console.WriteLine("OK!");

                        Gallerel.Libraries.Common.Gallerel.ConsoleApp.PostTermination();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("");
                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine("Unhandled exception thrown: ", ConsoleColor.Red);
                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine(ex.ToString(), ConsoleColor.Red);
                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine("Press any key to quit", ConsoleColor.White);

                    // Waits for a key so the error stays on screen before the process ends.
                    Console.ReadKey(true);
                }
            }
            else
            {
                // ServiceBase.Run blocks while the service controller drives the host's start and
                // stop, and nothing is written to the console.
                System.ServiceProcess.ServiceBase.Run(new LogFileParserHost());
            }
        }

    }
}
