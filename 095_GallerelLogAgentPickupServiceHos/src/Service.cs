/*
 * Entry point for a pickup host that runs as a Windows service when the process is not
 * interactive, and as a console program otherwise. In console mode it prints the logo, the version
 * and how many of each source kind are configured. If any arguments are given, it only applies
 * /setenvironment= values and then exits on a key press. Otherwise it starts a host, waits for
 * termination, and then stops it. Any exception in console mode is printed in red, and the program
 * waits for a key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;

namespace Gallerel.LogAgent.PickupServiceHost
{
	public class Service
	{
		static void Main(string[] args)
		{
            // Uses the operating system's default TLS protocols for outgoing connections, and is
            // set before either mode begins.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.SystemDefault;

            // ServiceBase.Run blocks until the service stops, so the return only ends Main after
            // that.
            if (!Environment.UserInteractive)
			{
				ServiceBase.Run(new ServiceBase[] { new PickupServiceHost() });

				return;
			}

			try
			{				
				var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

				Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLogo();
                Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine($" Log Agent - Pickup Service {version}", ConsoleColor.Green);
                Console.WriteLine();
                Console.WriteLine(" In console mode");

                var counts = PickupServiceHost.SettingsCount();

                WriteActive("ActiveMQ", counts.ActiveMQCount);
                WriteActive("AnypointMQ", counts.AnypointMQCount);
                WriteActive("AMQPs", counts.AMQPsCount);
                WriteActive("Blob Containers", counts.BlobContainersCount);
                WriteActive("Event Hub", counts.EventHubCount);
                WriteActive("Folders", counts.FoldersCount);
                WriteActive("MSMQ", counts.MSMQCount);
                WriteActive("PostgreSQL", counts.PostgreSQLCount);
				WriteActive("Service Bus Queue", counts.ServiceBusQueueCount);
				WriteActive("SQL Server", counts.SQLServerCount);
				Console.WriteLine();

				// Any argument, even one that is not recognised, takes this path, so the host is
				// never started.
				if (args != null && args.Count() > 0)
				{
					// Offset just past the equals sign: "/SetEnvironment=\"Prod\"" yields "Prod"
					// once quotes are removed. Matching uses the lowercased argument, while the
					// substring keeps its original case.
					int indexOfEqualSign = "/setenvironment=".Length;
					foreach (var argument in args)
					{
						if (argument.ToLower().StartsWith("/setenvironment=", StringComparison.Ordinal))
						{
							PickupServiceHost.SetEnvironment(argument.Substring(indexOfEqualSign).Replace("\"", ""));
							Console.WriteLine("Updated Environment to " + argument.Substring(indexOfEqualSign).Replace("\"", ""));
						}
					}
					
					Console.WriteLine("Press any key to quit");
                    Console.ReadKey(true);

                    return;
				}

				// Pairs with WaitOnTermination and PostTermination below, and the host runs
				// between these calls.
				Gallerel.Libraries.Common.Gallerel.ConsoleApp.UseControlledTermination();

				Console.Write(" Starting the service... ");
			
				var host = new PickupServiceHost();
				host.Init();


				Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine("OK!", ConsoleColor.Green);

				Console.WriteLine(" Press CTRL+C, CTRL+BREAK or suppress the application to exit");
				Console.WriteLine("");

				Gallerel.Libraries.Common.Gallerel.ConsoleApp.WaitOnTermination();

				Console.Write(" Stopping the service... ");

				host?.Stop();

				Console.WriteLine("OK!");

				Gallerel.Libraries.Common.Gallerel.ConsoleApp.PostTermination();
			}
			catch (Exception ex)
			{
				Console.WriteLine("");

				Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine("Unhandled exception thrown: ", ConsoleColor.Red);
                Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine(ex.ToString(), ConsoleColor.Red);
                Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine("Press any key to quit", ConsoleColor.White);

                Console.ReadKey(true);
            }
		}

        /// <summary>
        /// Prints the count in dark green only when it has a value above zero; null, zero or
        /// negative counts print "not in use" in gray.
        /// </summary>
        private static void WriteActive(string type, int? count)
        {
            if (count.HasValue && count > 0)
            {
                Console.Write(" - " + type + " = ");
                Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine($"{count}", ConsoleColor.DarkGreen);
            }
            else
            {
                Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine(" - " + type + " = not in use", ConsoleColor.DarkGray);
            }
        }
    }
}
