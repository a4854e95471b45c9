using System.Globalization;
using System.Text.Json.Serialization;
using System.Xml;
using System.Xml.Linq;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// One ordered statement from a BizTalk <c>Filter</c> group, for example
/// a <c>BTS.ReceivePortName</c> equality predicate.
/// </summary>
/// <param name="Property">Fully qualified context property, such as <c>BTS.ReceivePortName</c> or <c>BTS.MessageType</c>.</param>
/// <param name="Operator">Raw numeric BizTalk predicate operator code.</param>
/// <param name="OperatorSymbol">Readable operator label such as <c>=</c> or <c>Exists</c>.</param>
/// <param name="Value">Compare value. Empty string is a valid value for equal-empty predicates.</param>
public sealed record BizTalkFilterStatementDto(
    [property: JsonPropertyName("property")]
    string Property,
    [property: JsonPropertyName("operator")]
    int Operator,
    [property: JsonPropertyName("operatorSymbol")]
    string OperatorSymbol,
    [property: JsonPropertyName("value")]
    string Value)
{
    /// <summary>
    /// Gets the unqualified context property name such as <c>ReceivePortName</c>.
    /// </summary>
    [JsonPropertyName("shortProperty")]
    public string ShortProperty
    {
        get
        {
            // Only the last dot segment is used; a property ending in a dot or without dots falls
            // back to the full name.
            var lastSegment = Property.Split('.').LastOrDefault();
            return string.IsNullOrWhiteSpace(lastSegment) ? Property : lastSegment;
        }
    }

    /// <summary>
    /// Renders a compact label for diagnostic text such as <c>ReceivePortName = value</c>.
    /// </summary>
    public string ToShortString()
    {
        // Code 6 has no compare value, so the value is left out of the label.
        return Operator switch
        {
            6 => string.Create(
                CultureInfo.InvariantCulture,
                $"{ShortProperty} Exists"),
            _ => string.Create(
                CultureInfo.InvariantCulture,
                $"{ShortProperty} {OperatorSymbol} {Value}"),
        };
    }
}

/// <summary>
/// An AND group mirroring one <c>Filter/Group</c> node.
/// </summary>
/// <param name="Statements">Statements in the same group (logical AND).</param>
public sealed record BizTalkFilterGroupDto(
    [property: JsonPropertyName("statements")]
    IReadOnlyList<BizTalkFilterStatementDto> Statements);

/// <summary>
/// Parsed BizTalk subscription filter used to explain Orchestration Log gaps.
/// </summary>
/// <param name="Groups">Outer OR groups; each group's statements are combined with AND.</param>
public sealed record BizTalkSubscriptionFilterDto(
    [property: JsonPropertyName("groups")]
    IReadOnlyList<BizTalkFilterGroupDto> Groups)
{
    /// <summary>
    /// Context property containing the receive-port name predicate.
    /// </summary>
    public const string ReceivePortNameProperty = "BTS.ReceivePortName";

    /// <summary>
    /// Context property containing the message-type predicate.
    /// </summary>
    public const string MessageTypeProperty = "BTS.MessageType";

    /// <summary>
    /// Gets a value indicating whether the filter contains no predicate statements.
    /// </summary>
    public bool IsEmpty
    {
        // Parse never adds a group without statements, but instances built elsewhere may have
        // them.
        get { return Groups.Count == 0 || Groups.All(group => group.Statements.Count == 0); }
    }

    /// <summary>
    /// Extracts the positive receive-port names referenced by <c>BTS.ReceivePortName</c> equality predicates.
    /// </summary>
    public IReadOnlyList<string> GetSubscribedReceivePortNames()
    {
        // Case-insensitive de-duplication keeps the first spelling seen, and the list keeps
        // first-seen order across groups.
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var ordered = new List<string>();

        foreach (var statement in Groups.SelectMany(group => group.Statements))
        {
            // Only code 0 equality predicates with a non-blank value count as subscribed ports;
            // negated or existence checks are skipped.
            if (statement.Operator != 0
                || !string.Equals(statement.Property, ReceivePortNameProperty, StringComparison.OrdinalIgnoreCase)
                || string.IsNullOrWhiteSpace(statement.Value))
            {
                continue;
            }

            if (names.Add(statement.Value))
            {
                ordered.Add(statement.Value);
            }
        }

        return ordered;
    }

    /// <summary>
    /// Builds a compact operator-facing summary of every group (AND within a group, OR between groups).
    /// </summary>
    public string Summarize()
    {
        // Groups without statements are dropped so the output never contains empty AND segments or
        // a dangling OR.
        var groupTexts = Groups
            .Where(group => group.Statements.Count > 0)
            .Select(group => string.Join(
                " AND ",
                group.Statements.Select(statement => statement.ToShortString())));

        return string.Join(" OR ", groupTexts);
    }
}

/// <summary>
/// Parses the BizTalk context-property filter XML captured on boundary subscriptions.
/// Unknown XML shapes or operators never throw; callers receive an empty filter instead.
/// </summary>
public static class BizTalkSubscriptionFilterParser
{
    /// <summary>
    /// One shared instance is returned for every empty result; its empty array cannot be modified.
    /// </summary>
    private static readonly BizTalkSubscriptionFilterDto Empty =
        new(Array.Empty<BizTalkFilterGroupDto>());

    /// <summary>
    /// Parses a captured BizTalk subscription filter expression into statement groups.
    /// Unknown XML shapes or operators never throw; callers receive an empty filter instead.
    /// </summary>
    /// <param name="filterXml">Raw captured filter expression XML payload.</param>
    /// <returns>Parsed filter with one or more groups, or an empty filter when parsing cannot extract statements.</returns>
    public static BizTalkSubscriptionFilterDto Parse(string? filterXml)
    {
        if (string.IsNullOrWhiteSpace(filterXml))
        {
            return Empty;
        }

        XDocument document;
        try
        {
            // Only malformed XML is caught; other exceptions from parsing propagate.
            document = XDocument.Parse(filterXml);
        }
        catch (XmlException)
        {
            return Empty;
        }

        var groups = new List<BizTalkFilterGroupDto>();
        // Matching on local name ignores namespaces, and Descendants finds Group elements at any
        // depth, not only under a Filter root.
        foreach (var groupElement in document.Descendants().Where(element => element.Name.LocalName == "Group"))
        {
            // Statements are searched at any depth inside the group, keeping document order; a
            // nested Group would also contribute its statements to the outer group.
            var statements = groupElement
                .Descendants()
                .Where(element => element.Name.LocalName == "Statement")
                .Select(ParseStatement)
                .Where(statement => statement is not null)
                .Select(statement => statement!)
                .ToList();

            // Groups whose statements all lack a Property are dropped rather than kept empty.
            if (statements.Count > 0)
            {
                groups.Add(new BizTalkFilterGroupDto(statements));
            }
        }

        if (groups.Count > 0)
        {
            return new BizTalkSubscriptionFilterDto(groups);
        }

        return Empty;
    }

    private static BizTalkFilterStatementDto? ParseStatement(XElement statementElement)
    {
        var property = (string?)statementElement.Attribute("Property");
        if (string.IsNullOrWhiteSpace(property))
        {
            return null;
        }

        var operatorCode = ParseOperator((string?)statementElement.Attribute("Operator"));
        var value = (string?)statementElement.Attribute("Value");
        // A missing Value attribute yields null here despite the non-null parameter type.
        return new BizTalkFilterStatementDto(property.Trim(), operatorCode, ResolveOperatorSymbol(operatorCode), value!);
    }

    private static int ParseOperator(string? rawOperator)
    {
        // A missing or non-numeric operator becomes -1, which renders as "?" rather than failing
        // the statement.
        return int.TryParse(rawOperator, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)
            ? value
            : -1;
    }

    private static string ResolveOperatorSymbol(int operatorCode)
    {
        return operatorCode switch
        {
            0 => "=",
            1 => "!=",
            2 => "<",
            3 => "<=",
            4 => ">",
            5 => ">=",
            6 => "Exists",
            _ => "?",
        };
    }
}
