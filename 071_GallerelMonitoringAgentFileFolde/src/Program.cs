/*
 * Entry point that either runs FileFolderHost under the service control manager or runs it in an
 * interactive console. In console mode, any command-line arguments switch to a settings-only path:
 * /setenvironment= values are written through FileFolderHost.SetEnvironment and the program exits
 * without starting the service. With no arguments it calls Init, waits for a termination signal,
 * then calls Stop. Any exception in console mode is printed and the window waits for a key.
 */
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceProcess;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Service;
using ConsoleApp = Gallerel.Libraries.Common.Gallerel.ConsoleApp;

namespace Gallerel.MonitoringAgent.FileFolderHost {
    public class Service {
        public static void Main(string[] args) {
            // TLS 1.0, 1.1 and 1.2 are enabled process-wide before any host or connection is
            // created.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            if (!Environment.UserInteractive) {
                ServiceBase.Run(new FileFolderHost());
            }
            else {
                try {
                    var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

                    ConsoleApp.WriteLogo();
                    ConsoleApp.WriteLine($"Monitoring Agent - File Folder (SMB, NFS, FTP/FTPS, SFTP) {version}", ConsoleColor.Green);
                    Console.WriteLine();
                    Console.WriteLine(" In console mode");

                    if (args != null && args.Count() > 0) {
                        // The prefix is 16 characters long, so Substring(16) yields the text after
                        // the equals sign.
                        int envLength = "/setenvironment=".Length;

                        foreach (var arg in args) {
                            // Only the copy used for matching is lowercased; the value is cut from
                            // the original arg, so "/SETENVIRONMENT=\"Test\"" matches and gives
                            // "Test" after the quotes are stripped.
                            if (arg.ToLower().StartsWith("/setenvironment=", StringComparison.Ordinal)) {
                                FileFolderHost.SetEnvironment(arg.Substring(envLength).Replace("\"", string.Empty));
                                Console.WriteLine("Updated Environment to " + arg.Substring(envLength).Replace("\"", string.Empty));
                            }
                        }

                        // Any argument, recognised or not, ends the program here without starting
                        // the service.
                        return;
                    }

                    ConsoleApp.UseControlledTermination();

                    Console.Write("Starting the service... ");

                    var service = new FileFolderHost();
                    service.Init();

                    Console.WriteLine("OK!");

                    Console.WriteLine(" Press CTRL+C, CTRL+BREAK or suppress the application to exit");
                    Console.WriteLine(string.Empty);

                    ConsoleApp.WaitOnTermination();

                    Console.Write(" Stopping the service... ");
                    service?.Stop();
                    Console.WriteLine("OK!");

                    ConsoleApp.PostTermination();
                }
                catch (Exception ex) {
                    Console.WriteLine(string.Empty);
                    Console.WriteLine("Unhandled exception thrown: ");
                    // Exception details go to standard error, while the prompts stay on standard
                    // output.
                    Console.Error.WriteLine(ex.ToString());
                    Console.WriteLine("Press any key to quit");
                    // Passing true keeps the pressed key from being echoed while the window stays
                    // open.
                    Console.ReadKey(true);
                }
            }
        }
    }
}
