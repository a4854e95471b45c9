/*
 * Runs the DataPower host either in a console or under the Windows service control manager, chosen
 * by Environment.UserInteractive. In console mode, any command-line arguments switch to a
 * settings-only path that rewrites the Environment value in the settings file and exits. With no
 * arguments it calls Init directly, waits for a termination signal, then stops the host.
 */
using Gallerel.Libraries.Common.Gallerel;

using Gallerel.MonitoringAgent.DataPower;

using System;
using System.Linq;
using System.Net;
using System.ServiceProcess;


namespace Gallerel.MonitoringAgent.DataPowerHost
{
    public static class Service
    {
        static void Main(string[] args)
        {
            // ServicePointManager is static, so this protocol choice applies to every later
            // outgoing connection in the process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            if (System.Environment.UserInteractive)
            {
                try
                {
                    var assemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

                    ConsoleApp.WriteLogo();
                    ConsoleApp.WriteLine(string.Format(" Agent - IBM DataPower {0}", assemblyVersion), ConsoleColor.Green);

                    System.Console.WriteLine();
                    System.Console.WriteLine(" In console mode");

                    // Manual override of configuration files...
                    if (null != args && args.Count() > 0)
                    {
                        // Check passed arguments...
                        int prefixLenght = "/setenvironment=".Length;

                        foreach (var argument in args)
                        {
                            // Only the lower-cased copy is matched, so the switch name is
                            // case-insensitive while the value keeps its case;
                            // /SetEnvironment="Prod" stores Prod once the quotes are removed.
                            if (argument.ToLower().StartsWith("/setenvironment=", StringComparison.Ordinal))
                            {
                                DataPowerHost.SetEnvironment(argument.Substring(prefixLenght).Replace("\"", ""));
                                System.Console.WriteLine("Updated Environment to " + argument.Substring(prefixLenght).Replace("\"", ""));
                            }
                        }

                        // Returning here means any argument, even an unrecognised one, prevents
                        // the host from starting.
                        return;
                    }

                    ConsoleApp.UseControlledTermination();

                    System.Console.Write(" Starting the service... ");

                    var service = new DataPowerHost();
                    // Init stands in for OnStart here because no service manager calls it; its
                    // exceptions reach the catch below.
                    service.Init();

                    System.Console.WriteLine("OK!");
                    System.Console.WriteLine(" Press CTRL+C, CTRL+BREAK or suppress the application to exit");
                    System.Console.WriteLine("");

                    ConsoleApp.WaitOnTermination();

                    System.Console.Write(" Stopping the service... ");

                    // ServiceBase.Stop runs OnStop, which stops the core created in Init.
                    if (service != null)
                        service.Stop();

                    System.Console.WriteLine("OK!");

                    ConsoleApp.PostTermination();
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("");
                    System.Console.WriteLine("Unhandled exception thrown: ");
                    System.Console.Error.WriteLine(ex.ToString());

                    System.Console.WriteLine("Press any key to quit");
                    System.Console.ReadKey(true);

                    // Rethrown only after a key press so the message stays readable before the
                    // process ends.
                    throw;
                }
            }
            else
            {
                ServiceBase[] ServicesToRun;

                ServicesToRun = new ServiceBase[]
                {
                    new DataPowerHost()
                };

                // Blocks until the service manager stops the service.
                System.ServiceProcess.ServiceBase.Run(ServicesToRun);
            }
        }
    }
}
