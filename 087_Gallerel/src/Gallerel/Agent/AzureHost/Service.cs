/*
 * Entry point for the Azure agent. When not interactive, it hands an AzureHost to the service
 * control manager. From a console, it either writes /setenvironment= values to the settings file
 * and waits for a key, or, with no arguments, starts an AzureHost through Init, waits for
 * termination and stops it. Console-mode exceptions are printed, then rethrown.
 */
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceProcess;

namespace Gallerel.Agent.AzureHost
{
    public class Service
    {
        #region Entry Point

        private static void Main(string[] args)
        {
            // Limits connections made through ServicePointManager to TLS 1.2; it is set before any
            // service code runs.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // Running as a service or an interactive process?
            if (!Environment.UserInteractive)
            {
                // Started from the Services Snap-In
                var servicesToRun = new ServiceBase[]
                {
                    new AzureHost()
                };
                // Run blocks while the service runs, and the return keeps the console path from
                // running afterwards.
                ServiceBase.Run(servicesToRun);
                return;
            }

            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                var assemblyname = assembly.GetName();
                var version = assemblyname.Version;

                Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLogo();
                Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine($" Agent - Azure {version}", ConsoleColor.Green);
                
                Console.WriteLine();
                Console.WriteLine(" In console mode");
                
                // With arguments the service is not started; only /setenvironment= options act,
                // and other arguments are ignored.
                if (args != null && args.Count() > 0)
                {
                    // The prefix is 16 characters, so /SetEnvironment="Test" lowercases to a match
                    // and Substring(16) gives "Test" with quotes, which Replace strips to Test.
                    var optionLength = "/setenvironment=".Length;

                    foreach (var arg in args)
                        if (arg.ToLower().StartsWith("/setenvironment=", StringComparison.Ordinal))
                        {
                            // Each match rewrites the settings file, so with several options the
                            // last one wins.
                            AzureHost.SetEnvironment(arg.Substring(optionLength).Replace("\"", string.Empty));
                            Console.WriteLine("Updated Environment to " +arg.Substring(optionLength).Replace("\"", string.Empty));
                        }

                    Console.WriteLine("Press any key to quit");
                    Console.ReadKey(true);
                }
                else
                {
                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.UseControlledTermination();

                    Console.Write(" Starting the service... ");

                    var service = new AzureHost();

                    service.Init();

                    Console.WriteLine("OK!");

                    Console.WriteLine(" Press CTRL+C, CTRL+BREAK or suppress the application to exit");
                    Console.WriteLine(string.Empty);

                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.WaitOnTermination();

                    Console.Write(" Stopping the service... ");

                    // ServiceBase.Stop runs OnStop, which stops the core created by Init.
                    if (service != null)
                        service.Stop();

                    Console.WriteLine("OK!");

                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.PostTermination();
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(string.Empty);
                Console.WriteLine("Unhandled exception thrown: ");
                Console.Error.WriteLine(exception.ToString());

                Console.WriteLine("Press any key to quit");
                Console.ReadKey(true);

                // Rethrown only after a key press, so the message stays visible before the process
                // ends.
                throw;
            }
        }

        /// <summary>
        /// Prints a positive count in dark green; a null, zero or negative count prints "not in
        /// use" in dark gray.
        /// </summary>
        private static void WriteActive(string type, int? count)
        {
            if (count != null && count > 0)
            {
                Console.Write(" - " + type + " = ");
                Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine($"{count}", ConsoleColor.DarkGreen);
            }
            else
            {
                Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine(" - " + type + " = not in use", ConsoleColor.DarkGray);
            }
        }

        #endregion
    }
}
