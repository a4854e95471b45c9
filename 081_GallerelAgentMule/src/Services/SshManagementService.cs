/*
 * Each query opens its own SSH session to the Mule host and sends one mule CLI command through an
 * interactive shell. It reads the output up to the next prompt and parses the rows with regular
 * expressions into a dictionary or into lists of endpoints and connectors. No connection is kept
 * between calls, so InitAsync only tests that a login works, DisposeAsync has nothing to release,
 * and the methods can be called in any order. The overloads scoped to one application catch every
 * error and return an empty list. The unscoped queries let SSH errors reach the caller.
 */
using System;
using log4net;
using System.Text;
using System.Threading;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Collections.Generic;
using Renci.SshNet.Common;
using Gallerel.Agent.Mule.Models;
using Gallerel.Agent.Mule.Models.Settings;

namespace Gallerel.Agent.Mule.Services;

/// <summary>
/// SSH-based implementation of ISshManagementService that connects to MuleSoft Enterprise Edition
/// and retrieves application, connector, and endpoint information.
/// </summary>
public class SshManagementService : ISshManagementService
{
    /// <summary>
    /// Static logger shared by all instances; it is the only state the class holds.
    /// </summary>
    private static readonly ILog log = LogManager.GetLogger("Gallerel Agent Mule - SshManagementService");

    /// <inheritdoc />
    public async Task<bool> InitAsync(MuleObject mule, CancellationToken cancellationToken = default)
    {
        try
        {
            // Address, port 22, user name and password method match ExecuteCommandSync, so a true
            // result means later command sessions can log in the same way.
            string userName = mule.Name;
            string password = string.Empty;
            var port = 22;

            // Create connection info to test connection
            Renci.SshNet.ConnectionInfo connectionInfo = new(mule.Address, port, mule.Name,
                new Renci.SshNet.PasswordAuthenticationMethod(userName, password));

            // Test connection by connecting and immediately disconnecting
            using var client = new Renci.SshNet.SshClient(connectionInfo);
            // Connect throws if the host is unreachable or login is refused; the catch below turns
            // that into false.
            client.Connect();
            client.Disconnect();

            // Task.FromResult is already complete, so the whole method runs synchronously on the
            // caller's thread.
            return await Task.FromResult(true);
        }
        catch (Exception exception)
        {
            log.Error($"InitAsync failed", exception);
            return false;
        }
    }

    /// <inheritdoc />
    public Task DisposeAsync(MuleObject mule)
    {
        // No connection pooling for SSH, no cleanup needed
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task<Dictionary<string, bool>> GetApplicationsAsync(MuleObject mule, CancellationToken cancellationToken = default)
    {
        // The SSH call is outside any try block, and the method is not async, so connection errors
        // are thrown directly to the caller rather than stored in a faulted task.
        var returnString = ExecuteCommandSync("mule apps", mule);
        var applications = new Dictionary<string, bool>();
        var regexOptions = RegexOptions.IgnoreCase | RegexOptions.Multiline;
        var sb = new StringBuilder();

        // First alternative captures, in order: name (group 1), weekday (2), month (3), day (4),
        // time (5), zone (6), year (7), and two booleans (8, 9). This name group can match an
        // empty string.
        sb.Append(@"([-_.A-Za-z0-9]*)");

        sb.Append(@"[ ]+");
        sb.Append(@"(Mon|Tue|Wed|Thu|Fri|Sat|Sun)");
        sb.Append(@" ");
        // Required because of culture differences in datetime strings between Linux/Windows
        sb.Append(@"(Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec)");
        sb.Append(@" ");
        sb.Append(@"([0-9]{1,2})");
        sb.Append(@" ");
        sb.Append(@"([0-9]{1,2}:[0-9]{1,2}:[0-9]{1,2})");
        sb.Append(@" ");
        sb.Append(@"([A-Z]{3,4})");
        sb.Append(@" ");
        sb.Append(@"([0-9]{4,4})");
        sb.Append(@" ");
        sb.Append(@"(true|false)");
        sb.Append(@"[ ]+");
        sb.Append(@"(true|false)");
        // Second alternative covers rows whose date column reads null. Its groups are numbered
        // after the first alternative's: name is 10 and the booleans are 11 and 12. The literal
        // null is not captured.
        sb.Append(@"|");// ELSE pattern
        sb.Append(@"([-_.A-Za-z0-9]*)");
        sb.Append(@"[ ]+");
        sb.Append(@"null");
        sb.Append(@"[ ]+");
        sb.Append(@"(true|false)");
        sb.Append(@"[ ]+");
        sb.Append(@"(true|false)");

        // IgnoreCase lets the day and month names and true/false match in any case, and bool.Parse
        // also accepts any case, so the Parse calls below do not fail on matched text.
        var matchCollection = Regex.Matches(returnString, sb.ToString(), regexOptions);

        // Read all
        foreach (Match match in matchCollection)
        {
            try
            {
                // The value stored is always the second boolean column. For example, a row
                // "billing null true false" matches the second alternative, so group 1 is empty,
                // group 10 is "billing", group 12 is "false", and billing maps to false.
                if (match.Groups[1].Length > 0)
                {
                    // Add throws on a repeated name. The catch below logs it and the loop goes on,
                    // so the first row for a name wins.
                    applications.Add(match.Groups[1].Value, bool.Parse(match.Groups[9].Value));

                    continue;
                }

                // Reached either for the null-date form or for a first-alternative match with an
                // empty name. In the latter case group 10 is empty too, and the row is skipped.
                if (match.Groups[10].Length > 0)
                {
                    applications.Add(match.Groups[10].Value, bool.Parse(match.Groups[12].Value));

                    continue;
                }
            }
            catch (Exception exception)
            {
                log.Error("GetApplications(), " + exception.Message);
            }
        }

        return Task.FromResult(applications);
    }

    /// <inheritdoc />
    public Task<List<MuleEndPoint>> GetEndPointsAsync(MuleObject mule, CancellationToken cancellationToken = default)
    {
        // The Mule object's name is single-quoted before it goes into the shell command line.
        var returnString = ExecuteCommandSync($"mule endpoints -a {QuoteArgument(mule.Name)}", mule);

        var endPoints = new List<MuleEndPoint>();
        var regexOptions = RegexOptions.IgnoreCase | RegexOptions.Multiline;
        var sb = new StringBuilder();

        // Groups: 1 name, 2 address (slashes and colons allowed), 3 component, 4 inbound, 5
        // outbound, 6 connected. Each text column needs at least one character.
        sb.Append(@"([-_.A-Za-z0-9]+)");
        sb.Append(@"[ ]+");
        sb.Append(@"([-_./:A-Za-z0-9]+)");
        sb.Append(@"[ ]+");
        sb.Append(@"([-_.A-Za-z0-9]+)");
        sb.Append(@"[ ]+");
        sb.Append(@"(true|false)");
        sb.Append(@"[ ]+");
        sb.Append(@"(true|false)");
        sb.Append(@"[ ]+");
        sb.Append(@"(true|false)");

        // There is no try here. The regex restricts groups 4 to 6 to true/false, so parsing cannot
        // throw, and only SSH errors escape.
        var matchCollection = Regex.Matches(returnString, sb.ToString(), regexOptions);

        foreach (Match match in matchCollection)
        {
            var endPoint = new MuleEndPoint
            {
                Name = match.Groups[1].Value,
                Address = match.Groups[2].Value,
                ComponentName = match.Groups[3].Value,
                Inbound = bool.Parse(match.Groups[4].Value),
                Outbound = bool.Parse(match.Groups[5].Value),
                Connected = bool.Parse(match.Groups[6].Value)
            };

            endPoints.Add(endPoint);
        }

        return Task.FromResult(endPoints);
    }

    /// <inheritdoc />
    public Task<List<MuleConnector>> GetConnectorsAsync(MuleObject mule, CancellationToken cancellationToken = default)
    {
        // Same quoting and single-session flow as the endpoint query.
        var returnString = ExecuteCommandSync($"mule connectors -a {QuoteArgument(mule.Name)}", mule);

        var connectors = new List<MuleConnector>();
        var regexOptions = RegexOptions.IgnoreCase | RegexOptions.Multiline;
        var sb = new StringBuilder();

        // Groups: 1 name, 2 protocol, 3 started, 4 disposed. The trailing [ ]+ means a row matches
        // only when at least one space follows the disposed column.
        sb.Append(@"([-_.A-Za-z0-9]+)");
        sb.Append(@"[ ]+");
        sb.Append(@"([-_./:A-Za-z0-9]+)");
        sb.Append(@"[ ]+");
        sb.Append(@"(true|false)");
        sb.Append(@"[ ]+");
        sb.Append(@"(true|false)");
        sb.Append(@"[ ]+");

        var matchCollection = Regex.Matches(returnString, sb.ToString(), regexOptions);

        foreach (Match match in matchCollection)
        {
            var connector = new MuleConnector
            {
                Name = match.Groups[1].Value,
                Protocol = match.Groups[2].Value,
                Started = bool.Parse(match.Groups[3].Value),
                Disposed = bool.Parse(match.Groups[4].Value)
            };

            connectors.Add(connector);
        }

        return Task.FromResult(connectors);
    }

    /// <inheritdoc />
    public Task<string> ExecuteCommandAsync(string command, MuleObject mule, CancellationToken cancellationToken = default)
    {
        // Runs the command while blocking the caller, then wraps the captured text in an already
        // completed task.
        var result = ExecuteCommandSync(command, mule);
        return Task.FromResult(result);
    }

    /// <summary>
    /// Synchronously executes a command over SSH and returns the output.
    /// </summary>
    private string ExecuteCommandSync(string command, MuleObject mule)
    {
        // A new client is built and connected on every call, and it is closed before returning, so
        // nothing is reused across commands.
        var address = mule.Address;
        var port = 22;
        var username = mule.Name;
        var password = string.Empty;

        Renci.SshNet.ConnectionInfo connectionInfo = new(address, port, username,
            new Renci.SshNet.PasswordAuthenticationMethod(username, password));

        using var ssh = new Renci.SshNet.SshClient(connectionInfo);
        ssh.Connect();

        // Output and input speed modes sent with the pseudo-terminal request for the shell.
        var termKvp = new Dictionary<TerminalModes, uint>
            {
                { TerminalModes.TTY_OP_OSPEED, 129 },
                { TerminalModes.TTY_OP_ISPEED, 128 }
            };

        // Arguments are terminal name, 256 columns, 256 rows, 512 by 512 pixels and a 1024-byte
        // buffer.
        using var stream = ssh.CreateShellStream("terminalName", 256, 256, 512, 512, 1024, termKvp);
        // Drains the login banner up to the first $ or % prompt character and discards it, so it
        // does not mix into the command's output.
        stream.Expect(new Regex(@"([$%])"), connectionInfo.Timeout);

        stream.WriteLine(command);

        // Captures everything after the first prompt until the next $ or %, including the echoed
        // command. A $ or % inside the output ends the read early. On timeout Expect gives null,
        // which becomes an empty string, so the parsers return empty results.
        var returnString = stream.Expect(new Regex(@"([$%])"), connectionInfo.Timeout) ?? string.Empty;

        log.Debug("executeCommandSsh, " + returnString);

        // The using declarations also dispose the stream and client if an exception leaves the
        // method early.
        ssh.Disconnect();

        return returnString;
    }

    /// <summary>
    /// Wraps a value in single quotes so the remote shell passes it as one literal argument.
    /// </summary>
    private static string QuoteArgument(string value)
    {
        // Closes the quote, adds an escaped quote and reopens it. For example, o'k becomes
        // 'o'\''k', and null becomes ''.
        return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
    }

    /// <summary>
    /// Executes a command over SSH to get a list of endpoints for the specified application.
    /// Since SSH provides dynamic access to run any MuleSoft cloud-hub or runtime manager command, we can filter results closer to the API level.
    /// </summary>
    /// <param name="mule">The MuleSoft endpoint object.</param>
    /// <param name="applicationName">The name of the application to retrieve endpoints for.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of endpoints for the specified application.</returns>
    public async Task<List<MuleEndPoint>> GetEndPointsAsync(MuleObject mule, string applicationName,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Both the Mule name and the application name are quoted separately; the parsing regex
            // is the same as in the unscoped overload.
            var returnString = ExecuteCommandSync($"mule endpoints -a {QuoteArgument(mule.Name)} -app {QuoteArgument(applicationName)}", mule);
            var endPoints = new List<MuleEndPoint>();
            var regexOptions = RegexOptions.IgnoreCase | RegexOptions.Multiline;
            var sb = new StringBuilder();

            sb.Append(@"([-_.A-Za-z0-9]+)");
            sb.Append(@"[ ]+");
            sb.Append(@"([-_./:A-Za-z0-9]+)");
            sb.Append(@"[ ]+");
            sb.Append(@"([-_.A-Za-z0-9]+)");
            sb.Append(@"[ ]+");
            sb.Append(@"(true|false)");
            sb.Append(@"[ ]+");
            sb.Append(@"(true|false)");
            sb.Append(@"[ ]+");
            sb.Append(@"(true|false)");

            var matchCollection = Regex.Matches(returnString, sb.ToString(), regexOptions);

            // Process all endpoint matches
            foreach (Match match in matchCollection)
            {
                var endPoint = new MuleEndPoint
                {
                    Name = match.Groups[1].Value,
                    Address = match.Groups[2].Value,
                    ComponentName = match.Groups[3].Value,
                    Inbound = bool.Parse(match.Groups[4].Value),
                    Outbound = bool.Parse(match.Groups[5].Value),
                    Connected = bool.Parse(match.Groups[6].Value)
                };

                endPoints.Add(endPoint);
            }

            return await Task.FromResult(endPoints);
        }
        catch (Exception exception)
        {
            // Any failure, including a refused SSH login, yields an empty list, the same result as
            // an application with no endpoints.
            log.Error("GetEndPointsAsync(app), " + exception.Message);

            return new List<MuleEndPoint>();
        }
    }

    /// <summary>
    /// Executes a command over SSH to get a list of connectors for the specified application.
    /// Since SSH provides dynamic access to run any MuleSoft cloud-hub or runtime manager command, we can filter results closer to the API level.
    /// </summary>
    /// <param name="mule">The MuleSoft endpoint object.</param>
    /// <param name="applicationName">The name of the application to retrieve connectors for.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of connectors for the specified application.</returns>
    public async Task<List<MuleConnector>> GetConnectorsAsync(MuleObject mule, string applicationName,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Same command shape as the endpoint overload, and the same regex as the unscoped
            // connector query, trailing-space requirement included.
            var returnString = ExecuteCommandSync($"mule connectors -a {QuoteArgument(mule.Name)} -app {QuoteArgument(applicationName)}", mule);
            var connectors = new List<MuleConnector>();
            var regexOptions = RegexOptions.IgnoreCase | RegexOptions.Multiline;
            var sb = new StringBuilder();

            sb.Append(@"([-_.A-Za-z0-9]+)");
            sb.Append(@"[ ]+");
            sb.Append(@"([-_./:A-Za-z0-9]+)");
            sb.Append(@"[ ]+");
            sb.Append(@"(true|false)");
            sb.Append(@"[ ]+");
            sb.Append(@"(true|false)");
            sb.Append(@"[ ]+");

            var matchCollection = Regex.Matches(returnString, sb.ToString(), regexOptions);

            // Process all connector matches
            foreach (Match match in matchCollection)
            {
                var connector = new MuleConnector
                {
                    Name = match.Groups[1].Value,
                    Protocol = match.Groups[2].Value,
                    Started = bool.Parse(match.Groups[3].Value),
                    Disposed = bool.Parse(match.Groups[4].Value)
                };

                connectors.Add(connector);
            }

            return await Task.FromResult(connectors);
        }
        catch (Exception exception)
        {
            // As with endpoints, errors are logged and an empty list is returned instead of
            // throwing.
            log.Error("GetConnectorsAsync(app), " + exception.Message);

            return new List<MuleConnector>();
        }
    }
}
