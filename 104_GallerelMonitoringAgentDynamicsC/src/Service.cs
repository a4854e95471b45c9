/*
 * Entry point that runs the Dynamics CRM host either under the Windows service control manager or,
 * when started interactively, as a console program. In console mode, any command line argument
 * switches to command handling: arguments carrying the set-environment switch rewrite the
 * environment in the settings file, and the program then exits without starting the host. With no
 * arguments, it starts the host through Init, blocks until termination is requested, stops it and
 * runs the post-termination step. Any exception is printed in red, waits for a key and is then
 * rethrown.
 */
using Gallerel.Libraries.Service;
using System;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;


namespace Gallerel.MonitoringAgent.DynamicsCRMHost
{
    public static class Service
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        private static void Main(string[] args)
        {
            // Set first and process-wide, so later connections made through ServicePointManager
            // use TLS 1.2.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            // UserInteractive is false when the service control manager launches the process; the
            // manager then drives OnStart and OnStop itself.
            if (!Environment.UserInteractive)
            {
                // Running as service
                ServiceBase[] servicesToRun = new ServiceBase[] { new DynamicsCRMHost() };
                ServiceBase.Run(servicesToRun);
            }
            else
            {
                // Running as console app
                try
                {
                    var version = Assembly.GetExecutingAssembly().GetName().Version;
                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLogo();
                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine($"Monitoring Agent- Dynamics CRM {version}", ConsoleColor.Green);
                    Console.WriteLine();
                    Console.WriteLine(" In console mode");

                    if (args != null && args.Count() > 0)
                    {
                        var setEnvironmentCommand = "/setenvironment=";
                        var setEnvironmentCommandLength = setEnvironmentCommand.Length;

                        foreach (var item in args)
                        {
                            // The match ignores case and may appear anywhere in the argument.
                            if (item.ToLower().Contains(setEnvironmentCommand))
                            {
                                // The offset is found in the lowercased text but the substring is
                                // cut from the original, so the value keeps its case:
                                // /SetEnvironment="Prod" gives index 0, plus the 16-character
                                // switch, leaving "Prod", which becomes Prod once the quotes are
                                // removed.
                                var environment = item.Substring(item.ToLower().IndexOf(setEnvironmentCommand, StringComparison.Ordinal) + setEnvironmentCommandLength).Replace("\"", "");
                                // Each matching argument rewrites the settings file in turn, so
                                // the last one wins.
                                DynamicsCRMHost.SetEnvironment(environment);
                                Console.WriteLine("Updated Environment to " + environment);
                            }
                        }

                        // Any argument ends the run here, even one that matched no command.
                        return; // Quit the application if a command line argument is given.
                    }
                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.UseControlledTermination();

                    Console.Write(" Starting the service... ");
                    var service = new DynamicsCRMHost();
                    service.Init();
                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine("OK!", ConsoleColor.Green);

                    Console.WriteLine(" Press CTRL+C, CTRL+BREAK or suppress the application to exit");
                    Console.WriteLine("");

                    // The main thread blocks here until termination is requested from the console.
                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.WaitOnTermination();

                    Console.Write(" Stopping the service... ");
                    service?.Stop();
                    Console.WriteLine("OK!");

                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.PostTermination();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("");
                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine("Unhandled exception thrown: ", ConsoleColor.Red);
                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine(ex.ToString(), ConsoleColor.Red);
                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine("Press any key to quit", ConsoleColor.White);
                    // Waiting for a key keeps the error on screen before the rethrow ends the
                    // process.
                    Console.ReadKey(true);
                    throw;
                }
            }
        }
    }
}
