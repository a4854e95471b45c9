/*
 * Holds the normalized environment as plain mutable data: identifiers of the environment, lists of
 * applications, hosts, ports, orchestrations, pipelines and maps, and a sensitive-data summary.
 * The filter classes nest groups of statements and build their display text on demand from the
 * current lists, so the text always follows the latest contents.
 */
namespace Gallerel.Libraries.Core.BizTalk.Articles;

/// <summary>
/// The normalized BizTalk environment model — the single source of truth fed
/// to every renderer. All name keys are plain <b>US-ASCII letters and digits</b>
/// (BizTalk naming rules), so plain case-insensitive comparison suffices.
/// </summary>
public sealed class BizTalkEnvironmentModel
{
    public string? EnvironmentKey { get; set; }
    public string? LogAgentName { get; set; }
    public string? ManagementServerName { get; set; }
    public string? ManagementDatabaseName { get; set; }
    public string? ExtractorVersion { get; set; }

    /// <summary>
    /// Collection properties are get-only and start empty, so callers fill them in place and never
    /// find them null.
    /// </summary>
    public List<BizTalkApplicationModel> Applications { get; } = new();
    public List<BizTalkHostModel> Hosts { get; } = new();

    /// <summary>All receive ports.</summary>
    public List<BizTalkReceivePortModel> ReceivePorts { get; } = new();

    public List<BizTalkSendPortModel> SendPorts { get; } = new();

    /// <summary>All send port groups.</summary>
    public List<BizTalkSendPortGroupModel> SendPortGroups { get; } = new();
    public List<BizTalkOrchestrationModel> Orchestrations { get; } = new();
    public List<BizTalkPipelineModel> Pipelines { get; } = new();
    public List<BizTalkMapModel> Maps { get; } = new();

    /// <summary>Summary of sensitive configuration.</summary>
    public SensitiveDataSummary SensitiveData { get; set; } = new();
}

public sealed class BizTalkApplicationModel
{
    public string? Name { get; set; }
    public string? Description { get; set; }
    /// <summary>True for the built-in system application.</summary>
    public bool IsSystem { get; set; }
    /// <summary>References to other applications, by name.</summary>
    public List<string> ReferencedApplicationNames { get; } = new();
}

public sealed class BizTalkHostModel
{
    public string? Name { get; set; }
    public BizTalkHostKind Kind { get; set; }
    public bool IsTrackingHost { get; set; }
    public bool Is32BitOnly { get; set; }
}

/// <summary>
/// The stored <b>structured</b> form of BizTalk's filter predicate — groups
/// joined by OR, each group's statements joined by AND.
/// </summary>
public sealed class BizTalkFilterModel
{
    public List<BizTalkFilterGroupModel> Groups { get; } = new();
    /// <summary>
    /// True when there are no groups or when every group has zero statements, so a filter made only
    /// of empty groups counts as empty.
    /// </summary>
    public bool IsEmpty
    {
        get
        {
            foreach (var group in Groups)
            {
                if (group.Statements.Count > 0)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>e.g. <c>BTS.MessageType == http://...type#Operation</c>.</summary>
    public string Text
    {
        get
        {
            // A single group is returned bare. With several, each is wrapped in parentheses and
            // joined by OR, so groups "A AND B" and "C" give "(A AND B) OR (C)". No groups give an
            // empty string.
            if (Groups.Count == 1)
            {
                return Groups[0].Text;
            }

            var parts = new List<string>(Groups.Count);
            foreach (var group in Groups)
            {
                parts.Add("(" + group.Text + ")");
            }
            return string.Join(" OR ", parts);
        }
    }
}

/// <summary>One group of statements — <c>p1 = v1 AND p2 != v2</c>.</summary>
public sealed class BizTalkFilterGroupModel
{
    public List<BizTalkFilterStatementModel> Statements { get; } = new();
    public string Text
    {
        get
        {
            // Statements join with AND in list order, and an empty group yields an empty string.
            var parts = new List<string>(Statements.Count);
            foreach (var statement in Statements)
            {
                parts.Add(statement.Text);
            }
            return string.Join(" AND ", parts);
        }
    }
}

public sealed class BizTalkFilterStatementModel
{
    public string? Property { get; set; }
    /// <summary>
    /// Text reads only OperatorSymbol; the numeric Operator is not used here.
    /// </summary>
    public int Operator { get; set; }
    public string? OperatorSymbol { get; set; }
    public string? Value { get; set; }
    /// <summary>
    /// A null Value drops the trailing space and value, giving "Property Symbol". A null Property
    /// or symbol concatenates as empty text.
    /// </summary>
    public string Text => Value is null ? Property + " " + OperatorSymbol : Property + " " + OperatorSymbol + " " + Value;
}

/// <summary>One configuration value, possibly masked.</summary>
public sealed class BizTalkConfigurationPropertyModel
{
    public string? Name { get; set; }
    public string? Value { get; set; }
    public bool IsMasked { get; set; }
}
