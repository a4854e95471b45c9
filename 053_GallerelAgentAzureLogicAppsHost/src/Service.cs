/*
 * Starts the Azure Logic Apps agent either under the Windows service control manager or as a
 * console program. In console mode, arguments switch it into a settings-only task: each
 * /setenvironment= value is written to the settings file and nothing is started. With no
 * arguments, it builds the host, runs Init (which reads, upgrades and saves the settings and
 * creates Core), waits for Ctrl+C or a similar termination, then stops the host. Console-mode
 * exceptions are printed in red rather than rethrown.
 */
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceProcess;


using Gallerel.Libraries.Common.Gallerel;

namespace Gallerel.Agent.AzureLogicAppsHost
{
    public class Service
    {
        private static void Main(string[] args)
        {
            // Set process-wide before the host or Core is created, so later connections use TLS
            // 1.2.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            if (!Environment.UserInteractive)
            {
                // As service
                ServiceBase.Run(new ServiceBase[]
                {
                    new Gallerel.Agent.AzureLogicAppsHost.AzureLogicAppsHost()
                });
            }
            else
            {
                try
                {

                    var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

                    ConsoleApp.WriteLogo();
                    ConsoleApp.WriteLine($"Agent - Azure Logic Apps Logging and Monitoring {version}", ConsoleColor.Green);
                    Console.WriteLine("");

                    // in console
                    Console.WriteLine(" In console mode");

                    // When arguments are given, the service is never started; only the settings
                    // file is edited.
                    if (args != null && args.Count() > 0)
                    {
                        // The prefix is 16 characters, so the value starts at index 16 of the
                        // original argument.
                        var parameterLenght = "/setenvironment=".Length;

                        foreach (var item in args)
                        {
                            // Only the argument is lowercased, so the switch matches in any case.
                            // For example, /SetEnvironment="Prod" matches and yields Prod once the
                            // quotes are stripped.
                            if (item.ToLower().StartsWith("/setenvironment=", StringComparison.Ordinal))
                            {
                                AzureLogicAppsHost.SetEnvironment(item.Substring(parameterLenght).Replace("\"", ""));
                                Console.WriteLine(" Updated Environment to " + item.Substring(parameterLenght).Replace("\"", ""));

                            }
                        }

                        Console.WriteLine(" Press any key to quit");
                        Console.ReadKey(true);
                    }
                    else
                    {

                        ConsoleApp.UseControlledTermination();

                        Console.Write(" Starting the service... ");

                        AzureLogicAppsHost service = new AzureLogicAppsHost();

                        // If the settings cannot be read, Init logs the error and rethrows, which
                        // sends control to the catch below.
                        service.Init();

                        Console.WriteLine("OK!");

                        Console.WriteLine(" Press CTRL+C, CTRL+BREAK or suppress the application to exit");
                        // Wait until controlled termination has occurred.
                        ConsoleApp.WaitOnTermination();

                        Console.Write(" Stopping the service... ");
                        // ServiceBase.Stop runs OnStop, which stops Core.
                        service?.Stop();

                        Console.WriteLine("OK!");

                        //
                        // Post termination actions.
                        ConsoleApp.PostTermination();
                    }

                }
                catch (Exception ex)
                {
                    Console.WriteLine("");
                    ConsoleApp.WriteLine("Unhandled exception thrown: ", ConsoleColor.Red);
                    ConsoleApp.WriteLine(ex.ToString(), ConsoleColor.Red);

                    ConsoleApp.WriteLine($"Press any key to quit", ConsoleColor.White);
                    Console.ReadKey(true);
                }
            }


        }

    }
}
