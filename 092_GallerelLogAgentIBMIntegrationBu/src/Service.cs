/*
 * Starts the IBM Integration Bus log agent host, either as a Windows service or as a console
 * program. When not run interactively, the host is handed to the service runtime. In console mode,
 * any arguments are read only as environment settings, and the host is not started. With no
 * arguments, the host is initialised, runs until the console is told to terminate, and is then
 * stopped. Any exception in console mode is printed, waits for a key press, and is then rethrown.
 */
using System;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using Gallerel.LogAgent.IBMIntegrationBus;
using Gallerel.Libraries.Common;

namespace Gallerel.LogAgent.IBMIntegrationBusHost
{
    public class Service
    {
        #region Main

        private static void Main(string[] args)
        {
            // SystemDefault lets the operating system choose the TLS version for outgoing
            // connections.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.SystemDefault;

            // UserInteractive is false when the service control manager starts the process, so
            // this branch is the service path.
            if (!Environment.UserInteractive)
            {
                // ServiceBase.Run blocks until the service stops, and the return keeps the service
                // path out of the console code.
                ServiceBase.Run(new ServiceBase[] { new IBMIntegrationBusHost(false) });
                return;
            }

            #region Try

            try
            {

                var version = Assembly.GetExecutingAssembly().GetName().Version;

                Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLogo();

                Libraries.Common.Gallerel.ConsoleApp.WriteLine(string.Format("Log Agent - IBM Integration Bus {0}", version),
                ConsoleColor.Green);

                Console.WriteLine();
                Console.WriteLine(" In console mode");

                if (args != null && args.Count() > 0)
                {
                    // For the argument /SetEnvironment="Test", the substring from index 16 is
                    // "Test" in quotes, and stripping the quotes passes Test.
                    var prefixLength = "/setenvironment=".Length;

                    foreach (var arg in args)
                    {
                        if (arg.ToLower().StartsWith("/setenvironment=", StringComparison.Ordinal))
                        {
                            // The prefix is matched case-insensitively at the start of the
                            // argument, and the value after it has its quotes stripped.
                            IBMIntegrationBusHost.SetEnvironment(arg.Substring(prefixLength).Replace("\"", string.Empty));
                            Console.WriteLine("Updated Environment to " + arg.Substring(prefixLength).Replace("\"", string.Empty));
                        }
                    }
                }
                else
                {
                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.UseControlledTermination();
                    Console.Write(" Starting the service... ");
                    var server = new IBMIntegrationBusHost(true);
                    server.Init();
                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine("OK!", ConsoleColor.Green);

                    Console.WriteLine(" Press CTRL+C, CTRL+BREAK or suppress the application to exit");
                    Console.WriteLine(string.Empty);

                    // Blocks until CTRL+C or CTRL+BREAK is received, after which the host is
                    // stopped.
                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.WaitOnTermination();
                    Console.Write(" Stopping the service... ");
                    if (null != server)
                    {
                        server.Stop();
                    }

                    Console.WriteLine("OK!");

                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.PostTermination();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(string.Empty);
                Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine("Unhandled exception thrown: ", ConsoleColor.Red);
                Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine(e.ToString(), ConsoleColor.Red);
                Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine("Press any key to quit", ConsoleColor.White);
                Console.ReadKey(true);
                // The rethrow keeps the original stack trace, so the process still ends with the
                // exception after the key press.
                throw;
            }

            #endregion
        }

        #endregion
    }
}
