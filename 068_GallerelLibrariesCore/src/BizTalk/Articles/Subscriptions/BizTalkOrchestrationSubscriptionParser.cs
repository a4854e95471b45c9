/*
 * Turns the XML of one orchestration designer model into per-service records of three things: the
 * receives that start an instance, the receives tied to correlation sets, and the sends through
 * directly bound ports. Parse loads the document and collects each module's correlation types
 * once. It then hands every service declaration to ParseService, which builds lookup tables of
 * message types and shape OIDs and fills the three lists through the Add helpers. Every lookup
 * goes through Elements and Property, which find the designer's generic Element and Property nodes
 * by their Type and Name attributes. Results are sorted ordinally, so the same model always yields
 * the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Gallerel.Libraries.Core.BizTalk.Articles.Rendering;

namespace Gallerel.Libraries.Core.BizTalk.Articles.Subscriptions;

/// <summary>
/// Reads the message flow out of a BizTalk orchestration designer model (.odx):
/// the activating receives with their filters, the receives bound to correlation sets,
/// and the sends through directly bound ports.
/// </summary>
public static class BizTalkOrchestrationSubscriptionParser
{
    /// <summary>
    /// Every Element and Property node the helpers look for lives in this namespace; nodes in any
    /// other namespace are never matched.
    /// </summary>
    private static readonly XNamespace Om = XNamespace.Get("http://schemas.microsoft.com/BizTalk/2003/DesignerData");
    private const string ActivateProperty = "Activate";
    /// <summary>
    /// The number Operator returns for EXISTS; Filter compares against it so that an Exists
    /// statement gets no value.
    /// </summary>
    private const int ExistsOperator = 6;

    /// <summary>
    /// Parses one orchestration designer model, one result per service declaration.
    /// </summary>
    public static List<BizTalkOrchestrationSubscriptions> Parse(string designerModel)
    {
        XDocument design = BizTalkOrchestrationDesignRenderer.LoadDesignerModel(designerModel);
        List<BizTalkOrchestrationSubscriptions> all = [];

        // Elements returns nothing for a null root, so a document without a root yields an empty
        // list; descending from the root also finds modules nested below it.
        foreach (XElement module in Elements(design.Root, true, "Module"))
        {
            string moduleName = Property(module, "Name");
            // Correlation types are collected per module before its services are parsed, because
            // each correlation declaration names its type and CorrelationProperties resolves that
            // name here. A later type with the same name replaces an earlier one, and an unnamed
            // type is keyed by the empty string.
            Dictionary<string, List<string>> correlationTypes = new(StringComparer.Ordinal);
            foreach (XElement correlationType in Elements(module, false, "CorrelationType"))
            {
                // Only direct PropertyRef children count, and refs with no Ref value are dropped.
                correlationTypes[Property(correlationType, "Name") ?? string.Empty] =
                    Elements(correlationType, false, "PropertyRef")
                        .Select(p => Property(p, "Ref"))
                        .Where(p => !string.IsNullOrEmpty(p))
                        .ToList()!;
            }

            foreach (XElement service in Elements(module, false, "ServiceDeclaration"))
            {
                all.Add(ParseService(moduleName, service, correlationTypes));
            }
        }

        return all;
    }

    private static BizTalkOrchestrationSubscriptions ParseService(string moduleName, XElement service, Dictionary<string, List<string>> correlationTypes)
    {
        string serviceName = Property(service, "Name");
        BizTalkOrchestrationSubscriptions result = new()
        {
            // The module name qualifies the service name, when there is one.
            OrchestrationFullName = string.IsNullOrEmpty(moduleName) ? serviceName : moduleName + "." + serviceName
        };

        // Maps message variable names to their declared type names; a repeated name keeps the last
        // type, and a message with no Type maps to null.
        Dictionary<string, string?> messageTypes = new(StringComparer.Ordinal);
        foreach (XElement message in Elements(service, true, "MessageDeclaration"))
        {
            messageTypes[Property(message, "Name") ?? string.Empty] = Property(message, "Type");
        }

        // Correlation declarations refer to the receive and send shapes by their OID.
        List<XElement> receives = [.. Elements(service, true, "Receive")];
        // Keys compare without case, as in InitializedProperties. Shapes without an OID cannot be
        // referenced and are skipped, and a duplicate OID keeps the last shape, with sends added
        // after receives.
        Dictionary<string, XElement> shapesByOid = new(StringComparer.OrdinalIgnoreCase);
        foreach (XElement shape in receives.Concat(Elements(service, true, "Send")))
        {
            string? oid = (string?)shape.Attribute("OID");
            if (!string.IsNullOrEmpty(oid))
            {
                shapesByOid[oid] = shape;
            }
        }

        // A receive counts as activating when its Activate property is True in any case; its
        // filter is built from the DNF predicates below it.
        foreach (XElement receive in receives.Where(IsActivating))
        {
            result.ActivatingReceives.Add(new BizTalkOrchestrationActivatingReceiveModel
            {
                ShapeName = Property(receive, "Name"),
                PortName = Property(receive, "PortName"),
                OperationName = Property(receive, "OperationName"),
                MessageTypeFullName = MessageType(receive, messageTypes),
                Filter = Filter(receive)
            });
        }

        // Each correlation declaration can add several correlated receives, one for each root that
        // AddCorrelatedReceives finds.
        foreach (XElement correlation in Elements(service, true, "CorrelationDeclaration"))
        {
            AddCorrelatedReceives(result, moduleName, correlation, shapesByOid, messageTypes, correlationTypes);
        }

        // AddPublishes sorts the publishes itself, so only the two receive lists are sorted here.
        AddPublishes(result, moduleName, service, messageTypes, correlationTypes);

        // Deterministic ordering.
        result.ActivatingReceives.Sort((a, b) => Compare(a.PortName, a.ShapeName, b.PortName, b.ShapeName));
        result.CorrelatedReceives.Sort((a, b) => Compare(a.CorrelationSetName, a.ShapeName, b.CorrelationSetName, b.ShapeName));
        return result;
    }

    private static void AddCorrelatedReceives(BizTalkOrchestrationSubscriptions subscriptions, string moduleName, XElement declaration, Dictionary<string, XElement> shapesByOid, Dictionary<string, string?> messageTypes, Dictionary<string, List<string>> correlationTypes)
    {
        // The shapes the declaration references are split into those that initialize the set and
        // those that only follow it. Initializes is matched as True in any case, and refs to OIDs
        // missing from shapesByOid are dropped.
        List<XElement> initializing = [];
        List<XElement> following = [];
        foreach (XElement statement in Elements(declaration, false, "StatementRef"))
        {
            if (shapesByOid.TryGetValue(Property(statement, "Ref") ?? string.Empty, out XElement? shape))
            {
                (string.Equals(Property(statement, "Initializes"), "True", StringComparison.OrdinalIgnoreCase) ? initializing : following).Add(shape);
            }
        }

        // Sends that follow the set are left out here; only receives become correlated receives.
        List<XElement> receives = following.Where(IsReceive).ToList();
        List<XElement> activating = initializing.Where(s => IsReceive(s) && IsActivating(s)).ToList();
        // Decides the kind given to following receives: FollowsReceive when any receive initializes
        // the set, otherwise Initializes.
        bool receiveInitializes = initializing.Any(IsReceive);

        List<(XElement Receive, BizTalkCorrelationKind Kind)> roots = [];
        // A single activating initializer is not a root, since ParseService already lists it among
        // the activating receives. For example, if activating receives A and B initialize the set
        // and receive C follows it, A and B become ParallelConvoy and C becomes FollowsReceive. If
        // only A initializes and nothing follows, roots stay empty and nothing is added.
        if (activating.Count > 1)
        {
            // Several activating receives initializing the same set form a parallel convoy.
            roots.AddRange(activating.Select(r => (r, BizTalkCorrelationKind.ParallelConvoy)));
        }
        roots.AddRange(receives.Select(r => (r, receiveInitializes ? BizTalkCorrelationKind.FollowsReceive : BizTalkCorrelationKind.Initializes)));
        if (roots.Count == 0)
        {
            return;
        }

        string? name = Property(declaration, "Name");
        string? typeName = Property(declaration, "Type");
        // All roots of one declaration share the same property list and the same distinct, sorted
        // initializer names, which are taken from initializing receives and sends alike.
        List<string> typeProperties = CorrelationProperties(typeName, moduleName, correlationTypes);
        List<string?> initializers = initializing
            .Select(s => Property(s, "Name"))
            .Where(n => !string.IsNullOrEmpty(n))
            .Distinct(StringComparer.Ordinal)
            .OrderBy(n => n, StringComparer.Ordinal)
            .ToList();

        foreach ((XElement root, BizTalkCorrelationKind kind) in roots)
        {
            BizTalkOrchestrationCorrelatedReceiveModel model = new()
            {
                ShapeName = Property(root, "Name"),
                PortName = Property(root, "PortName"),
                OperationName = Property(root, "OperationName"),
                MessageTypeFullName = MessageType(root, messageTypes),
                CorrelationSetName = name,
                CorrelationTypeName = typeName,
                Kind = kind
            };
            // AddRange copies the names, so later changes to a model never reach the list stored
            // for the correlation type.
            model.Properties.AddRange(typeProperties);
            model.InitializedBy.AddRange(initializers);
            subscriptions.CorrelatedReceives.Add(model);
        }
    }

    private static void AddPublishes(BizTalkOrchestrationSubscriptions subscriptions, string moduleName, XElement service, Dictionary<string, string?> messageTypes, Dictionary<string, List<string>> correlationTypes)
    {
        // Without a direct send port there is nothing to publish, so the expression scan is
        // skipped.
        HashSet<string> directSendPorts = DirectSendPorts(service);
        if (directSendPorts.Count == 0)
        {
            return;
        }

        // Properties of the correlation sets each send initializes, keyed by the send's OID.
        Dictionary<string, List<string>> initialized = InitializedProperties(service, moduleName, correlationTypes);

        // The orchestration's expressions, searched for assignments to the sent message's properties.
        List<string?> moved = service.Descendants(Om + "Property")
            .Where(p => string.Equals((string?)p.Attribute("Name"), "Expression", StringComparison.Ordinal))
            .Select(p => (string?)p.Attribute("Value"))
            .Where(v => !string.IsNullOrEmpty(v))
            .Cast<string?>()
            .ToList();

        // Only sends on a direct port are published; a send with no port name is looked up as the
        // empty string.
        foreach (XElement send in Elements(service, true, "Send").Where(s => directSendPorts.Contains(Property(s, "PortName") ?? string.Empty)))
        {
            string? messageName = Property(send, "MessageName");
            // The sorted set merges both sources, dropping duplicates and ordering names
            // ordinally. For example, a set that initializes BTS.A plus expressions that assign
            // BTS.A and X.B give BTS.A, X.B.
            SortedSet<string?> properties = new(StringComparer.Ordinal);
            if (initialized.TryGetValue((string?)send.Attribute("OID") ?? string.Empty, out List<string>? initializes))
            {
                properties.UnionWith(initializes);
            }
            // The expressions come from the whole service, so an assignment to the message's
            // property anywhere in the orchestration counts for every send of that message.
            properties.UnionWith(AssignedProperties(messageName, moved));

            BizTalkOrchestrationPublishModel publish = new()
            {
                ShapeName = Property(send, "Name"),
                PortName = Property(send, "PortName"),
                MessageTypeFullName = messageName != null && messageTypes.TryGetValue(messageName, out string? type) && !string.IsNullOrEmpty(type)
                    ? type
                    : null
            };
            publish.Properties.AddRange(properties);
            subscriptions.Publishes.Add(publish);
        }

        // Publishes are ordered by port name, then shape name, like the activating receives.
        subscriptions.Publishes.Sort((a, b) => Compare(a.PortName, a.ShapeName, b.PortName, b.ShapeName));
    }

    // The "Uses" ports with a direct binding that names no partner port and no partner service.
    private static HashSet<string> DirectSendPorts(XElement service)
    {
        // A port with no direct binding, or whose binding names either partner, is left out; an
        // unnamed port adds the empty string.
        HashSet<string> ports = new(StringComparer.Ordinal);
        foreach (XElement port in Elements(service, true, "PortDeclaration").Where(p => string.Equals(Property(p, "PortModifier"), "Uses", StringComparison.Ordinal)))
        {
            XElement? binding = Elements(port, false, "DirectBindingAttribute").FirstOrDefault();
            if (binding != null && string.IsNullOrEmpty(Property(binding, "PartnerPort")) && string.IsNullOrEmpty(Property(binding, "PartnerService")))
            {
                ports.Add(Property(port, "Name") ?? string.Empty);
            }
        }

        return ports;
    }

    /// <summary>
    /// The properties of the correlation sets each shape initializes, keyed by the shape's OID.
    /// </summary>
    private static Dictionary<string, List<string>> InitializedProperties(XElement service, string moduleName, Dictionary<string, List<string>> correlationTypes)
    {
        // Keys ignore case, matching how sends are looked up by OID in AddPublishes.
        Dictionary<string, List<string>> result = new(StringComparer.OrdinalIgnoreCase);
        foreach (XElement correlation in Elements(service, true, "CorrelationDeclaration"))
        {
            List<string> properties = CorrelationProperties(Property(correlation, "Type"), moduleName, correlationTypes);
            foreach (string oid in Elements(correlation, false, "StatementRef")
                .Where(r => string.Equals(Property(r, "Initializes"), "True", StringComparison.OrdinalIgnoreCase))
                .Select(r => Property(r, "Ref") ?? string.Empty))
            {
                // One OID may initialize several sets, so each set's properties are appended to
                // the same list. Repeats are possible and are removed later by the sorted set in
                // AddPublishes, and a ref with no value is keyed by the empty string.
                if (!result.TryGetValue(oid, out List<string>? list))
                {
                    result[oid] = list = [];
                }
                list.AddRange(properties);
            }
        }
        return result;
    }

    private static IEnumerable<string?> AssignedProperties(string? messageName, List<string?> expressions)
    {
        // Without a message name there is no pattern to build, so no property counts as assigned.
        if (string.IsNullOrEmpty(messageName))
        {
            return [];
        }
        // Assignments only, not comparisons.
        Regex assignment = new(@"\b" + Regex.Escape(messageName) + @"\s*\(\s*([\w\.]+)\s*\)\s*=(?!=)", RegexOptions.None, TimeSpan.FromSeconds(1));
        // For message msgOut, the expression msgOut(BTS.X) = y yields BTS.X, while msgOut(BTS.X)
        // == y is skipped by the negative lookahead. The name is escaped, so regex characters in
        // it match literally. A match running past one second throws RegexMatchTimeoutException,
        // and because the list is built eagerly that happens here.
        return expressions.SelectMany(e => assignment.Matches(e!).Select(m => m.Groups[1].Value)).ToList();
    }

    private static List<string> CorrelationProperties(string? typeName, string moduleName, Dictionary<string, List<string>> correlationTypes)
    {
        if (string.IsNullOrEmpty(typeName))
        {
            return [];
        }
        // Returns the list stored in correlationTypes itself, not a copy, so callers only read or
        // copy from it.
        if (correlationTypes.TryGetValue(typeName, out List<string>? properties))
        {
            return properties;
        }
        // A type name qualified with the module name is looked up without it.
        string? prefix = string.IsNullOrEmpty(moduleName) ? null : moduleName + ".";
        // For module Orders and type Orders.OrderCorr, the exact lookup fails and OrderCorr is
        // tried instead; a type from another namespace finds nothing and yields an empty list.
        if (prefix != null && typeName.StartsWith(prefix, StringComparison.Ordinal)
            && correlationTypes.TryGetValue(typeName[prefix.Length..], out properties))
        {
            return properties;
        }
        return [];
    }

    private static BizTalkFilterModel Filter(XElement receive)
    {
        BizTalkFilterModel result = new();
        // Predicates are collected into groups, and a predicate whose grouping is OR ends the
        // current group.
        BizTalkFilterGroupModel group = new();

        foreach (XElement predicate in Elements(receive, true, "DNFPredicate"))
        {
            string? property = Property(predicate, "LHS");
            // A predicate with a blank left side is skipped entirely, including any OR grouping it
            // carries.
            if (string.IsNullOrWhiteSpace(property))
            {
                continue;
            }

            (int op, string symbol) = Operator(Property(predicate, "Operator"));
            group.Statements.Add(new BizTalkFilterStatementModel
            {
                Property = property.Trim(),
                Operator = op,
                OperatorSymbol = symbol,
                // Exists carries no value.
                Value = op == ExistsOperator ? null : Unquote(Property(predicate, "RHS"))
            });

            // An OR closes the current group.
            if (string.Equals(Property(predicate, "Grouping"), "OR", StringComparison.OrdinalIgnoreCase))
            {
                // Example: predicates P1 (AND), P2 (OR) and P3 (no grouping) give the groups [P1,
                // P2] and [P3].
                result.Groups.Add(group);
                group = new BizTalkFilterGroupModel();
            }
        }

        // The last group is kept only when it holds statements, so a filter ending in OR leaves no
        // empty group and a receive without predicates gets no groups.
        if (group.Statements.Count > 0)
        {
            result.Groups.Add(group);
        }

        return result;
    }

    // Maps the designer's operator name to its number and symbol.
    private static (int Operator, string OperatorSymbol) Operator(string? name)
    {
        // Names match without case after trimming.
        switch ((name ?? string.Empty).Trim().ToUpperInvariant())
        {
            case "EQUALS":
                return (0, "==");
            case "LESSTHAN":
                return (1, "<");
            case "LESSTHANOREQUALS":
                return (2, "<=");
            case "GREATERTHAN":
                return (3, ">");
            case "GREATERTHANOREQUALS":
                return (4, ">=");
            case "NOTEQUALS":
                return (5, "!=");
            case "EXISTS":
                return (ExistsOperator, "Exists");
            default:
                // Unknown names get -1 and keep their own trimmed text as the symbol, or ? when
                // blank.
                return (-1, string.IsNullOrWhiteSpace(name) ? "?" : name.Trim());
        }
    }

    // Strips the surrounding quotes from a literal value.
    private static string? Unquote(string? value)
    {
        if (value == null)
        {
            return null;
        }
        string trimmed = value.Trim();
        // Only a value quoted at both ends loses its quotes: "abc" becomes abc, while a lone quote
        // character or an unquoted value is only trimmed.
        return trimmed.Length >= 2 && trimmed[0] == '"' && trimmed[^1] == '"'
            ? trimmed[1..^1]
            : trimmed;
    }

    // The declared type of the shape's message, when the message is declared with one.
    private static string? MessageType(XElement receive, Dictionary<string, string?> messageTypes)
    {
        string? messageName = Property(receive, "MessageName");
        return messageName != null && messageTypes.TryGetValue(messageName, out string? type) && !string.IsNullOrEmpty(type)
            ? type
            : null;
    }

    /// <summary>
    /// Reads the Type attribute directly, because shapesByOid holds both receive and send elements.
    /// </summary>
    private static bool IsReceive(XElement shape) => string.Equals((string?)shape.Attribute("Type"), "Receive", StringComparison.Ordinal);

    private static bool IsActivating(XElement receive) => string.Equals(Property(receive, ActivateProperty), "True", StringComparison.OrdinalIgnoreCase);

    private static IEnumerable<XElement> Elements(XElement? parent, bool descendants, string type)
    {
        if (parent == null)
        {
            return [];
        }
        // With descendants the parent itself is included when its Type matches; otherwise only
        // direct child elements are searched.
        return (descendants ? parent.DescendantsAndSelf(Om + "Element") : parent.Elements(Om + "Element"))
            .Where(e => string.Equals((string?)e.Attribute("Type"), type, StringComparison.Ordinal));
    }

    /// <summary>
    /// Returns the Value attribute of the first matching Property child, or null when there is no
    /// such child or it has no Value.
    /// </summary>
    private static string? Property(XElement element, string name)
        => (string?)element.Elements(Om + "Property")
            .FirstOrDefault(p => string.Equals((string?)p.Attribute("Name"), name, StringComparison.Ordinal))?.Attribute("Value");

    private static int Compare(string? firstKey, string? firstName, string? secondKey, string? secondName)
    {
        // CompareOrdinal orders null before any string, so unnamed ports or shapes sort first.
        int key = string.CompareOrdinal(firstKey, secondKey);
        return key != 0 ? key : string.CompareOrdinal(firstName, secondName);
    }
}
