using Gallerel.Libraries.Common;
#if NET48
using Gallerel.MonitoringAgent.WindowsServer;
#endif

using System;
using System.ServiceProcess;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Principal;


namespace Gallerel.MonitoringAgent.WindowsServerHost
{
    public static class Service
    {
        /// <summary>
        /// Main method of the windows service/console application.
        /// </summary>
        /// <param name="args">
        /// /setenvironment={value} updates the environment label of the service. Supply a value, for example "/setenvironment=Test" overrides the value in the config file with "Test".
        /// No argument supplied start the application normally.
        /// </param>
        public static void Main(string[] args)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;


            if (Environment.UserInteractive)
            {
                try
                {
                    Version version = Assembly.GetExecutingAssembly().GetName().Version;

                    // Write logo for console
                    Libraries.Common.Gallerel.ConsoleApp.WriteLogo();
                    Libraries.Common.Gallerel.ConsoleApp.WriteLine($"Monitoring Agent - Windows Server {version}", ConsoleColor.Green);
                    Console.WriteLine();
                    Console.WriteLine(" In console mode");

                    // Process arguments when supplied
                    if (args != null && args.Any())
                    {
                        var environmentOverride = "/setenvironment=";

                        foreach (string s in args.Where(s => s.ToLower().Contains(environmentOverride)))
                        {
                            // Update Service Settings State
                            WindowsServerHost.SetEnvironment(s.Substring(environmentOverride.Length).Replace("\"", string.Empty));
                            Console.WriteLine("Updated Environment to " + s.Substring(environmentOverride.Length).Replace("\"", string.Empty));
                        }

                        return;
                    }


                    // Register handler to allow for controlled termination
                    Libraries.Common.Gallerel.ConsoleApp.UseControlledTermination();

                    // Init the service runtime manually
                    Console.Write("Starting the service... ");

                    WindowsServerHost windowsServerHost = new WindowsServerHost();
                    windowsServerHost.Init();

                    Console.WriteLine("OK!");
                    Console.WriteLine(" Press CTRL+C, CTRL+BREAK or suppress the application to exit");
                    Console.WriteLine("");

                    // Wait until termination
                    Libraries.Common.Gallerel.ConsoleApp.WaitOnTermination();

                    Console.Write(" Stopping the service... ");
                    windowsServerHost?.Stop();
                    Console.WriteLine("OK!");

                    // Execute post termination tasks
                    Libraries.Common.Gallerel.ConsoleApp.PostTermination();
                }
                catch (Exception e)
                {
                    Console.WriteLine(string.Empty);
                    Console.WriteLine("Unhandled exception thrown: ");
                    Console.Error.WriteLine(e.ToString());
                    Console.WriteLine("Press any key to quit");
                    Console.ReadKey(true);
                }
            }
            else
            {
                // Run as service
                ServiceBase.Run(new ServiceBase[]
                {
                    new WindowsServerHost()
                });
            }
        }
    }
}
