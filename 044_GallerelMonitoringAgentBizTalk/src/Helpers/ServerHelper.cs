/*
 * Builds an inventory of BizTalk servers and of the BizTalk cumulative updates installed on each
 * one, by reading the remote Windows registry and the file share of each machine.
 * GetServersFromDatabaseAsync runs an embedded SQL query against the management database and
 * passes each returned name to CreateServer, which reads the BizTalk and Windows install paths
 * through the remote registry and marks the server Accessible or Failure.
 * GetCumulativeUpdatesForServers then takes those Server objects, reads the Uninstall keys in both
 * the 64-bit and 32-bit registry views, and compares each server's highest update number with the
 * highest one found on any server. Both server lists and update inventories are kept in a Cache
 * under fixed or name-derived keys, so repeated calls skip the remote work unless useCache is
 * false.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;
using Microsoft.Win32;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Common.Assemblies;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.Libraries.Service.Contracts;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    internal class ServerHelper : BaseHelper
    {
        // Constructor
        internal ServerHelper(ref IServiceSettings settings) : base(ref settings, "HostHelper")
        {
            // The settings object must be an ExtendedServiceSettings; any other implementation
            // makes this cast throw, so the helper cannot be built with it.
            _settings = (ExtendedServiceSettings)settings;
        }

        /// <summary>
        /// Returns a Server that starts as Accessible and is switched to Failure when a registry
        /// step fails. The Windows lookup runs only if the BizTalk lookup left the status
        /// Accessible. Each registry read runs on its own thread, so one server costs at most about
        /// two 5-second waits.
        /// </summary>
        private Server CreateServer(string serverName)
        {
            LogDebug($"CreateServer()");
            Server server = new Server
            {
                Name = serverName,
                Status = ResourceStatusCode.Accessible
            };

            try
            {
                // Written by the thread below through the closure and read here after Join, so it
                // stays null if the key is missing, the read throws or it has not finished within
                // the wait.
                RegistryKey regKey = null;
                LogDebug($"CreateServer() - Trying to get BizTalk installation path from registry on server '{serverName}'.");

                // Reading the registry values might be slow, building a thread to allow this method to set a fail statusCode when something is wrong
                var job = new Thread(() =>
                {
                    try
                    {
                        using (var baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, server.Name))
                        {
                            regKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Biztalk Server\3.0")
                                ;
                        }
                    }
                    catch (Exception ex)
                    {
                        server.Status = ResourceStatusCode.Failure;
                        LogError($"CreateServer() - Couldn't read registry key 'SOFTWARE\\Microsoft\\Biztalk Server\\3.0' from server '{serverName}'", ex);
                    }

                    return;
                });

                // Join(5000) returns after at most 5 seconds whether or not the thread has
                // finished, so a slow remote registry cannot hold up this method for longer than
                // that.
                job.SetApartmentState(ApartmentState.STA);
                job.Start();
                job.Join(5000);                 // wait 5 sec for reading registry

                if (regKey != null)
                {
                    string btInstLocation = (string)regKey.GetValue("InstallPath");
                    regKey.Dispose();
                    LogDebug($"CreateServer() - BizTalk installation path '{btInstLocation}' for server '{serverName}' from registry");

                    // BTInstPath is filled only when one of the two checks that use it is enabled;
                    // otherwise it is left unset even though the path was read.
                    if (_settings.HealthCheckConfiguration.Assemblies.CheckInstallationFolder || _settings.HealthCheckConfiguration.Assemblies.CheckBizTalkConfiguration)
                    {
                        server.BTInstPath = btInstLocation;
                    }

                    if (_settings.HealthCheckConfiguration.Assemblies.CheckPipelineFolder)
                    {
                        // For example, an InstallPath of C:\BizTalk\ gives C:\BizTalk\Pipeline
                        // Components.
                        server.BTPipelineComponentsPath = Path.Combine(btInstLocation, @"Pipeline Components");
                    }
                }
                else
                {
                    LogDebug($"CreateServer() - Couldn't get BizTalk installation folder from Registry on server: '{serverName}'.");
                    // This branch also runs when the thread's catch has already set Failure, so
                    // that case still gets a StatusMessage here.
                    server.StatusMessage = "Couldn't get BizTalk installation folder from Registry. Check prerequisites";
                    server.Status = ResourceStatusCode.Failure;
                }
            }
            catch (Exception ex)
            {
                LogError($"CreateServer() - Try to get BizTalk installation path from registry on server '{serverName}'.", ex);
                server.StatusMessage = $@"An error occurred getting BizTalk installation path from registry on server '{serverName}'";
                server.Status = ResourceStatusCode.Failure;
            }

            // Get Installation Folder for Windows (only if we haven't failed above)
            if (server.Status == ResourceStatusCode.Accessible)
            {
                // Get path for Windows folder
                try
                {
                    LogDebug($"CreateServer() - Trying to get Windows installation path from registry on server '{serverName}'.");

                    // Declared again for this second lookup so the two threads never share a
                    // captured variable.
                    RegistryKey regKey = null;

                    // Reading the registry values might be slow, building a thread to allow this method to set a fail statusCode when something is wrong
                    var job = new Thread(() =>
                    {
                        try
                        {
                            using (var baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, server.Name))
                            {
                                regKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                            }
                        }
                        catch (Exception ex)
                        {
                            LogError($"CreateServer() - Couldn't read registry key 'SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion' from server '{serverName}'", ex);
                        }

                        return;
                    });

                    job.SetApartmentState(ApartmentState.STA);
                    job.Start();
                    job.Join(5000);                 // wait 5 sec for reading registry

                    if (regKey != null)
                    {
                        // The "PathName" value of the Windows NT\CurrentVersion key is stored as
                        // the server's Windows folder.
                        string winDir = (string)regKey.GetValue("PathName");
                        regKey.Dispose();

                        LogDebug($"CreateServer() - Windows installation path for '{serverName}': '{winDir}'");
                        server.WinDir = winDir;
                        server.Status = ResourceStatusCode.Accessible;
                    }
                    else
                    {
                        LogDebug($"Failed to get Windows installation path from registry on server '{server.Name}'.");
                        server.Status = ResourceStatusCode.Failure;
                    }
                }
                catch (Exception ex)
                {
                    LogError($"CreateServer() - Error occurred getting windows installation path for server '{serverName}'", ex);
                    server.Status = ResourceStatusCode.Failure;
                }
            }


            // Return server information
            return server;
        }

        /// <summary>
        /// Get all BizTalk Servers from Database Query
        /// </summary>
        /// <param name="useCache">if <see langword="true"/> [use cache].</param>
        internal List<Server> GetServersFromDatabase(bool useCache = true)
        {
            // Blocks the caller until the async query finishes and passes no cancellation token.
            return GetServersFromDatabaseAsync(useCache, CancellationToken.None)
                .GetAwaiter()
                .GetResult();
        }

        /// <summary>
        /// With useCache true, a list found under "bizTalkServers" is returned without touching the
        /// database. An empty list is cached as well, so a query that found no servers is not
        /// repeated while that entry lasts.
        /// </summary>
        internal async Task<List<Server>> GetServersFromDatabaseAsync(
            bool useCache = true,
            CancellationToken cancellationToken = default)
        {
            Cache cache = new Cache();
            List<Server> servers = null;
            if (useCache)
                servers = (List<Models.Server>)cache.Get("bizTalkServers");

            if (servers == null)
            {
                servers = new List<Server>();

                var connectionString = new SqlConnectionStringBuilder
                {
                    ConnectionString = _settings.ConnectionString
                };

                // InitialCatalog of the configured connection string is the database name handed
                // to ReplaceMgmtDbPlaceholder along with the SQL.
                var mgmtDbName = connectionString.InitialCatalog;

                using (var conn = new SqlConnection(_settings.ConnectionString))
                {
                    await conn.OpenAsync(cancellationToken).ConfigureAwait(false);

                    string sql = EmbeddedResources.GetString(
                        "Gallerel.MonitoringAgent.BizTalk.SQL.SelectServers.sql",
                        Assembly.GetAssembly(typeof(HealthCheckHelper)));

                    using (var command = new SqlCommand(ReplaceMgmtDbPlaceholder(sql, mgmtDbName), conn))
                    {
                        command.CommandTimeout = _settings.SqlCommandTimeoutSeconds;

                        SqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);

                        if (reader.HasRows)
                        {
                            Server server = null;

                            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                            {
                                // Column index 1 of each row is taken as the server name, so the
                                // embedded query must keep that column order.
                                var serverName = reader.GetString(1);

                                // CreateServer runs synchronously inside the read loop, so each
                                // row can add several seconds of registry waits while the reader
                                // stays open.
                                server = CreateServer(serverName);
                                servers.Add(server);
                            }
                        }
                        else
                        {
                            LogWarning("No Servers found!");
                        }

                        reader.Close();
                    }
                }

                // Expiry is passed as 60 * 60, that is 3600; the whole list, successes and
                // failures alike, is cached under the same key.
                cache.Add("bizTalkServers", servers, CachePriority.Default, 60 * 60);
            }

            return servers;
        }

        /// <summary>
        /// The cache key holds the sorted, non-blank server names, so lists with the same names in
        /// any order share one entry. For example, servers B and A give
        /// "bizTalkServersCumulativeUpdates::A|B".
        /// </summary>
        internal List<ServerCumulativeUpdateInventory> GetCumulativeUpdatesForServers(List<Server> servers, bool useCache = true)
        {
            servers = servers ?? new List<Server>();

            var serverNames = servers
                .Select(s => s.Name)
                .Where(n => !string.IsNullOrWhiteSpace(n))
                .OrderBy(n => n)
                .ToList();

            var cacheKey = "bizTalkServersCumulativeUpdates::" + string.Join("|", serverNames);

            if (useCache)
            {
                var cached = (List<ServerCumulativeUpdateInventory>)new Cache().Get(cacheKey);
                if (cached != null)
                {
                    return cached;
                }
            }

            var results = new List<ServerCumulativeUpdateInventory>();

            foreach (var server in servers)
            {
                results.Add(GetCumulativeUpdatesForServer(server));
            }

            // The target is the highest LatestCumulativeUpdateNumber across all results, and 0
            // when the list is empty.
            var targetCu = results.Any() ? results.Max(x => x.LatestCumulativeUpdateNumber) : 0;

            foreach (var item in results)
            {
                // A server counts as matching only if it was read successfully and is at the
                // target. For example, numbers 3, 5 and 5 give a target of 5, and only the two
                // servers at 5 are marked true.
                item.IsLatestMatch = item.Status == ResourceStatusCode.Accessible && targetCu > 0 && item.LatestCumulativeUpdateNumber == targetCu;
            }

            // Expiry is passed as 6 * 60 * 60, that is 21600, six times the value used for the
            // server list.
            new Cache().Add(cacheKey, results, CachePriority.Default, 6 * 60 * 60);
            return results;
        }

        /// <summary>
        /// Starts from the server's own status and message, so a server that failed in CreateServer
        /// is reported as it is without any further registry access.
        /// </summary>
        private ServerCumulativeUpdateInventory GetCumulativeUpdatesForServer(Server server)
        {
            var inventory = new ServerCumulativeUpdateInventory
            {
                ServerName = server?.Name,
                Status = server?.Status ?? ResourceStatusCode.Failure,
                StatusMessage = server?.StatusMessage
            };

            if (server == null || string.IsNullOrWhiteSpace(server.Name))
            {
                inventory.Status = ResourceStatusCode.Failure;
                inventory.StatusMessage = "Server name is missing.";
                return inventory;
            }

            if (server.Status != ResourceStatusCode.Accessible)
            {
                inventory.StatusMessage = string.IsNullOrWhiteSpace(server.StatusMessage) ? "Server is not available for remote registry queries." : server.StatusMessage;
                return inventory;
            }

            try
            {
                var combinedUpdates = new List<BizTalkCumulativeUpdate>();
                // Both registry views are read because an update may be registered in either the
                // 64-bit or the 32-bit Uninstall key. An exception from either read lands in the
                // catch below and fails the whole inventory.
                combinedUpdates.AddRange(ReadCumulativeUpdatesFromUninstallHive(server.Name, RegistryView.Registry64));
                combinedUpdates.AddRange(ReadCumulativeUpdatesFromUninstallHive(server.Name, RegistryView.Registry32));

                // Entries with the same number, KB and display name, for example one found in each
                // view, are reduced to one, keeping the newest install time. The list is then
                // sorted highest update first.
                inventory.InstalledCumulativeUpdates = combinedUpdates
                    .GroupBy(u => $"{u.CumulativeUpdateNumber}|{u.KbArticle}|{u.DisplayName}", StringComparer.OrdinalIgnoreCase)
                    .Select(g => g.OrderByDescending(x => x.InstalledOnUtc).First())
                    .OrderByDescending(x => x.CumulativeUpdateNumber)
                    .ThenByDescending(x => x.InstalledOnUtc)
                    .ToList();

                // Takes the Setup.log path of the first update in that order that has one, so the
                // path usually belongs to the highest update.
                inventory.DiagnosticsPath = inventory.InstalledCumulativeUpdates
                    .Select(x => x.DiagnosticsLogPath)
                    .FirstOrDefault(x => !string.IsNullOrWhiteSpace(x));

                inventory.LatestCumulativeUpdateNumber = inventory.InstalledCumulativeUpdates.Any() ? inventory.InstalledCumulativeUpdates.Max(x => x.CumulativeUpdateNumber) : 0;
                inventory.Status = ResourceStatusCode.Accessible;

                // No updates found still counts as Accessible, with LatestCumulativeUpdateNumber 0
                // and an explanatory message.
                if (!inventory.InstalledCumulativeUpdates.Any())
                {
                    inventory.StatusMessage = "No BizTalk cumulative updates were found in the remote registry uninstall keys.";
                }
            }
            catch (Exception ex)
            {
                inventory.Status = ResourceStatusCode.Failure;
                inventory.StatusMessage = $"Unable to read remote registry uninstall keys on '{server.Name}': {ex.Message}";
                LogError($"Failed to read cumulative updates from server '{server.Name}'.", ex);
            }

            return inventory;
        }

        /// <summary>
        /// Opens HKLM on the remote machine in the given view and returns one entry for each
        /// Uninstall subkey whose DisplayName passes the BizTalk and update-number filters. A
        /// missing Uninstall key gives an empty list, while connection errors are left to the
        /// caller.
        /// </summary>
        private static List<BizTalkCumulativeUpdate> ReadCumulativeUpdatesFromUninstallHive(string serverName, RegistryView view)
        {
            var results = new List<BizTalkCumulativeUpdate>();

            using (var hklm = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, serverName, view))
            using (var uninstallRoot = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"))
            {
                if (uninstallRoot == null)
                {
                    return results;
                }

                foreach (var subKeyName in uninstallRoot.GetSubKeyNames())
                {
                    using (var updateKey = uninstallRoot.OpenSubKey(subKeyName))
                    {
                        if (updateKey == null)
                        {
                            continue;
                        }

                        var displayName = updateKey.GetValue("DisplayName") as string;
                        if (!LooksLikeBizTalkCumulativeUpdate(displayName))
                        {
                            continue;
                        }

                        // A name can pass the filter above (for example "Cumulative Update for
                        // BizTalk") without a number, and such entries are dropped here.
                        var cuNumber = ExtractCuNumber(displayName);
                        if (cuNumber <= 0)
                        {
                            continue;
                        }

                        var installLocation = updateKey.GetValue("InstallLocation") as string;
                        var diagnosticsLogPath = BuildDiagnosticsLogPath(serverName, installLocation);
                        var installedOnUtc = GetInstallDateFromUninstallEntry(updateKey);
                        // When the Setup.log under the install location can be read over the admin
                        // share, its last write time replaces the date taken from the registry.
                        var diagnosticsLastWriteUtc = GetDiagnosticsLogLastWriteTimeUtc(diagnosticsLogPath);
                        if (diagnosticsLastWriteUtc.HasValue)
                        {
                            installedOnUtc = diagnosticsLastWriteUtc;
                        }

                        var update = new BizTalkCumulativeUpdate
                        {
                            DisplayName = displayName,
                            CumulativeUpdateNumber = cuNumber,
                            KbArticle = ExtractKbNumber(displayName),
                            DisplayVersion = updateKey.GetValue("DisplayVersion") as string,
                            InstallLocation = installLocation,
                            DiagnosticsLogPath = diagnosticsLogPath,
                            InstalledOnUtc = installedOnUtc
                        };

                        results.Add(update);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// A name passes only if it contains "BizTalk" and either "Cumulative Update" or a CU token
        /// such as "CU 7", all case-insensitive.
        /// </summary>
        private static bool LooksLikeBizTalkCumulativeUpdate(string displayName)
        {
            if (string.IsNullOrWhiteSpace(displayName))
            {
                return false;
            }

            var isBizTalk = displayName.IndexOf("BizTalk", StringComparison.OrdinalIgnoreCase) >= 0;
            var isCu = displayName.IndexOf("Cumulative Update", StringComparison.OrdinalIgnoreCase) >= 0
                       || Regex.IsMatch(displayName, @"\bCU\s*\d+\b", RegexOptions.IgnoreCase);

            return isBizTalk && isCu;
        }

        /// <summary>
        /// "Cumulative Update 4 for BizTalk" gives 4 from the first pattern; "BizTalk CU12" fails
        /// the first pattern and gives 12 from the second. A name matching neither pattern, or a
        /// number too large for int, gives 0.
        /// </summary>
        private static int ExtractCuNumber(string displayName)
        {
            if (string.IsNullOrWhiteSpace(displayName))
            {
                return 0;
            }

            var cumulativeMatch = Regex.Match(displayName, @"Cumulative\s+Update\s*(?<num>\d+)", RegexOptions.IgnoreCase);
            if (cumulativeMatch.Success && int.TryParse(cumulativeMatch.Groups["num"].Value, out var cumulativeValue))
            {
                return cumulativeValue;
            }

            var cuMatch = Regex.Match(displayName, @"\bCU\s*(?<num>\d+)\b", RegexOptions.IgnoreCase);
            if (cuMatch.Success && int.TryParse(cuMatch.Groups["num"].Value, out var cuValue))
            {
                return cuValue;
            }

            return 0;
        }

        private static string ExtractKbNumber(string displayName)
        {
            if (string.IsNullOrWhiteSpace(displayName))
            {
                return null;
            }

            // Only a KB number in brackets counts: "(KB1234567)" gives "1234567", while a bare
            // "KB1234567" gives null.
            var kbMatch = Regex.Match(displayName, @"\(KB(?<kb>\d+)\)", RegexOptions.IgnoreCase);
            if (!kbMatch.Success)
            {
                return null;
            }

            return kbMatch.Groups["kb"].Value;
        }

        /// <summary>
        /// Handles the forms a registry value can take: a DateTime is turned into UTC, an int or
        /// long (DWORD or QWORD) goes to the numeric parser, and anything else is handled as text.
        /// Text that fails every parse gives null.
        /// </summary>
        private static DateTime? ParseInstallDate(object installDateValue)
        {
            if (installDateValue == null)
            {
                return null;
            }

            if (installDateValue is DateTime dt)
            {
                return dt.Kind == DateTimeKind.Utc ? dt : dt.ToUniversalTime();
            }

            if (installDateValue is long l)
            {
                return ParseNumericInstallDate(l);
            }

            if (installDateValue is int i)
            {
                return ParseNumericInstallDate(i);
            }

            var asString = installDateValue.ToString();
            if (string.IsNullOrWhiteSpace(asString))
            {
                return null;
            }

            if (long.TryParse(asString, out var numeric))
            {
                var parsed = ParseNumericInstallDate(numeric);
                if (parsed.HasValue)
                {
                    // Any value from the numeric parser wins. A yyyyMMdd text such as "20240115"
                    // gives no numeric value and goes on to the branch below.
                    return parsed;
                }
            }

            // Both text branches take the value as local time and turn it into UTC, so the result
            // depends on the time zone of the machine running this code.
            if (DateTime.TryParseExact(asString, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var parsedDate))
            {
                return parsedDate.ToUniversalTime();
            }

            if (DateTime.TryParse(asString, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var parsedGeneric))
            {
                return parsedGeneric.ToUniversalTime();
            }

            return null;
        }

        private static DateTime? GetInstallDateFromUninstallEntry(RegistryKey updateKey)
        {
            if (updateKey == null)
            {
                return null;
            }

            // Checked in this order, and the first value that parses wins; GetValue gives null for
            // a missing name, which ParseInstallDate turns into null.
            var values = new[]
            {
                updateKey.GetValue("InstallDate"),
                updateKey.GetValue("InstalledOn"),
                updateKey.GetValue("InstallTime"),
                updateKey.GetValue("InstallTimestamp")
            };

            foreach (var value in values)
            {
                var parsed = ParseInstallDate(value);
                if (parsed.HasValue)
                {
                    return parsed;
                }
            }

            return null;
        }

        /// <summary>
        /// Tries the value as a Windows file time, then Unix milliseconds, then Unix seconds. For
        /// example, 1700000000 is read as seconds and 1700000000000 as milliseconds. Zero,
        /// negatives and values up to 1000000000 give null.
        /// </summary>
        private static DateTime? ParseNumericInstallDate(long numericValue)
        {
            if (numericValue <= 0)
            {
                return null;
            }

            // The numeric value is tried as a Windows file time first. Only values from the Unix
            // epoch as a file time up to the DateTime.MaxValue file time pass this test, so
            // smaller values go on to the Unix branches below.
            if (numericValue >= DateTimeOffset.FromUnixTimeSeconds(0).UtcDateTime.ToFileTimeUtc() && numericValue < DateTime.MaxValue.ToFileTimeUtc())
            {
                try
                {
                    return DateTime.FromFileTimeUtc(numericValue);
                }
                catch
                {
                    // Ignore and continue with unix parsing attempts.
                }
            }

            // This covers values above 1000000000000 that are too small to be file times. Values
            // above the largest Unix millisecond count that DateTimeOffset accepts make it throw,
            // and they come back as null.
            if (numericValue > 1000000000000)
            {
                try
                {
                    return DateTimeOffset.FromUnixTimeMilliseconds(numericValue).UtcDateTime;
                }
                catch
                {
                    return null;
                }
            }

            // Values from just over 1000000000 up to 1000000000000 land here. Those above
            // 253402300799 make FromUnixTimeSeconds throw and give null.
            if (numericValue > 1000000000)
            {
                try
                {
                    return DateTimeOffset.FromUnixTimeSeconds(numericValue).UtcDateTime;
                }
                catch
                {
                    return null;
                }
            }

            return null;
        }

        private static string BuildDiagnosticsLogPath(string serverName, string installLocation)
        {
            if (string.IsNullOrWhiteSpace(serverName) || string.IsNullOrWhiteSpace(installLocation))
            {
                return null;
            }

            // Registry install locations can carry surrounding quotes, so spaces and quotes are
            // stripped before the path is turned into a share path.
            var normalizedInstallLocation = installLocation.Trim().Trim('"');
            if (string.IsNullOrWhiteSpace(normalizedInstallLocation))
            {
                return null;
            }

            var remoteInstallPath = ConvertToAdminSharePath(serverName, normalizedInstallLocation);
            if (string.IsNullOrWhiteSpace(remoteInstallPath))
            {
                return null;
            }

            return Path.Combine(remoteInstallPath, "Setup.log");
        }

        /// <summary>
        /// A path that already starts with \\ is returned unchanged. A drive path is turned into an
        /// admin share: with server SRV, "C:\Program Files\X" becomes \\SRV\c$\Program Files\X, and
        /// "C:\" becomes \\SRV\c$. Any other form, such as "C:foo", is returned trimmed but
        /// otherwise unchanged.
        /// </summary>
        private static string ConvertToAdminSharePath(string serverName, string path)
        {
            if (string.IsNullOrWhiteSpace(serverName) || string.IsNullOrWhiteSpace(path))
            {
                return null;
            }

            var normalized = path.Trim();
            if (normalized.StartsWith("\\\\", StringComparison.OrdinalIgnoreCase))
            {
                return normalized;
            }

            if (normalized.Length >= 3 && char.IsLetter(normalized[0]) && normalized[1] == ':')
            {
                if (normalized[2] == '\\' || normalized[2] == '/')
                {
                    var driveLetter = char.ToLowerInvariant(normalized[0]);
                    // Forward slashes are turned into backslashes so that a path such as
                    // "D:/Apps/BT" gives \\SRV\d$\Apps\BT.
                    var relativePath = normalized.Substring(3).Replace('/', '\\');

                    if (string.IsNullOrWhiteSpace(relativePath))
                    {
                        return $@"\\{serverName}\{driveLetter}$";
                    }

                    return $@"\\{serverName}\{driveLetter}$\{relativePath}";
                }
            }

            return normalized;
        }

        /// <summary>
        /// A missing file and any error while reading it, such as an unreachable share or denied
        /// access, both give null, so the registry date is kept.
        /// </summary>
        private static DateTime? GetDiagnosticsLogLastWriteTimeUtc(string diagnosticsLogPath)
        {
            if (string.IsNullOrWhiteSpace(diagnosticsLogPath))
            {
                return null;
            }

            try
            {
                if (!File.Exists(diagnosticsLogPath))
                {
                    return null;
                }

                var fileInfo = new FileInfo(diagnosticsLogPath);
                return fileInfo.LastWriteTimeUtc;
            }
            catch
            {
                return null;
            }
        }
    }
}
