namespace Gallerel.WebAPICore.Services.BizTalkArticles;

/// <summary>Context of the BizTalk Guide system Article.</summary>
public sealed class BizTalkSystemArticleContextDto
{
    /// <summary>Gallerel System (BizTalk View) Id.</summary>
    public int SystemId { get; set; }

    /// <summary>Display name for report headings.</summary>
    public string SystemName { get; set; } = string.Empty;

    /// <summary>Applications in Article order.</summary>
    public List<BizTalkSystemApplicationDto> Applications { get; set; } = [];

    /// <summary>Environment names with Log Agents that could not be discovered.</summary>
    public List<string> UnreadEnvironments { get; set; } = [];
}

/// <summary>One System Application row including the Log Agent that owns the topology.</summary>
public sealed class BizTalkSystemApplicationDto
{
    /// <summary>Resolved Log Agent value id.</summary>
    public long LogAgentValueId { get; set; }

    /// <summary>Environment that resolved the Log Agent.</summary>
    public string EnvironmentName { get; set; } = string.Empty;

    /// <summary>BizTalk application name.</summary>
    public string ApplicationName { get; set; } = string.Empty;
}
