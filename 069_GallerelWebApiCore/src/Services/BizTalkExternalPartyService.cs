/*
 * Collects the external-endpoint nodes of each named application's discovered topology into one
 * list of parties, keyed by party key ignoring case, then attaches a suggested registered system
 * to each. GetExternalPartiesAsync builds one topology graph per distinct application name and
 * passes each external endpoint through MergeParty. Only after every application is merged does it
 * run SuggestSystem on each party. SuggestSystem tries a system lookup by name first. Failing
 * that, it matches service endpoints whose URI starts with a prefix that BuildEndPointUriPrefix
 * builds from the party's transport and label.
 */
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Aggregates BizTalk External Parties across the workspace's BizTalk Applications.
/// Topology discovery still reconstructs per Application; this service performs the cross-Application
/// aggregation over the results, deduplicated by the stable External Party key. Discovery errors
/// propagate to the caller.
/// </summary>
public sealed class BizTalkExternalPartyService : IBizTalkExternalPartyService
{
    private readonly IBizTalkDiscoveryService _discoveryService;
    private readonly SystemManager _systemManager;
    /// <summary>
    /// Optional; when it is null, SuggestSystem stops after the name lookup and never tries
    /// endpoint-prefix matching.
    /// </summary>
    private readonly ServiceManager _serviceManager;

    /// <summary>
    /// Initializes a new instance of the class.
    /// </summary>
    /// <param name="discoveryService">The discovery service.</param>
    /// <param name="systemManager">The system manager.</param>
    /// <param name="serviceManager">The service manager.</param>
    public BizTalkExternalPartyService(IBizTalkDiscoveryService discoveryService, SystemManager systemManager, ServiceManager serviceManager = null)
    {
        _discoveryService = discoveryService ?? throw new ArgumentNullException(nameof(discoveryService));
        _systemManager = systemManager ?? throw new ArgumentNullException(nameof(systemManager));
        _serviceManager = serviceManager;
    }

    /// <summary>
    /// Gets the external parties asynchronous.
    /// </summary>
    /// <param name="logAgentValueId">The log Agent Value identifier.</param>
    /// <param name="applicationNames">The application names.</param>
    /// <param name="ct">The Cancellation Token</param>
    public async Task<List<BizTalkExternalPartyDto>> GetExternalPartiesAsync(long logAgentValueId, IReadOnlyCollection<string> applicationNames, CancellationToken ct = default)
    {
        // Keys ignore case, so parties from different applications whose keys differ only in case
        // collapse into one entry.
        var partiesByKey = new Dictionary<string, BizTalkExternalPartyDto>(StringComparer.OrdinalIgnoreCase);

        // Blank names are skipped, and names that repeat differing only in case are discovered
        // once. Distinct compares the untrimmed names, while the trimmed name is what goes to
        // discovery.
        foreach (var applicationName in applicationNames.Where(name => !string.IsNullOrWhiteSpace(name)).Distinct(StringComparer.OrdinalIgnoreCase))
        {
            var graph = await _discoveryService.BuildTopologyGraphAsync(logAgentValueId, applicationName.Trim(), includeReferencedApplications: false, ct: ct);
            // An application without a graph contributes no parties, and the call carries on with
            // the others.
            if (graph is null) continue;

            foreach (var node in graph.Nodes.Where(node => string.Equals(node.NodeType, "ExternalEndpoint", StringComparison.OrdinalIgnoreCase)))
            {
                MergeParty(partiesByKey, graph.ApplicationName, node);
            }
        }

        // Suggestions run after every application is merged, so each party is looked up once
        // however many applications it appears in.
        foreach (var party in partiesByKey.Values)
        {
            SuggestSystem(party);
        }

        // Sorting by group label, then by label, both ignoring case, places parties of the same
        // group next to each other.
        return partiesByKey.Values.OrderBy(party => party.GroupLabel, StringComparer.OrdinalIgnoreCase).ThenBy(party => party.Label, StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>
    /// Merges the party.
    /// </summary>
    /// <param name="partiesByKey">The parties by key.</param>
    /// <param name="applicationName">The application name.</param>
    /// <param name="node">The node.</param>
    public static void MergeParty(Dictionary<string, BizTalkExternalPartyDto> partiesByKey, string applicationName, BizTalkTopologyNodeDto node)
    {
        // Nodes without a party key, or flagged by the discovery service as loopback, are ignored;
        // missing Properties counts as having no key.
        var partyKey = node.Properties?.GetValueOrDefault("BizTalk.ExternalParty.Key");
        if (string.IsNullOrWhiteSpace(partyKey) || BizTalkDiscoveryService.IsLoopbackParty(node))
        {
            return;
        }

        var direction = node.Properties?.GetValueOrDefault("Direction") ?? "Unknown";

        // The first node seen for a key fixes the label, transport, group and suggested name;
        // later nodes can only widen Direction and add members.
        if (!partiesByKey.TryGetValue(partyKey, out var party))
        {
            party = new BizTalkExternalPartyDto
            {
                PartyKey = partyKey,
                Label = node.Label ?? partyKey,
                Transport = node.Properties?.GetValueOrDefault("TransportType") ?? string.Empty,
                Direction = direction,
                GroupKey = node.Properties?.GetValueOrDefault("BizTalk.ExternalParty.GroupKey") ?? partyKey,
                GroupLabel = node.Properties?.GetValueOrDefault("BizTalk.ExternalParty.GroupLabel") ?? node.Label ?? partyKey,
                SuggestedSystemName = NullIfBlank(node.Properties?.GetValueOrDefault("BizTalk.ExternalParty.SuggestedSystemName"))
            };
            partiesByKey[partyKey] = party;
        }
        else if (!string.Equals(party.Direction, direction, StringComparison.OrdinalIgnoreCase))
        {
            // A party seen once as Inbound and once as Outbound becomes Both. Once it is Both,
            // every later direction differs from it, so it stays Both.
            party.Direction = "Both";
        }

        // Members arrive as one newline-separated property, and empty segments are dropped.
        foreach (var member in (node.Properties?.GetValueOrDefault("BizTalk.ExternalParty.Members") ?? string.Empty).Split('\n', StringSplitOptions.RemoveEmptyEntries))
        {
            // A member is unique per application and name, ignoring case, so the same member name
            // under two applications is recorded once for each application.
            if (party.Members.Any(existing => string.Equals(existing.ApplicationName, applicationName, StringComparison.OrdinalIgnoreCase) && string.Equals(existing.Name, member, StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }

            party.Members.Add(new BizTalkExternalPartyMemberDto { ApplicationName = applicationName, Name = member });
        }
    }

    /// <summary>
    /// Builds the end point URI prefix.
    /// </summary>
    /// <param name="transport">The transport.</param>
    /// <param name="label">The label.</param>
    public static string BuildEndPointUriPrefix(string transport, string label)
    {
        // Returning null means no prefix can be derived, which makes SuggestSystem skip endpoint
        // matching.
        if (string.IsNullOrWhiteSpace(label))
        {
            return null;
        }

        var normalizedTransport = transport?.Trim().ToUpperInvariant() ?? string.Empty;
        var location = label.Trim();

        return normalizedTransport switch
        {
            "FILE" => location.TrimEnd('\\') + "\\",
            "MSMQ" => MsmqPrefix(location),
            "SB-MESSAGING" => "sb://" + location,
            "WCF-SQL" => SqlPrefix(location),
            "SMTP" or "POP3" or "UNKNOWN" or "" => null,
            _ => location.Contains("://", StringComparison.Ordinal) ? location : null
        };
    }

    /// <summary>
    /// Suggests the system.
    /// </summary>
    /// <param name="party">The party.</param>
    private void SuggestSystem(BizTalkExternalPartyDto party)
    {
        // The suggested name is tried before the label, and the first one that resolves to a
        // system with an id wins, so a name match always beats an endpoint match.
        foreach (var candidate in new[] { party.SuggestedSystemName, party.Label }.Where(name => !string.IsNullOrWhiteSpace(name)))
        {
            var system = _systemManager.GetByName(candidate.Trim());
            if (system?.SystemId is not null)
            {
                party.SuggestedSystemId = system.SystemId;
                party.SuggestedSystemDisplayName = system.Name;
                party.SuggestionReason = $"A System named '{system.Name}' exists.";
                return;
            }
        }

        var prefix = BuildEndPointUriPrefix(party.Transport, party.Label);
        if (_serviceManager is null || prefix is null)
        {
            return;
        }

        List<ServiceEndPointMatch> matches;
        try
        {
            matches = _serviceManager.GetByEndPointUriPrefix(prefix);
        }
        catch (Exception)
        {
            // Suggestion matching is advisory; failing to match Service Instances does not break discovery.
            return;
        }

        // Endpoints without a positive system id are dropped. The system owning the most matching
        // endpoints wins, and ties go to the smaller id, e.g. systems 7 and 4 with three matches
        // each pick 4.
        var best = matches.Where(match => match.SystemId > 0)
            .GroupBy(match => match.SystemId)
            .OrderByDescending(group => group.Count())
            .ThenBy(group => group.Key)
            .FirstOrDefault();

        if (best is null)
        {
            return;
        }

        // The reason quotes the first endpoint of the winning group, in the order
        // GetByEndPointUriPrefix returned them.
        var match = best.First();
        party.SuggestedSystemId = best.Key;
        party.SuggestedSystemDisplayName = match.SystemName;
        party.SuggestionReason = $"End Point '{match.Uri}' of Service '{match.ServiceName}' belongs to it.";
    }

    private static string MsmqPrefix(string location)
    {
        // A label such as "MSMQ server1" is reduced to server1, which gives
        // FORMATNAME:DIRECT=OS:server1\; an empty host or (local) gives null.
        var queueHost = location.StartsWith("MSMQ ", StringComparison.OrdinalIgnoreCase) ? location.Substring(5).Trim() : location;
        if (queueHost.Length != 0 && !queueHost.Equals("(local)", StringComparison.OrdinalIgnoreCase))
        {
            return "FORMATNAME:DIRECT=OS:" + queueHost + "\\";
        }

        return null;
    }

    private static string SqlPrefix(string location)
    {
        var server = location.Split(new[] { '\\', '/' }, 2)[0];
        if (server.Length != 0)
        {
            return "mssql://" + server;
        }

        return null;
    }

    /// <summary>
    /// Trims what it keeps, so a whitespace-only suggested name counts as absent.
    /// </summary>
    private static string NullIfBlank(string value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
