/*
 * Entry point that decides how the agent runs. When the process is not interactive, it hands a
 * MessageQueueHost to the service control manager. Otherwise it prints a banner and then does one
 * of two things. It either applies /setenvironment= arguments to the settings file and exits, or
 * it runs the host in the console until termination, calling Init and later Stop itself. The
 * Console alias refers to the library console helper, which is used for colored output and
 * termination handling, while plain text goes through System.Console.
 */
namespace Gallerel.MonitoringAgent.MessageQueueHost
{
    using Gallerel.Libraries.Common;
    using Gallerel.Libraries.Service;
    using Gallerel.MonitoringAgent.MessageQueue;
    using Gallerel.MonitoringAgent.MessageQueue.Models.Settings;
    using System;
    using System.Linq;
    using System.Reflection;
    using Console = Gallerel.Libraries.Common.Gallerel.ConsoleApp;

    public class Service
    {
        private static void Main(string[] args)
        {
            // UserInteractive is false when the service control manager launches the process, so
            // that path skips all console output.
            if (!Environment.UserInteractive)
            {
                System.ServiceProcess.ServiceBase.Run(new MessageQueueHost());
            }
            else
            {
                try
                {
                    Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;

                    Console.WriteLogo();
                    Console.WriteLine($" Monitoring Agent - Message Queue {currentVersion}", ConsoleColor.Green);

                    System.Console.WriteLine();
                    System.Console.WriteLine();

                    Console.WriteLine(" - ActiveMQ", ConsoleColor.DarkGreen);
                    Console.WriteLine(" - AnypointMQ", ConsoleColor.DarkGreen);
                    Console.WriteLine(" - MSMQ", ConsoleColor.DarkGreen);
                    Console.WriteLine(" - Service Bus", ConsoleColor.DarkGreen);

                    System.Console.WriteLine();

                    System.Console.WriteLine($"In console mode");

                    // Any argument at all selects configuration mode: the service is not started,
                    // and unrecognised arguments are ignored.
                    if (args != null && args.Count() > 0)
                    {
                        int parameterLength = "/setenvironment=".Length;
                        foreach (var param in args)
                        {
                            // Only the prefix is matched case-insensitively; the value keeps its
                            // case and loses every double quote, e.g. /SetEnvironment="Test"
                            // stores Test.
                            if (param.ToLower().StartsWith("/setenvironment=", StringComparison.Ordinal))
                            {
                                MessageQueueHost.SetEnvironment(param.Substring(parameterLength).Replace("\"", ""));
                                System.Console.WriteLine("Updated Environment to " + param.Substring(parameterLength).Replace("\"", ""));
                            }
                        }

                        System.Console.WriteLine("Press any key to quit");
                        System.Console.ReadKey(true);
                    }
                    else
                    {
                        Console.UseControlledTermination();
                        System.Console.Write("Starting the service... ");

                        // Runs before the host is built, so a null remote configuration model
                        // stops the run before Init.
                        VerifyConfigFile();

                        var consoleService = new MessageQueueHost();
                        // Init is called directly because OnStart is protected and no service
                        // control manager drives the host in console mode.
                        consoleService.Init();

                        System.Console.WriteLine("OK!");
                        System.Console.WriteLine("Press CTRL+C, CTRL+BREAK or suppress the application to exit");

                        // Control returns here only once termination is signalled; the host is
                        // stopped after that.
                        Console.WaitOnTermination();

                        System.Console.Write("Stopping the service... ");

                        consoleService?.Stop();

                        System.Console.WriteLine("OK!");

                        Console.PostTermination();
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("");
                    Console.WriteLine("Unhandled exception thrown: ", ConsoleColor.Red);
                    Console.WriteLine(ex.ToString(), ConsoleColor.Red);
                    Console.WriteLine("Press any key to quit", ConsoleColor.White);
                    System.Console.ReadKey(true);
                    // The pause lets the user read the error before the exception is rethrown with
                    // its original stack trace.
                    throw;
                }
            }
        }

        /// <summary>
        /// Verifies the config file.
        /// </summary>
        private static void VerifyConfigFile()
        {
            var config = ServiceApiBase.ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>();

            // Only checks that the model deserialised to a non-null value; its contents are not
            // validated.
            if (config == null)
                throw new Exception("There is a problem with the configuration file (Settings.json)");
        }
    }
}
