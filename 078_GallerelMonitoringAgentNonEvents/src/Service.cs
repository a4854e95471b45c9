using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using Gallerel.Libraries.Common;
using Console = System.Console;

namespace Gallerel.MonitoringAgent.NonEventsHost;

using Gallerel = Gallerel.Libraries.Common.Gallerel;

public static class Service
{
    [DllImport("Kernel32")]
    private static extern bool SetConsoleCtrlHandler(HandlerRoutine Handler, bool Add);

    // A delegate type to be used as the handler routine for SetConsoleCtrlHandler.
    public delegate bool HandlerRoutine(CtrlTypes CtrlType);

    // An enumerated type for the control messages sent to the handler routine.
    public enum CtrlTypes
    {
        /// <summary>
        /// Values follow the Win32 console control codes. Codes 3 and 4 are reserved, so LOGOFF is
        /// set to 5 and SHUTDOWN follows as 6.
        /// </summary>
        CTRL_C_EVENT = 0,
        CTRL_BREAK_EVENT,
        CTRL_CLOSE_EVENT,
        CTRL_LOGOFF_EVENT = 5,
        CTRL_SHUTDOWN_EVENT
    }

    /// <summary>
    /// The SqlClient switch must be set before SqlClient is first used. Assigning SecurityProtocol
    /// replaces the whole set, so ServicePointManager connections offer only TLS 1.2.
    /// </summary>
    private static void Main(string[] args)
    {
        // Switches to setBEFORE usage of SqlClient
        AppContext.SetSwitch("Switch.Microsoft.Data.SqlClient.UseManagedNetworkingOnWindows", true);

        //  Set Tls12 as the default security protocol for .NET; which is NOT using TLS 1.2
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

        // Check if this is service mode or interactive mode
        if (!Environment.UserInteractive)
            RunAsService();
        else
            RunInConsoleMode(args);
    }

    private static void RunAsService()
    {
        // Blocks until the Service Control Manager stops the service.
        ServiceBase.Run(new NonEventHost());
    }

    private static void RunInConsoleMode(string[] args)
    {
        try
        {
            var runningVersion = Assembly.GetExecutingAssembly().GetName().Version;

            // Set the Console Title and Colors.
            Gallerel.ConsoleApp.WriteLogo();
            Gallerel.ConsoleApp.WriteLine($"Monitoring Agent - Non Events {runningVersion}", ConsoleColor.Green);
            Console.WriteLine();

            // Enabling the Console to Start, Stop and Change Environment for the Service running in Console Mode
            Console.WriteLine(" In console mode");

            // Look for Arguments, /SetEnvironment="Production"
            if (args != null && args.Any())
            {
                // Any argument, even one that is not /SetEnvironment, means the service is not
                // started.
                ProcessArguments(args);
            }
            else
            {
                RunServiceInConsole();
            }
        }
        catch (Exception ex)
        {
            HandleConsoleException(ex);
        }
    }

    private static void ProcessArguments(string[] args)
    {
        // Matching is case-insensitive, and each match rewrites the file, so the last one wins.
        foreach (var confArg in args.Where(arg => arg.ToLower().StartsWith("/setenvironment=", StringComparison.Ordinal)))
        {
            // 16 is the length of "/setenvironment=", so /SetEnvironment="Production" yields
            // Production once the quotes are stripped.
            var newEnvironment = confArg.Substring(16).Replace("\"", "");
            NonEventHost.SetEnvironment(newEnvironment);
            Console.WriteLine(@"Updated Environment to " + newEnvironment);
        }

        Console.WriteLine("Press any key to quit");
        Console.ReadKey(true);
    }

    private static void RunServiceInConsole()
    {
        Gallerel.ConsoleApp.UseControlledTermination();
        Console.Write(@" Starting the service... ");
        NonEventHost service = new NonEventHost();
        // If Init throws, the exception reaches HandleConsoleException and Stop is never called.
        service.Init();

        Gallerel.ConsoleApp.WriteLine("OK!", ConsoleColor.Green);
        Console.WriteLine(" Press CTRL+C, CTRL+BREAK or suppress the application to exit");
        Console.WriteLine(@"");
        Gallerel.ConsoleApp.WaitOnTermination();

        Console.Write(@" Stopping the service... ");
        service?.Stop();
        Console.WriteLine(@"OK!");

        Gallerel.ConsoleApp.PostTermination();
    }

    private static void HandleConsoleException(Exception ex)
    {
        Console.WriteLine("");
        Gallerel.ConsoleApp.WriteLine("Unhandled exception thrown: ", ConsoleColor.Red);
        Gallerel.ConsoleApp.WriteLine(ex.ToString(), ConsoleColor.Red);
        // Waits for a key so the error stays readable before the console closes.
        Gallerel.ConsoleApp.WriteLine("Press any key to quit", ConsoleColor.White);
        Console.ReadKey(true);
    }
}
