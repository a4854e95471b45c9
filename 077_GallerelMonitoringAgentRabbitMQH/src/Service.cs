using System;
using System.ComponentModel;
using System.Net;
using System.Reflection;
using System.ServiceProcess;

using Gallerel.Libraries.Agents.Core;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Service;
using Gallerel.MonitoringAgent.RabbitMQ;
using Gallerel.MonitoringAgent.RabbitMQ.Models.Settings;

namespace Gallerel.MonitoringAgent.RabbitMQHost
{
  /// <summary>
  /// This is the class responsible for hosting the WCF service.
  /// </summary>
  /// <seealso cref="Gallerel.Libraries.Agents.Core.MonitorAgentHostServiceBase" />
  public partial class RabbitMQHost : MonitorAgentHostServiceBase
  {
    private IContainer components = null;

    /// <summary>
    /// Initializes a new instance of the <see cref="RabbitMQHost"/> class.
    /// </summary>
    public RabbitMQHost() : base("RabbitMQ", typeof(ServiceApi), new Gallerel.Libraries.Service.Models.ServiceSettings())
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Inits this instance.
    /// </summary>
    public override void Init()
    {
      try
      {
        LogInformation("Init", null);

        // Checked first so that a missing file fails here rather than inside the read.
        VerifyIfSettingsFileExists("SettingsFile");

        // NOTE Settings are read from file.
        var model = Gallerel.MonitoringAgent.RabbitMQ.ServiceApi.ReadFromSettingsFileJson<SettingsModel>();

        // Update model to latest version
        model = Gallerel.MonitoringAgent.RabbitMQ.ServiceApi.RefreshToLatestVersion(model);

        // The upgraded model is saved before it is applied or verified, so the file is already in
        // the current format even if a later step throws.
        Gallerel.MonitoringAgent.RabbitMQ.ServiceApi.WriteToSettingsFileJson(model);

        // Update Global Settings Object
        RabbitMQ.ServiceApi.UpdateServiceSettingsFromModel(ref _settings, model);

        // Verify Configuration Settings
        new Gallerel.MonitoringAgent.RabbitMQ.Core(ref _settings, false);

        VerifyEnvironment();

        // Create an instance of the service library.
        var service = new Gallerel.MonitoringAgent.RabbitMQ.ServiceApi(_version, ref _apiConnection, _currentUser, ref _settings);
        StartWebServiceHost(typeof(RabbitMQ.ServiceApi), service);
      }
      catch (System.Configuration.ConfigurationErrorsException ex)
      {
        LogError("Failed to start the service due to a configuration error", ex);
        throw;
      }
      catch (Exception ex)
      {
        LogError("Failed to start the service due to a error", ex);
        throw;
      }
    }

    /// <summary>
    /// Cleans up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (this.components != null))
      {
        this.components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new Container();
    }
  }

  /// <summary>
  /// Class containing methods for the Service
  /// </summary>
  public class Service
  {
    private static void Main(string[] args)
    {
      // Lets the operating system choose the TLS version for every connection this process makes
      // afterwards.
      ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;

      // Start service
      if (Environment.UserInteractive == false)
      {
        // Start as service!
        ServiceBase[] ServicesToRun;
        ServicesToRun = new ServiceBase[]
        {
          new RabbitMQHost()
        };
        ServiceBase.Run(ServicesToRun);
        // Keeps the console-only code from running under the service manager.
        return;
      }

      // In Console mode
      try
      {
        var version = Assembly.GetExecutingAssembly().GetName().Version;

        // Start the service and log anything that happens to the console.
        Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLogo();

        Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine(String.Format("Monitoring Agent - RabbitMQ {0}", version), ConsoleColor.Green);
        Console.WriteLine();
        Console.WriteLine(" In console mode");

        // Any argument at all switches console mode into setup only: matching switches are applied
        // and the program quits without starting the service, even if no argument matches.
        if (args != null && args.Length > 0)
        {
          // Always 16. The value is cut at this fixed offset and its quotes are removed, so
          // "/SetEnvironment=\"Test\"" gives Test.
          var length = "/setenvironment=".Length;

          foreach (var arg in args)
          {
            // Lower-casing makes the switch name case-insensitive; the value keeps its case.
            if (arg.ToLower().StartsWith("/setenvironment=", StringComparison.Ordinal))
            {
              RabbitMQHost.SetEnvironment(arg.Substring(length).Replace("\"", ""));
              Console.WriteLine("Updated Environment to " + arg.Substring(length).Replace("\"", ""));
            }
          }

          Console.WriteLine("Press any key to quit");
          Console.ReadKey(true);
          return;
        }

        Gallerel.Libraries.Common.Gallerel.ConsoleApp.UseControlledTermination();

        Console.Write(" Starting the service... ");

        var monitorAgentProcess = new RabbitMQHost();

        // Init automatically starts the service.
        monitorAgentProcess.Init();

        Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine("OK!", ConsoleColor.Green);
        Console.WriteLine(" Press CTRL+C, CTRL+BREAK or suppress the application to exit");
        Console.WriteLine("");

        // Wait for signal to exit!
        Gallerel.Libraries.Common.Gallerel.ConsoleApp.WaitOnTermination();

        Console.Write(" Stopping the service... ");
        monitorAgentProcess?.Stop();

        Console.WriteLine("OK!");
        Gallerel.Libraries.Common.Gallerel.ConsoleApp.PostTermination();
      }
      catch (Exception ex)
      {
        // Waits for a key so the error stays readable before the console closes.
        Console.WriteLine("");
        Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine("Unhandled exception thrown: ", ConsoleColor.Red);
        Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine(ex.ToString(), ConsoleColor.Red);
        Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine("Press any key to quit", ConsoleColor.White);
        Console.ReadKey(true);
      }
    }
  }
}
