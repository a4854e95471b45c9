/*
 * One monitored queue manager (Settings:Monitoring:QueueManagers): where and how to connect, which
 * object kinds the monitor inquires, the exclude filters, the wildcard discovery tuning and the
 * queue thresholds (inherited from QuotaTimeLimit; SpecificQueues override them per queue).
 */
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.IBM.Models.Settings;

public class QueueManager : QuotaTimeLimit
{
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public bool Enabled { get; set; } = true;

    public string Server { get; set; } = string.Empty;
    public int Port { get; set; } = 1414;
    public string Manager { get; set; } = string.Empty;
    public string Channel { get; set; } = string.Empty;

    public bool UseSSL { get; set; }
    public string SSLCipherSpec { get; set; } = string.Empty;
    public string SSLKeyRepository { get; set; } = string.Empty;
    public string SSLPeerNameProperty { get; set; } = string.Empty;
    public string SSLCertificateLabel { get; set; } = string.Empty;

    public bool AuthenticationEnabled { get; set; }
    public string Username { get; set; } = string.Empty;

    [Protect]
    public string Password { get; set; } = string.Empty;

    /// <summary>
    /// PCF wait interval in seconds; zero or less means IBMMQConstants.DefaultPcfTimeoutSeconds.
    /// </summary>
    public int PollTimeout { get; set; } = IBMMQConstants.DefaultPcfTimeoutSeconds;

    public bool FilterSystemEnabled { get; set; } = true;
    public bool IncludeLocalQueues { get; set; } = true;
    public bool IncludeRemoteQueues { get; set; } = true;
    public bool IncludeModelQueues { get; set; } = true;
    public bool IncludeAliasQueues { get; set; } = true;
    public bool IncludeClusterQueues { get; set; } = true;
    public bool IncludeChannels { get; set; } = true;
    public bool IncludeListeners { get; set; } = true;
    public bool IncludeTopics { get; set; } = true;
    public bool IncludeMessageAge { get; set; }
    public bool ExcludeInactiveChannels { get; set; }

    public int MaxParallelPcfConnections { get; set; } = IBMMQConstants.DefaultMaxParallelPcfConnections;
    public int LcpTargetGroupSize { get; set; } = IBMMQConstants.DefaultLcpTargetGroupSize;
    public int LcpReconciliationTargetGroupSize { get; set; } = IBMMQConstants.DefaultLcpReconciliationTargetGroupSize;
    public int LcpMinPrefixLength { get; set; } = IBMMQConstants.DefaultLcpMinPrefixLength;
    public int LcpMaxWildcardGroups { get; set; } = IBMMQConstants.DefaultLcpMaxWildcardGroups;

    /// <summary>
    /// When set, the monitor reports only the SpecificQueues instead of every discovered queue.
    /// </summary>
    public string QueueNamesFilter { get; set; } = string.Empty;

    public List<SpecificQueue> SpecificQueues { get; set; } = [];
    public List<ExcludeFilter> ExcludeFilters { get; set; } = [];
}
