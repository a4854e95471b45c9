/*
 * Describes the older settings layout under version 16 names. In it, queue managers list
 * connection, TLS and credential fields along with their specific queues and exclude filters.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json;

namespace Gallerel.Agent.IBM.Settings.OldSettingsModelSchemaBeforeDevKit;

public class SettingsModelVersion16
{
    public string? Environment { get; set; }
    public bool Debug { get; set; }
    public string? Version { get; set; }
    public string CultureInfo { get; set; }
    public List<QueueManagerVersion16> QueueManagers { get; set; }
}

/// <summary>
/// Inheriting from QuotaTimeLimit, TimeLimit and Limit gives each queue manager and each specific
/// queue warning and error counts, time spans, quotas and an evaluation type.
/// </summary>
public class QueueManagerVersion16 : QuotaTimeLimitVersion16
{
    public string Name { get; set; }
    /// <summary>
    /// Queue managers default to enabled and to filtering system queues when the JSON omits these
    /// flags.
    /// </summary>
    public bool Enabled { get; set; } = true;
    public string Description { get; set; }
    public string Server { get; set; }
    public string Manager { get; set; }
    public int Port { get; set; }

    public bool UseSSL { get; set; }
    public string SSLCipherSpec { get; set; }
    public string SSLKeyRepository { get; set; }
    public string SSLPeerNameProperty { get; set; }
    public string SSLCertificateLabel { get; set; }

    public bool AuthenticationEnabled { get; set; }
    public string Username { get; set; }
    /// <summary>
    /// Kept as a raw JsonElement, so the password is accepted in any JSON shape.
    /// </summary>
    public JsonElement? Password { get; set; }

    public string Channel { get; set; }
    public bool FilterSystemEnabled { get; set; } = true;
    public int PollTimeout { get; set; }

    /// <summary>
    /// The lists start empty, so an absent array gives an empty list instead of null.
    /// </summary>
    public List<SpecificQueueVersion16> SpecificQueues { get; set; } = [];
    public List<ExcludeFilterVersion16> ExcludeFilters { get; set; } = [];
}

public class SpecificQueueVersion16 : QuotaTimeLimitVersion16
{
    public string Name { get; set; }
    public string Description { get; set; }
}

public class QuotaTimeLimitVersion16 : TimeLimitVersion16
{
    public EvaluationTypeVersion16 EvaluationType { get; set; }
    public int WarningQuota { get; set; }
    public int ErrorQuota { get; set; }
}

public class TimeLimitVersion16 : LimitVersion16
{
    public TimeSpan WarningTimeSpan { get; set; }
    public TimeSpan ErrorTimeSpan { get; set; }
}

public class LimitVersion16
{
    public int WarningLimit { get; set; }
    public int ErrorLimit { get; set; }
}

public class ExcludeFilterVersion16
{
    public string Filter { get; set; }
    public bool Enabled { get; set; } = true;
}

public class ProtectedString
{
    public string Protected { get; set; }
}
