/*
 * Turns a host and a queue name into MSMQ paths, lists the private and public queues on a machine,
 * checks whether the MSMQ service is running, and opens queue clients through the injected
 * factory. Display categories such as "MSMQ Private Queue" map to MsmqType and back. Journal
 * queues appear as resource names of the form "<queue>\<Type>_Journal$", and ResolveQueueTarget
 * turns a resource name, category and tab into the base queue, path name and category to use.
 * Local host aliases become "." inside direct format names, but become the machine name in public
 * paths and in queue listing.
 */
using Microsoft.Win32;
using Gallerel.Agent.MessageQueue.Abstractions.Msmq;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.Models;
using MSMQ = Gallerel.Agent.MessageQueue.MsmqLibrary.Messaging;
using System.Runtime.Versioning;
using System.Net;
using System.Net.Sockets;

namespace Gallerel.Agent.MessageQueue.Services.Msmq;

/// <summary>
/// Service class for MSMQ related tasks. 
/// </summary>
public sealed class MsmqDataService(IMsmqClientFactory _factory) : IMsmqDataService
{
    /// <summary>
    /// These explicit interface members forward to the private static helpers below. From outside
    /// the class, the helpers can be reached only through IMsmqDataService.
    /// </summary>
    string IMsmqDataService.GetCategoryNameForQueueType(MsmqType queueType) => GetCategoryNameForQueueType(queueType);

    string IMsmqDataService.BuildJournalResourceName(string queueName, MsmqType queueType) => BuildJournalResourceName(queueName, queueType);

    MsmqQueueTarget IMsmqDataService.ResolveQueueTarget(string resourceName, string categoryName, string tab) => ResolveQueueTarget(resourceName, categoryName, tab);

    /// <summary>
    /// Enum interpolation writes the member name, so ("orders", Private) gives
    /// "orders\Private_Journal$". TryParseJournalResourceName reverses this.
    /// </summary>
    private static string BuildJournalResourceName(string queueName, MsmqType queueType)
        => $"{queueName}\\{queueType}_Journal$";

    /// <summary>
    /// On any failure this returns false, leaves baseQueueName as the whole input and sets
    /// queueType to Private. Example: "orders\Public_Journal$" gives "orders" and Public.
    /// </summary>
    private static bool TryParseJournalResourceName(string resourceName, out string baseQueueName, out MsmqType queueType)
    {
        baseQueueName = resourceName;
        queueType = MsmqType.Private;

        if (string.IsNullOrWhiteSpace(resourceName))
        {
            return false;
        }

        // The last backslash is used, so in "private$\orders\Private_Journal$" everything before
        // it, "private$\orders", is the base. An index below 1 means no separator, or a separator
        // in first place. A separator in last place leaves no marker.
        var separatorIndex = resourceName.LastIndexOf('\\');
        if (separatorIndex < 1 || separatorIndex == resourceName.Length - 1)
        {
            return false;
        }

        var journalMarker = resourceName[(separatorIndex + 1)..];
        if (!journalMarker.EndsWith("_Journal$", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // Drops the 9-character "_Journal$" suffix, leaving "Public" from "Public_Journal$".
        var parsedQueueType = journalMarker[..^"_Journal$".Length];
        if (!Enum.TryParse(parsedQueueType, true, out queueType))
        {
            // A failed TryParse sets the out value to the enum default, so the code resets it to
            // Private explicitly.
            queueType = MsmqType.Private;
            return false;
        }

        baseQueueName = resourceName[..separatorIndex];
        return true;
    }

    private static MsmqType GetQueueTypeForCategory(string categoryName)
    {
        // Only exact, case-sensitive names match. Any other category, including the private and
        // journal ones, maps to Private.
        return categoryName switch
        {
            "MSMQ Public Queue" => MsmqType.Public,
            "MSMQ System Queue" => MsmqType.System,
            _ => MsmqType.Private,
        };
    }

    private static string GetCategoryNameForQueueType(MsmqType queueType)
    {
        // Inverse of GetQueueTypeForCategory. Any type other than Public or System gives the
        // private category.
        return queueType switch
        {
            MsmqType.Public => "MSMQ Public Queue",
            MsmqType.System => "MSMQ System Queue",
            _ => "MSMQ Private Queue",
        };
    }

    private static MsmqQueueTarget ResolveQueueTarget(string resourceName, string categoryName, string tab = null)
    {
        // A blank tab defaults to "journal" for the journal category and to "messagequeue" for any
        // other category.
        var effectiveTab = string.IsNullOrWhiteSpace(tab)
            ? (string.Equals(categoryName, "MSMQ Journal Queue", StringComparison.OrdinalIgnoreCase) ? "journal" : "messagequeue")
            : tab;

        if (string.Equals(categoryName, "MSMQ Journal Queue", StringComparison.OrdinalIgnoreCase))
        {
            // A journal name that does not parse is treated as a private queue, using the whole
            // resource name as its base.
            if (!TryParseJournalResourceName(resourceName, out var baseQueueName, out var journalQueueType))
            {
                baseQueueName = resourceName;
                journalQueueType = MsmqType.Private;
            }

            // Staying on the journal tab keeps the journal category. Any other tab switches to the
            // base queue's own category, so ("orders\Public_Journal$", journal category,
            // "messagequeue") targets "orders" under "MSMQ Public Queue".
            var categoryForTab = string.Equals(effectiveTab, "journal", StringComparison.OrdinalIgnoreCase)
                ? "MSMQ Journal Queue"
                : GetCategoryNameForQueueType(journalQueueType);

            // Rebuilding the name puts the type in its canonical form, so
            // "orders\private_journal$" becomes "orders\Private_Journal$".
            var pathQueueName = string.Equals(effectiveTab, "journal", StringComparison.OrdinalIgnoreCase)
                ? BuildJournalResourceName(baseQueueName, journalQueueType)
                : baseQueueName;

            return new MsmqQueueTarget(baseQueueName, pathQueueName, categoryForTab, effectiveTab, journalQueueType);
        }

        var queueType = GetQueueTypeForCategory(categoryName);
        // The journal tab on a non-system queue redirects to its journal. ("orders", "MSMQ Private
        // Queue", "journal") passes "orders", "orders\Private_Journal$", "MSMQ Journal Queue",
        // "journal" and Private. A system queue on the journal tab falls through with its own name
        // and category.
        if (string.Equals(effectiveTab, "journal", StringComparison.OrdinalIgnoreCase) && queueType != MsmqType.System)
        {
            return new MsmqQueueTarget(resourceName, BuildJournalResourceName(resourceName, queueType), "MSMQ Journal Queue", effectiveTab, queueType);
        }

        return new MsmqQueueTarget(resourceName, resourceName, categoryName, effectiveTab, queueType);
    }

    /// <summary>
    /// Build a queue path based on category.
    /// </summary>
    public string BuildQueuePath(string connectionString, string queueName, string categoryName)
    {
        return categoryName switch
        {
            "MSMQ Private Queue" => $"FormatName:Direct={DirectFormatPrefix(NormalizeFormatHost(connectionString))}:{NormalizeFormatHost(connectionString)}\\private$\\{StripPrivatePrefix(queueName)}",
            "MSMQ Journal Queue" when TryParseJournalResourceName(queueName, out var journalBaseQueueName, out var journalQueueType) =>
                BuildJournalPath(connectionString, journalBaseQueueName, journalQueueType),
            "MSMQ Journal Queue" => BuildJournalPath(connectionString, queueName, MsmqType.Private),
            "MSMQ Public Queue" => BuildPublicQueuePath(connectionString, queueName),
            "MSMQ System Queue" => $"FormatName:Direct={DirectFormatPrefix(NormalizeFormatHost(connectionString))}:{NormalizeFormatHost(connectionString)}\\{MsmqSystemQueueHelper.GetTechnicalName(queueName)}",
            _ => $"FormatName:Direct={DirectFormatPrefix(NormalizeFormatHost(connectionString))}:{NormalizeFormatHost(connectionString)}\\private$\\{StripPrivatePrefix(queueName)}"
        };
    }

    public string BuildDirectQueuePath(string connectionString, string queueName, string categoryName)
    {
        // Differs from BuildQueuePath only for public queues, which get a "FormatName:Direct="
        // name instead of a plain path.
        return categoryName == "MSMQ Public Queue"
            ? BuildDirectPublicQueuePath(connectionString, queueName)
            : BuildQueuePath(connectionString, queueName, categoryName);
    }

    /// <summary>
    /// Build a queue path for a specific hostname and queue type.
    /// </summary>
    /// <param name="hostname">The hostname of the queue.</param>
    /// <param name="queueName">The name of the queue.</param>
    /// <param name="type">The type of the queue.</param>
    /// <returns>The queue path.</returns>
    public string BuildQueuePath(string hostname, string queueName, MsmqType type)
    {
        // Unlike the category overload, any other MsmqType value gets the name placed directly
        // after the host, with no "private$" segment or prefix stripping.
        return type switch
        {
            MsmqType.Private => $"FormatName:Direct={DirectFormatPrefix(NormalizeFormatHost(hostname))}:{NormalizeFormatHost(hostname)}\\private$\\{StripPrivatePrefix(queueName)}",
            MsmqType.Public => BuildPublicQueuePath(hostname, queueName),
            MsmqType.System => $"FormatName:Direct={DirectFormatPrefix(NormalizeFormatHost(hostname))}:{NormalizeFormatHost(hostname)}\\{MsmqSystemQueueHelper.GetTechnicalName(queueName)}", // System queue format name
            _ => $"FormatName:Direct={DirectFormatPrefix(NormalizeFormatHost(hostname))}:{NormalizeFormatHost(hostname)}\\{queueName}"
        };
    }

    /// <summary>
    /// Build a journal path for a specific hostname and queue type.
    /// </summary>
    /// <param name="hostname">The hostname of the queue.</param>
    /// <param name="queueName">The name of the queue.</param>
    /// <param name="type">The type of the queue.</param>
    /// <returns>The queue path.</returns>
    public string BuildJournalPath(string hostname, string queueName, MsmqType type)
    {
        // Public journals use "FormatName:Direct=OS:MACHINE\orders;JOURNAL" with the local machine name substituted.
        // Private journals use "...\private$\orders;JOURNAL".
        return type switch
        {
            MsmqType.Private => $"FormatName:Direct={DirectFormatPrefix(NormalizeFormatHost(hostname))}:{NormalizeFormatHost(hostname)}\\private$\\{StripPrivatePrefix(queueName)};JOURNAL", // With JOURNAL format name for private queues
            MsmqType.Public => BuildDirectPublicQueuePath(hostname, queueName) + ";JOURNAL",
            _ => $"FormatName:Direct={DirectFormatPrefix(NormalizeFormatHost(hostname))}:{NormalizeFormatHost(hostname)}\\{queueName};JOURNAL" // System and other queue types with JOURNAL format name
        };
    }

    /// <summary>
    /// Local aliases become the machine name, so ("localhost", "orders") gives "&lt;machine
    /// name&gt;\orders".
    /// </summary>
    private static string BuildPublicQueuePath(string hostname, string queueName)
        => NormalizeHostname(hostname) + "\\" + queueName;

    /// <summary>
    /// Uses the machine name rather than "." as the host. BuildJournalPath appends ";JOURNAL" to
    /// this string for public journals.
    /// </summary>
    private static string BuildDirectPublicQueuePath(string hostname, string queueName)
        => $"FormatName:Direct={DirectFormatPrefix(NormalizeHostname(hostname))}:{NormalizeHostname(hostname)}\\{queueName}";

    /// <summary>
    /// Only an IPv4 literal gets "TCP". Host names, ".", IPv6 literals and null all get "OS",
    /// because IPAddress.TryParse returns false for null.
    /// </summary>
    private static string DirectFormatPrefix(string server)
    {
        if (!IPAddress.TryParse(server, out var address))
        {
            return "OS";
        }

        return address.AddressFamily == AddressFamily.InterNetwork ? "TCP" : "OS";
    }

    private static string NormalizeHostname(string hostname)
    {
        // The aliases match exactly and without regard to case. Any other host, including other
        // spellings of local addresses, passes through unchanged.
        if (string.Equals(hostname, ".", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(hostname, "localhost", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(hostname, "127.0.0.1", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(hostname, "::1", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(hostname, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
        {
            return Environment.MachineName;
        }

        return hostname;
    }

    private static string NormalizeFormatHost(string hostname)
    {
        // Same aliases as NormalizeHostname except the machine's own name, which stays as is
        // instead of becoming ".".
        if (string.Equals(hostname, ".", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(hostname, "localhost", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(hostname, "127.0.0.1", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(hostname, "::1", StringComparison.OrdinalIgnoreCase))
        {
            return ".";
        }

        return hostname;
    }

    /// <summary>
    /// Open a queue client by full queue path.
    /// </summary>
    public IMsmqClient OpenQueue(string path)
    {
        // The path goes to the factory as given. None of the host normalization above is applied
        // here.
        return _factory.Create(path);
    }

    /// <summary>
    /// Get all private queues from a specific hostname.
    /// </summary>
    /// <param name="hostname">The hostname of the queue.</param>
    /// <returns>List of private queues.</returns>
    public List<MsmqQueueInfo> GetPrivateQueues(string hostname)
    {
        // Listing uses the machine-name normalization, so "." or "localhost" query
        // Environment.MachineName.
        var queues = MSMQ.MessageQueue.GetPrivateQueuesByMachine(NormalizeHostname(hostname));

        return queues.Select(q =>
        {
            // Reading Transactional or UseJournalQueue can throw MessageQueueException. In that
            // case the queue is still listed, with both flags set to false, so one unreadable
            // queue does not empty the result.
            try
            {
                return new MsmqQueueInfo
                {
                    Name = q.QueueName,
                    Path = q.Path,
                    QueueType = MsmqType.Private,
                    IsTransactional = q.Transactional,
                    UseJournalQueue = q.UseJournalQueue
                };
            }
            catch (MSMQ.MessageQueueException)
            {
                return new MsmqQueueInfo
                {
                    Name = q.QueueName,
                    Path = q.Path,
                    QueueType = MsmqType.Private,
                    IsTransactional = false,
                    UseJournalQueue = false
                };
            }
        }).ToList();
    }

    /// <summary>
    /// Get all public queues from a specific hostname.
    /// </summary>
    /// <param name="hostname">The hostname of the queue.</param>
    /// <returns>List of public queues.</returns>
    public List<MsmqQueueInfo> GetPublicQueues(string hostname)
    {
        // Set the MachineName property of the MessageQueueCriteria to the server name
        var criteria = new MSMQ.MessageQueueCriteria
        {
            MachineName = NormalizeHostname(hostname)
        };

        // Get the array of public queues on the server
        var queues = MSMQ.MessageQueue.GetPublicQueues(criteria);

        // There is no per-queue catch here, so a MessageQueueException while reading a property
        // ends the whole call.
        return queues.Select(q => new MsmqQueueInfo
        {
            Name = q.QueueName,
            Path = q.Path,
            QueueType = MsmqType.Public,
            IsTransactional = q.Transactional,
            UseJournalQueue = q.UseJournalQueue
        }).ToList();
    }

    /// <summary>
    /// Check if MSMQ service is running on a specific hostname.
    /// </summary>
    /// <param name="hostname">The hostname of the queue.</param>
    /// <returns>True if MSMQ service is running, otherwise false.</returns>
    [SupportedOSPlatform("windows")]
    public bool VerifyMsmqService(string hostname)
    {
        // Declared outside the try so the finally block can dispose whatever array was obtained.
        System.ServiceProcess.ServiceController[] services = null;

        try
        {
            // A blank host or any local alias queries this machine. Otherwise the services are
            // read from the named remote machine. Exceptions from GetServices are not caught.
            services = IsLocalHost(hostname)
                ? System.ServiceProcess.ServiceController.GetServices()
                : System.ServiceProcess.ServiceController.GetServices(hostname);

            var msmqService = services.FirstOrDefault(s =>
                string.Equals(s.ServiceName, "MSMQ", StringComparison.OrdinalIgnoreCase));

            // A missing service, or any status other than Running, gives false. The result is
            // computed before the finally block disposes the controllers.
            return msmqService != null && msmqService.Status == System.ServiceProcess.ServiceControllerStatus.Running;
        }
        finally
        {
            // The array is null only when GetServices threw. Every controller is disposed,
            // including the matched one.
            if (services != null)
            {
                foreach (var service in services)
                {
                    service.Dispose();
                }
            }
        }
    }

    private static bool IsLocalHost(string hostname)
    {
        // Same aliases as NormalizeHostname, plus null or whitespace, which are treated as local.
        return string.IsNullOrWhiteSpace(hostname) ||
               string.Equals(hostname, ".", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(hostname, "localhost", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(hostname, "127.0.0.1", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(hostname, "::1", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(hostname, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
    }

    private static string StripPrivatePrefix(string queueName)
    {
        // Case-insensitive, so "Private$\orders" becomes "orders". Names without the prefix are
        // unchanged, and a null name throws NullReferenceException.
        return queueName.StartsWith("private$\\", StringComparison.OrdinalIgnoreCase)
            ? queueName["private$\\".Length..]
            : queueName;
    }
}
