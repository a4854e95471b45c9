/*
 * Serves one documentation run by loading each application's topology graph from the discovery
 * service on first request and reusing it afterwards. A failed load is cached as null, so it is
 * not retried. The run's Log Agent source id is resolved once in the same way. When the run
 * context enables monitoring and supplies a monitor agent id, each loaded graph and its nodes are
 * stamped with monitoring properties before caching. The cache and flags use no locking.
 */
using Microsoft.Extensions.Logging;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services.BizTalkArticles;

/// <summary>
/// Caches the BizTalk topology per Application for one BizTalk Article run and looks up
/// discovered topology nodes.
/// </summary>
public sealed class BizTalkRunTopology
{
    private readonly IBizTalkDiscoveryService _discovery;
    private readonly BizTalkArticleRunContext _context;
    private readonly ILogger _logger;
    /// <summary>
    /// Keyed by application name ignoring case; a null value records a failed load.
    /// </summary>
    private readonly Dictionary<string, BizTalkTopologyGraphDto?> _graphs = new(StringComparer.OrdinalIgnoreCase);
    private int? _logAgentSourceId;
    /// <summary>
    /// Tells "resolved to null" apart from "not yet tried", so a missing or failed lookup runs only
    /// once.
    /// </summary>
    private bool _logAgentSourceIdResolved;

    /// <summary>
    /// Initializes a new instance of the <see cref="BizTalkRunTopology"/> class.
    /// </summary>
    public BizTalkRunTopology(IBizTalkDiscoveryService discovery, BizTalkArticleRunContext context, ILogger logger)
    {
        _discovery = discovery ?? throw new ArgumentNullException(nameof(discovery));
        _context = context ?? throw new ArgumentNullException(nameof(context));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Looks up the Node of the given type and Label in the topology of an Application.
    /// </summary>
    public async Task<BizTalkTopologyNodeDto?> FindNodeAsync(string? applicationName, string nodeType, string? label)
    {
        // A blank application or label returns null without loading any graph.
        if (string.IsNullOrWhiteSpace(applicationName) || string.IsNullOrWhiteSpace(label))
            return null;

        var graph = await GraphAsync(applicationName);

        // Takes the first match, so duplicate type and label nodes resolve to whichever comes
        // first; a null graph gives null.
        return graph?.Nodes.FirstOrDefault(node =>
            string.Equals(node.NodeType, nodeType, StringComparison.OrdinalIgnoreCase)
            && string.Equals(node.Label, label, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Returns the Log Agent Source Id of the Log Agent of the run.
    /// </summary>
    /// <returns><c>null</c> when it cannot be resolved.</returns>
    public async Task<int?> LogAgentSourceIdAsync()
    {
        if (_logAgentSourceIdResolved)
            return _logAgentSourceId;

        try
        {
            var environments = await _discovery.GetActiveEnvironmentsAsync(CancellationToken.None);
            // A missing environment, or a source id of 0 or less, becomes null.
            var sourceId = environments.FirstOrDefault(e => e.LogAgentValueId == _context.LogAgentValueId)?.LogAgentSourceId ?? 0;
            _logAgentSourceId = sourceId > 0 ? sourceId : null;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not resolve the Log Agent Source of Log Agent {LogAgentValueId} for the Article run.", _context.LogAgentValueId);
            _logAgentSourceId = null;
        }

        // Set after both success and failure, so a failure is logged only once per run.
        _logAgentSourceIdResolved = true;
        return _logAgentSourceId;
    }

    private async Task<BizTalkTopologyGraphDto?> GraphAsync(string applicationName)
    {
        if (_graphs.TryGetValue(applicationName, out var cached))
            return cached;

        try
        {
            var graph = await _discovery.BuildTopologyGraphAsync(
                _context.LogAgentValueId,
                applicationName,
                false,
                null,
                false,
                CancellationToken.None);
            cached = graph;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not load the BizTalk topology of application '{Application}' for the Article run.", applicationName);
            cached = null;
        }

        // Stamping happens before storing, so cached graphs and the nodes FindNodeAsync returns
        // already carry the monitoring properties.
        if (cached is not null)
            Stamp(cached);

        _graphs[applicationName] = cached;
        return cached;
    }

    private void Stamp(BizTalkTopologyGraphDto graph)
    {
        // Stamping needs both the AddMonitoring flag and a monitor agent id.
        if (!_context.AddMonitoring || !_context.BizTalkMonitorAgentId.HasValue)
            return;

        // The invariant culture keeps the id text independent of the server culture.
        var monitorAgentId = _context.BizTalkMonitorAgentId.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        // Missing dictionaries are created; existing monitoring keys are overwritten.
        graph.Properties ??= new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        graph.Properties["BizTalk.Monitoring.Enabled"] = bool.TrueString;
        graph.Properties["BizTalk.Monitoring.MonitorAgentId"] = monitorAgentId;

        foreach (var node in graph.Nodes)
        {
            node.Properties ??= new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            node.Properties["BizTalk.Monitoring.Enabled"] = bool.TrueString;
            node.Properties["BizTalk.Monitoring.MonitorAgentId"] = monitorAgentId;
        }
    }
}
