using log4net;
using Microsoft.Azure.Relay;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Loggers;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.WindowsServer;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using System;
using System.ServiceProcess;

[assembly: System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "<Pending>", Scope = "member", Target = "~F:Gallerel.MonitoringAgent.WindowsServerHost.WindowsServerHost.components")]
[assembly: System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "<Pending>", Scope = "member", Target = "~M:Gallerel.MonitoringAgent.WindowsServerHost.Service.Main(System.String[])")]
[assembly: System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2007:Do not directly await a Task", Justification = "<Pending>", Scope = "member", Target = "~M:Gallerel.MonitoringAgent.WindowsServerHost.WindowsServerHost.OnStart(System.String[])")]
