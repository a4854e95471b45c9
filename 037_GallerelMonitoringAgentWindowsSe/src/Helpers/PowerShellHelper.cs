/*
 * Runs configured PowerShell scripts and turns their outcome into monitoring resources. QueryAsync
 * walks a group's enabled collections and builds one authentication per collection. It then runs
 * each enabled script in turn through RunPowerShellAsync, which moves the blocking run onto the
 * thread pool, and a script that fails becomes a usage holding the exception. ConvertToResources
 * later reads the usages stored on the server entry and maps each one to a PowerShell resource.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Threading.Tasks;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
    /// <summary>
    /// Runs PowerShell scripts through Windows PowerShell (System.Management.Automation): locally,
    /// or over WinRM on the authentication's address when that is another machine, and turns the
    /// script collections' results into PowerShell resources.
    /// </summary>
    internal static class PowerShellHelper
    {
        /// <summary>
        /// Passed to WSManConnectionInfo to pick the Windows PowerShell endpoint on the remote
        /// host.
        /// </summary>
        private const string PowerShellShellUri = "http://schemas.microsoft.com/powershell/Microsoft.PowerShell";
        /// <summary>
        /// This is WinRM's default HTTP listener port, and remote connections are always built as
        /// plain http on it.
        /// </summary>
        private const int WinRmHttpPort = 5985;
        /// <summary>
        /// One minute. QueryAsync does not pass a timeout, so every configured script gets this
        /// limit.
        /// </summary>
        private const int DefaultTimeoutMs = 60_000;

        /// <summary>
        /// Runs one script and reports its output. Error records make the result Error, warning
        /// records Warning, otherwise OK; LogText joins the output objects, one a line. The
        /// account of the authentication is used for a remote address, and locally too when
        /// useRemoteID is set. A runspace that cannot be opened, or a run longer than timeoutMs,
        /// throws.
        /// </summary>
        internal static Task<PowerShellUsage> RunPowerShellAsync(PowerShellScript script, PowerShellAuthentication authentication, bool useRemoteID = false, int timeoutMs = DefaultTimeoutMs)
        {
            // Task.Run keeps the synchronous open-and-invoke off the caller's thread, and its
            // exceptions surface when the task is awaited.
            return Task.Run(() => RunPowerShell(script, authentication, useRemoteID, timeoutMs));
        }

        private static PowerShellUsage RunPowerShell(PowerShellScript script, PowerShellAuthentication authentication, bool useRemoteID, int timeoutMs)
        {
            var usage = new PowerShellUsage { Name = script.DisplayName, Description = script.Description };
            var address = authentication?.Address;
            // A blank address, or one that IsLocalAddress accepts, runs in a local runspace. Any
            // other address goes over WinRM.
            var isRemote = !string.IsNullOrWhiteSpace(address) && !SecurityValidationHelper.IsLocalAddress(address);
            // CreateCredential gives null when no user name is set, so a remote runspace is then
            // built without an explicit credential.
            var credential = isRemote || useRemoteID ? CreateCredential(authentication) : null;
            var stopwatch = Stopwatch.StartNew();

            using var runspace = isRemote
                ? RunspaceFactory.CreateRunspace(new WSManConnectionInfo(new Uri($"http://{address}:{WinRmHttpPort}/wsman"), PowerShellShellUri, credential))
                : RunspaceFactory.CreateRunspace();
            runspace.Open();

            using var powerShell = PowerShell.Create();
            powerShell.Runspace = runspace;
            powerShell.AddScript(script.Script);

            // Invoke runs on its own task so the wait can give up after timeoutMs. Stop then asks
            // the pipeline to halt before the TimeoutException leaves, and the using declarations
            // still dispose the PowerShell object and the runspace.
            var invocation = Task.Run(() => powerShell.Invoke());
            if (!invocation.Wait(timeoutMs))
            {
                powerShell.Stop();
                throw new TimeoutException($"PowerShell script '{script.DisplayName}' did not finish within {timeoutMs} ms.");
            }

            // Null output objects are skipped, and each remaining one becomes a line through
            // ToString.
            usage.LogText = string.Join(Environment.NewLine, invocation.Result.Where(o => o != null).Select(o => o.ToString()));
            usage.LogTexts.AddRange(powerShell.Streams.Error.Select(e => (ResourceStatusCode.Error, e.ToString())));
            usage.LogTexts.AddRange(powerShell.Streams.Warning.Select(w => (ResourceStatusCode.Warning, w.Message)));
            // Any error record gives Error, only warning records give Warning, and no records give
            // OK. For example, two warnings and no errors give Warning.
            usage.Status = usage.LogTexts.Any(l => l.ResourceStatusCode == ResourceStatusCode.Error) ? ResourceStatusCode.Error
                : usage.LogTexts.Any() ? ResourceStatusCode.Warning
                : ResourceStatusCode.OK;
            // The time includes opening the runspace, because the stopwatch starts before the
            // runspace is created.
            usage.ExecutionTime = stopwatch.ElapsedMilliseconds;

            return usage;
        }

        /// <summary>
        /// Runs every enabled script of the group's enabled collections against the server; a
        /// script that cannot run gives a usage that carries the exception.
        /// </summary>
        internal static async Task<List<PowerShellUsage>> QueryAsync(GroupConfiguration group, WindowsServerEntry windowsServer)
        {
            var usages = new List<PowerShellUsage>();

            // A null collection list, or a null script list further down, counts as empty.
            foreach (var collection in (group.PowerShellScriptCollections ?? []).Where(c => c.Enabled))
            {
                // The collection's own address is used only when the collection is marked remote
                // and the address is not blank. Otherwise the server's address is taken, which
                // RunPowerShell still treats as remote unless it is local.
                var authentication = new PowerShellAuthentication
                {
                    UserName = collection.Authentication?.UserName,
                    Password = collection.Authentication?.Password,
                    IsRemote = collection.Authentication?.IsRemote ?? false,
                    Address = collection.Authentication?.IsRemote == true && !string.IsNullOrWhiteSpace(collection.Authentication.Address) ? collection.Authentication.Address : windowsServer.Address
                };

                foreach (var script in (collection.PowerShells ?? []).Where(s => s.Enabled))
                {
                    try
                    {
                        // Scripts run one after another, so a collection takes the sum of its
                        // scripts' times, each capped by the default timeout.
                        usages.Add(await RunPowerShellAsync(script, authentication).ConfigureAwait(false));
                    }
                    catch (Exception ex)
                    {
                        // Catching here keeps a timeout or a failed runspace from stopping the
                        // remaining scripts, and the failure is recorded as an Error usage.
                        usages.Add(new PowerShellUsage { Name = script.DisplayName, Description = script.Description, Status = ResourceStatusCode.Error, Exception = ex });
                    }
                }
            }

            return usages;
        }

        /// <summary>
        /// One PowerShell resource per script result of the server.
        /// </summary>
        internal static List<Resource> ConvertToResources(GroupConfiguration group, WindowsServerEntry windowsServer, bool generalError)
        {
            var resources = new List<Resource>();

            foreach (var usage in windowsServer.PowerShellsUsages ?? [])
            {
                var resource = new Resource
                {
                    CategoryId = WindowsServerCategories.PowerShell,
                    ApplicationId = windowsServer.ApplicationId,
                    Name = usage.Name,
                    Description = usage.Description,
                    StatusCode = usage.Status,
                    LogText = usage.HasException
                        ? LogTextPolicy.BuildExceptionCondition($"Cannot run PowerShell script '{usage.Name}': {usage.Exception.Message}")
                        : string.Join(Environment.NewLine, usage.LogTexts.Select(l => l.LogText).DefaultIfEmpty(usage.LogText))
                };

                // Applied to every script resource, so a server-level failure marks each of them.
                PerformanceHelper.SetGeneralError(generalError, resource);
                resources.Add(resource);
            }

            return resources;
        }

        private static PSCredential CreateCredential(PowerShellAuthentication authentication)
        {
            // No user name means no credential is built, whatever the password holds.
            if (string.IsNullOrWhiteSpace(authentication?.UserName))
            {
                return null;
            }

            var password = new SecureString();
            // A missing password gives an empty SecureString rather than a null one.
            foreach (var c in authentication.Password?.Value ?? string.Empty)
            {
                password.AppendChar(c);
            }

            // The string is frozen before PSCredential takes it.
            password.MakeReadOnly();
            return new PSCredential(authentication.UserName, password);
        }
    }
}
