/*
 * Parses a BizTalk orchestration's .odx designer model into a tree of shapes and renders it as a
 * top-down Mermaid flowchart inside a markdown section. Parse cuts the om:MetaModel element out of
 * the ODX text, finds the module and the service declaration, and builds the shapes recursively;
 * Hash fingerprints the same slice of text. Render then walks the shape tree through the private
 * Writer, which passes a list of open tails from shape to shape so that each new node is wired to
 * every path still running. Above the node limit the whole diagram is collapsed, and SectionBody
 * wraps the result with counts, an optional image and the hash.
 */
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Gallerel.Libraries.Core.BizTalk.Articles.Rendering;

/// <summary>
/// One orchestration shape, named and flattened from its <c>om:Element</c>: the shape type, its name, the design
/// properties kept for it, and the child shapes it holds.
/// </summary>
public sealed class BizTalkOrchestrationShape
{
    /// <summary>
    /// The type after mapping: a Task outside a Parallel is stored as Group, so this can differ
    /// from the element's Type attribute.
    /// </summary>
    public string Type { get; set; }
    /// <summary>
    /// Falls back to the type when the element has no Name property, so parsed shapes always have a
    /// name.
    /// </summary>
    public string Name { get; set; }
    /// <summary>
    /// Holds only KeptProperties entries with a non-empty value, plus a TransactionType stamped by
    /// a child transaction element; keys compare ordinally, so case matters.
    /// </summary>
    public Dictionary<string, string> Properties { get; } = new(StringComparer.Ordinal);
    /// <summary>
    /// Holds every non-ignored child element, branches and handlers included; the Writer decides
    /// which children are flow segments and which are branches.
    /// </summary>
    public List<BizTalkOrchestrationShape> Children { get; } = [];

    /// <summary>
    /// Property value by Property Name.
    /// </summary>
    /// <param name="name">Property Name.</param>
    public string Property(string name) => Properties.TryGetValue(name, out var v) ? v : null;

    /// <summary>
    /// Number of shapes in this subtree.
    /// </summary>
    public int Count => 1 + Children.Sum(c => c.Count);
}

/// <summary>
/// The designer model of one orchestration: its module, name, the logical ports the designer draws, and the shapes.
/// </summary>
public sealed class BizTalkOrchestrationDesignModel
{
    /// <summary>
    /// Null when the designer model has no top-level Module element or that element has no Name
    /// property.
    /// </summary>
    public string Module { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// The top-level shapes of the service body in document order, which is the order they are
    /// chained in the flow.
    /// </summary>
    public List<BizTalkOrchestrationShape> Shapes { get; } = [];

    /// <summary>
    /// Logical ports from the designer model: port name and "modifier type".
    /// </summary>
    public List<KeyValuePair<string, string>> Ports { get; } = [];
    /// <summary>
    /// Sums the subtree counts, so every nested shape, branch and handler counts once; this figure
    /// is compared with the diagram limit and reported in the section text.
    /// </summary>
    public int ShapeCount => Shapes.Sum(s => s.Count);
}

/// <summary>
/// The rendered orchestration designer: the mermaid flowchart, the model it was rendered from, the
/// hash of the ODX it was parsed from, and whether the diagram was collapsed.
/// </summary>
public sealed class BizTalkOrchestrationDesign
{
    /// <summary>
    /// Lowercase hex SHA-256 as produced by Hash; SectionBody writes it into an HTML comment.
    /// </summary>
    public string OdxHash { get; set; }
    public BizTalkOrchestrationDesignModel Model { get; set; }
    public string Mermaid { get; set; }
    /// <summary>
    /// True when the shape count exceeded the limit and nested bodies were replaced by count nodes.
    /// </summary>
    public bool Collapsed { get; set; }
}

/// <summary>
/// Renders a .odx - the orchestration's designer model - into the orchestration designer as one flowchart. The
/// flow elements and their names are read; expression code is not rendered.
/// </summary>
public static class BizTalkOrchestrationDesignRenderer
{
    public const int DesignVersion = 6;
    private const string TaskType = "Task";
    private const string ParallelBranchType = "ParallelBranch";
    private const string GroupType = "Group";
    /// <summary>
    /// The key under which a scope's transaction type ("Atomic" or "LongRunning") is stored in its
    /// Properties.
    /// </summary>
    public const string TransactionTypeProperty = "TransactionType";

    /// <summary>
    /// SHA-256 of the ODX's designer model - its om:MetaModel element with line endings normalized - the
    /// definition identity of the design.
    /// </summary>
    public static string Hash(string odx)
    {
        // Null is hashed as the empty string rather than throwing.
        var model = odx ?? string.Empty;
        // Takes the first opening tag and the last closing tag so the slice spans any nested
        // content; when either tag is missing, the whole ODX text is hashed instead.
        var start = model.IndexOf("<om:MetaModel", StringComparison.Ordinal);
        var end = model.LastIndexOf("</om:MetaModel>", StringComparison.Ordinal);
        if (start >= 0 && end > start)
            model = model[start..(end + "</om:MetaModel>".Length)];
        // CRLF is folded to LF, so the same design saved with either line ending hashes alike:
        // "a\r\nb" and "a\nb" give the same digest. Convert yields uppercase hex, which is lowered
        // here.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(model.Replace("\r\n", "\n")))).ToLowerInvariant();
    }

    /// <summary>
    /// The designer model of the ODX (its om:MetaModel element) as an XDocument.
    /// </summary>
    internal static XDocument LoadDesignerModel(string odx)
    {
        // Null, empty and whitespace-only input fail with FormatException, the same exception type
        // used for every other bad-input case below.
        if (string.IsNullOrWhiteSpace(odx))
            throw new FormatException("The ODX is empty.");
        var start = odx.IndexOf("<om:MetaModel", StringComparison.Ordinal);
        var end = odx.LastIndexOf("</om:MetaModel>", StringComparison.Ordinal);
        // A closing tag before the opening tag counts as missing. Because the slice is cut from
        // text, content outside the element never has to be well-formed XML.
        if (start < 0 || end < start)
            throw new FormatException("The ODX holds no designer model (om:MetaModel).");
        try
        {
            return XDocument.Parse(odx[start..(end + "</om:MetaModel>".Length)]);
        }
        catch (XmlException ex)
        {
            // The XmlException is wrapped so that Parse and Render surface a single exception
            // type, with the original kept as the inner exception.
            throw new FormatException("The designer model of the ODX is not well-formed XML: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Parses the ODX into the designer model: the orchestration's module, name, logical ports and shapes.
    /// FormatException when the ODX holds no orchestration.
    /// </summary>
    /// <param name="odx">.odx XML.</param>
    public static BizTalkOrchestrationDesignModel Parse(string odx)
    {
        var doc = LoadDesignerModel(odx);
        // The Module is looked for only among the root's direct children. It may be null, in which
        // case the service is searched from the root itself.
        var module = doc.Root?.Elements(Om + "Element").FirstOrDefault(e => (string)e.Attribute("Type") == "Module");
        // Descendants finds the first ServiceDeclaration at any depth; only that first
        // orchestration is parsed.
        var service =
            (module ?? doc.Root)?.Descendants(Om + "Element").FirstOrDefault(e => (string)e.Attribute("Type") == "ServiceDeclaration")
            ?? throw new FormatException("The designer model holds no orchestration (ServiceDeclaration).");

        var model = new BizTalkOrchestrationDesignModel
        {
            Module = PropertyOf(module, "Name"),
            Name = PropertyOf(service, "Name")
        };
        // Ports are direct PortDeclaration children of the service. ShapesOf skips this type, so
        // ports appear only here and never as shapes.
        foreach (var port in service.Elements(Om + "Element").Where(e => (string)e.Attribute("Type") == "PortDeclaration"))
        {
            var name = PropertyOf(port, "Name");
            // Unnamed ports are dropped. For example, PortModifier "Implements" and Type
            // "OrderPort" give "Implements OrderPort"; with both missing, the value is a single
            // space.
            if (!string.IsNullOrEmpty(name))
                model.Ports.Add(new KeyValuePair<string, string>(name, (PropertyOf(port, "PortModifier") ?? string.Empty) + " " + (PropertyOf(port, "Type") ?? string.Empty)));
        }
        // An orchestration without a ServiceBody yields a model with no shapes, which still
        // renders as Start linked straight to End.
        var body = service.Elements(Om + "Element").FirstOrDefault(e => (string)e.Attribute("Type") == "ServiceBody");
        if (body is not null)
            model.Shapes.AddRange(ShapesOf(body, null));

        return model;
    }

    /// <summary>
    /// Parses and renders the ODX in one step.
    /// </summary>
    /// <param name="odx">.odx XML.</param>
    /// <param name="options">The limits the diagram is rendered under; null for the defaults.</param>
    public static BizTalkOrchestrationDesign Render(string odx, BizTalkRenderOptions options = null) =>
        Render(Parse(odx), Hash(odx), options);

    /// <summary>
    /// Renders the flowchart of the designer model; an orchestration above the diagram limit renders with its
    /// nested bodies collapsed into counts.
    /// </summary>
    /// <param name="model">The designer model.</param>
    /// <param name="odxHash"><see cref="Hash" /> of the ODX it was parsed from.</param>
    /// <param name="options">The limits the diagram is rendered under; null for the defaults.</param>
    public static BizTalkOrchestrationDesign Render(BizTalkOrchestrationDesignModel model, string odxHash, BizTalkRenderOptions options = null)
    {
        ArgumentNullException.ThrowIfNull(model);
        // Null options fall back to the defaults, so only MaxDiagramNodes from the options is read
        // here.
        options ??= BizTalkRenderOptions.Default;
        // Collapse is decided once, from the total count: with 120 shapes and a limit of 100,
        // every container, branching and loop in the diagram is drawn as a single node.
        var collapsed = model.ShapeCount > options.MaxDiagramNodes;
        var mermaid = new MermaidBuilder("TD");
        var writer = new Writer(mermaid, collapsed);
        var start = mermaid.Node("start", "Start", MermaidShape.Stadium);
        // Sequence returns the tails still open after the last shape; an empty model returns just
        // the start node.
        var end = writer.Sequence(model.Shapes, [start], null);
        // Every open tail gets an edge to End. When every path ends in a Throw or Terminate, the
        // tail list is empty and End has no incoming edge.
        writer.Connect(end, mermaid.Node("end", "End", MermaidShape.Stadium), null);

        return new BizTalkOrchestrationDesign
        {
            OdxHash = odxHash,
            Model = model,
            Mermaid = mermaid.Build(),
            Collapsed = collapsed
        };
    }

    /// <summary>
    /// Body of the orchestration-designer section markdown; the designer image is embedded at the
    /// <paramref name="imageToken" /> placeholder the version encoder substitutes (null - no image).
    /// </summary>
    /// <param name="design">The rendered design.</param>
    /// <param name="imageToken">Image reference placeholder for the version encoder; null or empty for no image.</param>
    public static string SectionBody(BizTalkOrchestrationDesign design, string imageToken)
    {
        ArgumentNullException.ThrowIfNull(design);
        // Invariant culture keeps the counts free of culture-specific formatting; the singular
        // wording is used only for exactly one.
        var body = new StringBuilder()
            .Append(string.Format(
                System.Globalization.CultureInfo.InvariantCulture,
                "Orchestration **{0}**: {1} {2}, {3} {4}. The diagram is rendered from the orchestration's designer model (ODX) in the deployed assembly; shape names are shown, expression code is not.",
                BizTalkMarkdown.Cell(design.Model.Name), design.Model.ShapeCount, design.Model.ShapeCount == 1 ? "shape" : "shapes",
                design.Model.Ports.Count, design.Model.Ports.Count == 1 ? "logical port" : "logical ports"))
            .Append("\n\n");
        // The note on collapsing is added only when Render set Collapsed.
        if (design.Collapsed)
            body.Append("The design has more shapes than the diagram limit; nested bodies are collapsed into counts.").Append("\n\n");
        body.Append(design.Mermaid).Append('\n');
        // A null or empty token leaves the image line out entirely.
        if (!string.IsNullOrEmpty(imageToken))
            body.Append('\n').Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "![Orchestration designer image]({0})", imageToken)).Append('\n');
        // The hash sits in an HTML comment, which markdown viewers do not display, so the
        // fingerprint travels with the text without being shown.
        body.Append('\n').Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "<!-- odx-sha256: {0} -->", design.OdxHash)).Append('\n');

        return BizTalkMarkdown.Finish(body);
    }

    /// <summary>
    /// The body of an orchestration-designer section when no design is available, saying why.
    /// </summary>
    /// <param name="reason">Why the design is not shown.</param>
    public static string EmptyStateBody(string reason) =>
        string.Format(System.Globalization.CultureInfo.InvariantCulture, "> Orchestration design not available: {0}",
            BizTalkMarkdown.Cell(string.IsNullOrWhiteSpace(reason) ? "no BizTalk Monitoring Agent Resource provides it for this orchestration." : reason.Trim()));

    /// <summary>
    /// The shapes among the child elements of a designer element; a transaction attribute sets the transaction
    /// type of its owner, and a Task outside a Parallel is read as a Group.
    /// </summary>
    private static IEnumerable<BizTalkOrchestrationShape> ShapesOf(XElement parent, BizTalkOrchestrationShape owner)
    {
        // Only om:Element children are read here; om:Property children are read by PropertyOf.
        foreach (var element in parent.Elements(Om + "Element"))
        {
            var type = (string)element.Attribute("Type");
            // Elements with no Type attribute or with a declaration-like type are skipped together
            // with their whole subtree.
            if (string.IsNullOrEmpty(type) || IgnoredTypes.Contains(type))
                continue;
            // A transaction element is not a shape: it stamps Atomic or LongRunning onto the
            // owning shape and produces no node. At the top level there is no owner, so it is
            // dropped.
            if (TransactionTypes.TryGetValue(type, out var transactionType))
            {
                if (owner is not null)
                    owner.Properties[TransactionTypeProperty] = transactionType;
                continue;
            }
            // The owner's mapped type decides: a Task directly under a Parallel stays a Task and
            // is later drawn as a parallel branch, while any other Task, including one at the top
            // level, becomes a Group container.
            var shape = ParseShape(element, type == TaskType && owner?.Type != "Parallel" ? GroupType : type);
            // Children are parsed before the shape is yielded, with the shape passed down as owner
            // so a child transaction element can stamp it. The iterator is lazy, so this work
            // happens when the caller enumerates it.
            shape.Children.AddRange(ShapesOf(element, shape));
            yield return shape;
        }
    }

    private static BizTalkOrchestrationShape ParseShape(XElement element, string type)
    {
        var shape = new BizTalkOrchestrationShape { Type = type, Name = PropertyOf(element, "Name") ?? type };
        // Only non-empty values are kept, so Property returns null both for a missing value and
        // for an empty one.
        foreach (var property in KeptProperties)
        {
            var value = PropertyOf(element, property);
            if (!string.IsNullOrEmpty(value))
                shape.Properties[property] = value;
        }
        return shape;
    }

    /// <summary>
    /// Returns the first Property whose Name attribute matches. It yields null when the element,
    /// the property or its Value attribute is missing, which is what makes a null Module harmless
    /// in Parse.
    /// </summary>
    private static string PropertyOf(XElement element, string name) =>
        element?.Elements(Om + "Property").FirstOrDefault(p => (string)p.Attribute("Name") == name)?.Attribute("Value")?.Value;

    /// <summary>
    /// The om namespace of the designer elements and properties. All static field initializers run
    /// before any static field is read, so its place below the methods does not matter.
    /// </summary>
    private static readonly XNamespace Om = "http://schemas.microsoft.com/BizTalk/2003/DesignerData";

    private sealed class Writer
    {
        private readonly MermaidBuilder mermaid;
        private readonly bool collapsed;
        /// <summary>
        /// A running count of the nodes this writer has made. It goes into every node key, so two
        /// shapes with the same type and name, or one shape drawn twice, never share a key.
        /// </summary>
        private int counter;

        public Writer(MermaidBuilder mermaid, bool collapsed)
        {
            this.mermaid = mermaid;
            this.collapsed = collapsed;
        }

        /// <summary>
        /// Renders a list of shapes as one flow.
        /// </summary>
        /// <param name="shapes">.</param>
        /// <param name="tails">the previous segments (nodes, or "node|label" / "node|label|dashed" to the next).</param>
        /// <param name="subgraph">the enclosing container, or null.</param>
        public List<string> Sequence(IEnumerable<BizTalkOrchestrationShape> shapes, List<string> tails, string subgraph)
        {
            // Each shape receives the tails left by the previous one and returns its own, which
            // chains the list. A shape that ends its path returns an empty list, so the shapes
            // after it get no incoming edge.
            foreach (var shape in shapes)
                tails = Shape(shape, tails, subgraph);
            return tails;
        }

        private List<string> Shape(BizTalkOrchestrationShape shape, List<string> tails, string subgraph)
        {
            // Any type not listed here, including every operation shape, is drawn by Simple.
            switch (shape.Type)
            {
                case "Decision":
                case "Listen":
                    return Branching(shape, tails, subgraph, shape.Type == "Decision" ? "Decide" : "Listen");
                case "While":
                    return Loop(shape, tails, subgraph);
                case "Scope":
                    return Container(shape, tails, subgraph, ScopeLabel(shape), withHandlers: true);
                case "Group":
                    return Container(shape, tails, subgraph, "Group: " + shape.Name, withHandlers: false);
                case "Parallel":
                    return Parallel(shape, tails, subgraph);
                default:
                    return Simple(shape, tails, subgraph);
            }
        }

        private List<string> Simple(BizTalkOrchestrationShape shape, List<string> tails, string subgraph)
        {
            var id = Node(shape, Label(shape), ShapeOf(shape.Type), subgraph);
            Connect(tails, id, null);
            // Throw and Terminate return no tails, so nothing is chained after them. A non-leaf
            // shape of an unlisted type draws its non-branch children as a chain after itself
            // unless the diagram is collapsed.
            if (EndsThePath(shape.Type))
                return [];
            // operation shapes are leaves - their children are not drawn.
            return !LeafTypes.Contains(shape.Type) && !collapsed
                ? Sequence(shape.Children.Where(c => !BranchTypes.Contains(c.Type)), [id], subgraph)
                : [id];
        }

        /// <summary>
        /// Builds the label from the stamped transaction type; for example, an atomic scope named
        /// "Update" becomes "Scope (atomic): Update".
        /// </summary>
        private static string ScopeLabel(BizTalkOrchestrationShape shape) =>
            (shape.Property(BizTalkOrchestrationDesignRenderer.TransactionTypeProperty) switch
            {
                "Atomic" => "Scope (atomic)",
                "LongRunning" => "Scope (long running)",
                _ => "Scope"
            }) + ": " + shape.Name;

        /// <summary>
        /// A decision/listen: the shape sits on a diamond, each branch a path of its own, and the tails of those
        /// paths are the tails of the statement - a decision with no branches continues from the diamond.
        /// </summary>
        private List<string> Branching(BizTalkOrchestrationShape shape, List<string> tails, string subgraph, string prefix)
        {
            // The diamond takes edges from every incoming tail before any branch is drawn.
            var id = Node(shape, prefix + ": " + shape.Name, MermaidShape.Diamond, subgraph); Connect(tails, id, null);
            // When collapsed, all branches are hidden and the diamond alone continues the flow.
            if (collapsed)
                return [id];
            var branches = shape.Children.Where(c => BranchTypes.Contains(c.Type)).ToList();
            if (branches.Count == 0)
                return [id];
            var result = new List<string>();
            // Each branch starts with an edge from the diamond carrying the branch label. An empty
            // branch returns only its pending "diamond|label" tail, so the label moves onto the
            // edge to whatever follows the statement: an empty branch named "Else" labels the
            // diamond's edge to the next shape "Else".
            foreach (var branch in branches)
                result.AddRange(SequenceWithLabel(branch.Children, id, BranchLabel(branch), subgraph));
            return result;
        }

        /// <summary>
        /// A While: the loop is a diamond, its body starts on the "repeat" edge and leads back to the diamond with
        /// a dashed edge, and the path onward leaves the diamond on the "exit" edge.
        /// </summary>
        private List<string> Loop(BizTalkOrchestrationShape shape, List<string> tails, string subgraph)
        {
            var id = Node(shape, "Loop: " + shape.Name, MermaidShape.Diamond, subgraph); Connect(tails, id, null);
            if (collapsed)
                return [id];
            // The body starts from the diamond on the "repeat" edge, and every body tail other
            // than the diamond itself is drawn back to it with a dashed edge, closing the loop.
            foreach (var parts in SequenceWithLabel(shape.Children.Where(c => !BranchTypes.Contains(c.Type)), id, "repeat", subgraph).Select(t => t.Split('|')).Where(p => p[0] != id))
                mermaid.Edge(parts[0], id, parts.Length > 1 && parts[1].Length > 0 ? parts[1] : null, dashed: true);

            // The "|exit" suffix is a pending label: Connect splits it off so the next shape's
            // edge from the diamond is labelled "exit".
            return [id + "|exit"];
        }

        /// <summary>
        /// A Scope or a Group: a labelled container; a scope also draws its Catch / Compensation handlers, each
        /// reached by a dashed edge from the first node of the body - only the Catch handlers continue the flow.
        /// An empty body is a node of its own.
        /// </summary>
        private List<string> Container(BizTalkOrchestrationShape shape, List<string> tails, string subgraph,
            string containerLabel, bool withHandlers)
        {
            if (collapsed)
            {
                // A collapsed container is one box whose count leaves out the container itself: a
                // scope holding a Send and a Group with one Receive has a Count of 4 and shows "3
                // shapes". Handlers are included in the count.
                var c = Node(shape, containerLabel + " (" + BizTalkMarkdown.Number(shape.Count - 1) + " shapes)", MermaidShape.Box, subgraph);
                Connect(tails, c, null);

                return [c];
            }
            // The body shapes are drawn inside a subgraph named from the enclosing subgraph and
            // this container's label.
            var group = MermaidBuilder.Nested(subgraph, containerLabel);
            // Catch, Compensation and the other branch types are kept out of the body; the
            // handlers are drawn separately below.
            var body = shape.Children.Where(c => !BranchTypes.Contains(c.Type)).ToList();
            string first;
            List<string> result;
            // An empty body becomes a single box in the enclosing subgraph, which also serves as
            // the node the handlers hang from.
            if (body.Count == 0)
            {
                first = Node(shape, containerLabel, MermaidShape.Box, subgraph);
                Connect(tails, first, null);
                result = [first];
            }
            else
            {
                // The node count is recorded before the body is drawn, so the body's first node is
                // taken to be "n" plus that count plus one; the handler edges start from that
                // node.
                var offset = mermaid.NodeCount;
                result = Sequence(body, tails, group);
                first = "n" + (offset + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            // Groups return here; only scopes draw handlers.
            if (!withHandlers)
                return result;
            foreach (var handler in shape.Children.Where(c => c.Type is "Catch" or "Compensation"))
            {
                var isCatch = handler.Type == "Catch";
                // Each handler gets its own subgraph nested inside the scope's subgraph.
                var handlerGroup = MermaidBuilder.Nested(group, (isCatch ? "Catch" : "Compensation") + ": " + handler.Name);
                // the label marks the edge onto the handler.
                var label = isCatch
                    ? "on exception" + (string.IsNullOrEmpty(handler.Property("ExceptionType")) ? string.Empty : " " + handler.Property("ExceptionType"))
                    : "on compensate";
                List<string> handlerTails;
                // An empty handler is drawn as one box labelled with its subgraph name, reached by
                // a dashed, labelled edge.
                if (handler.Children.Count == 0)
                {
                    var h = Node(handler, handlerGroup, MermaidShape.Box, handlerGroup);
                    mermaid.Edge(first, h, label, dashed: true);
                    handlerTails = [h];
                }
                else
                {
                    // Otherwise the handler body starts from the first body node with a dashed
                    // edge carrying the label, for example "on exception System.Exception".
                    handlerTails = SequenceWithLabel(handler.Children, first, label, handlerGroup, dashed: true);
                }
                // Catch tails join the scope's tails, so the flow after the scope also continues
                // from a caught exception; compensation tails are left open and lead nowhere.
                if (isCatch)
                    result.AddRange(handlerTails);
            }
            return result;
        }

        /// <summary>
        /// Parallel actions: each branch (a ParallelBranch or Task, or one other child shape) is a path;
        /// the branches meet at a join node.
        /// </summary>
        private List<string> Parallel(BizTalkOrchestrationShape shape, List<string> tails, string subgraph)
        {
            // The parallel node takes edges from every incoming tail; when collapsed, it alone
            // stands for all the branches.
            var id = Node(shape, "Parallel: " + shape.Name, MermaidShape.Subroutine, subgraph); Connect(tails, id, null);
            if (collapsed)
                return [id];
            var paths = new List<string>();
            foreach (var branch in shape.Children)
            {
                // A ParallelBranch or Task child is a branch whose children form the path,
                // labelled with the branch's name; any other child forms a one-shape path with no
                // label.
                var branchPath = branch.Type == ParallelBranchType || branch.Type == TaskType;
                paths.AddRange(branchPath
                    ? SequenceWithLabel(branch.Children, id, branch.Name, subgraph)
                    : SequenceWithLabel([branch], id, null, subgraph));
            }
            // When branches exist but every path ends in a Throw or Terminate, no join is drawn
            // and no tails are returned, so nothing follows the parallel.
            if (shape.Children.Count > 0 && paths.Count == 0)
                return paths;
            // The join is a second node for the same shape, kept distinct by the "join" suffix in
            // its key.
            var join = Node(shape, "Join: " + shape.Name, MermaidShape.Subroutine, subgraph, suffix: "join");
            // A parallel with no children connects straight from its own node to its join.
            Connect(paths.Count > 0 ? paths : [id], join, null);

            return [join];
        }

        /// <summary>
        /// A path-ending element: throw and terminate - the flow continues after neither of them.
        /// </summary>
        private static bool EndsThePath(string type) => type is "Throw" or "Terminate";

        /// <summary>
        /// Sequence whose first edge comes from the given node, carrying the given label, and dashed when asked.
        /// </summary>
        private List<string> SequenceWithLabel(IEnumerable<BizTalkOrchestrationShape> shapes, string from, string label,
            string subgraph, bool dashed = false)
        {
            // The single tail encodes the start node, the label (empty when null) and, when
            // dashed, a third part, for example "n3|repeat" or "n3|on compensate|dashed".
            var tails = new List<string>
            {
                from + "|" + (label ?? string.Empty) + (dashed ? "|dashed" : string.Empty)
            };

            return Sequence(shapes, tails, subgraph);
        }

        /// <summary>
        /// Connects the tails - "node|label|dashed", see <see cref="SequenceWithLabel" /> - to a node; a label
        /// given with a tail wins over the label handed in.
        /// </summary>
        public void Connect(IEnumerable<string> tails, string to, string label)
        {
            foreach (var tail in tails)
            {
                // Any third part makes the edge dashed, and an empty second part falls back to the
                // label passed in: tail "n5|exit" to n6 draws a solid edge labelled exit, while a
                // plain "n5" uses the passed label.
                var parts = tail.Split('|');
                mermaid.Edge(parts[0], to, parts.Length > 1 && parts[1].Length > 0 ? parts[1] : label, parts.Length > 2);
            }
        }

        /// <summary>
        /// A NEW node, keyed by a running number, the shape type and name.
        /// </summary>
        /// <param name="shape">.</param>
        /// <param name="label">.</param>
        /// <param name="mermaidShape">.</param>
        /// <param name="subgraph">the enclosing container, or null.</param>
        /// <param name="suffix">a role appended to the key, for a shape rendered more than once (the parallel join).</param>
        private string Node(BizTalkOrchestrationShape shape, string label, MermaidShape mermaidShape, string subgraph, string suffix = null)
        {
            // The counter is incremented before use, so the first key carries the number 1.
            counter++;
            return mermaid.Node(
                "shape:" + counter.ToString(System.Globalization.CultureInfo.InvariantCulture) + ":" + shape.Type + ":"
                + shape.Name + (suffix is null ? string.Empty : ":" + suffix), label, mermaidShape, subgraph);
        }

        private static string BranchLabel(BizTalkOrchestrationShape branch)
        {
            // A listen branch label adds the name of its first child, the shape it waits on:
            // branch "Timeout" whose first child is "Wait5Min" gives "Timeout (Wait5Min)".
            if (branch.Type == "ListenBranch")
            {
                var waiting = branch.Children.FirstOrDefault();
                return waiting is null ? branch.Name : branch.Name + " (" + waiting.Name + ")";
            }
            return branch.Name;
        }

        private static string Label(BizTalkOrchestrationShape shape)
        {
            var port = shape.Property("PortName");
            var operation = shape.Property("OperationName");
            // Port and operation combine into "Port.Operation", or just the port. Without a port
            // there is no reference at all, even when an operation is named.
            var reference = string.IsNullOrEmpty(port) ? null : port + (string.IsNullOrEmpty(operation) ? string.Empty : "." + operation);
            // A Construct lists its Transform and MessageAssignment children, as in "Construct:
            // Build (Transform Map1, Assign Set)". A Call or Exec shows its Invokee when present,
            // and unlisted types read "Type: Name".
            return shape.Type switch
            {
                "Receive" => (shape.Property("Activate") == "True" ? "Receive (activates)" : "Receive") + ": " + shape.Name + (reference is null ? string.Empty : " (" + reference + ")"),
                "Send" => "Send: " + shape.Name + (reference is null ? string.Empty : " (" + reference + ")"),
                "Construct" => "Construct: " + shape.Name + (shape.Children.Where(c => c.Type is "Transform" or "MessageAssignment")
                    .Select(c => (c.Type == "Transform" ? "Transform" : "Assign") + " " + c.Name).ToList() is { Count: > 0 } transforms ? " (" + string.Join(", ", transforms) + ")" : string.Empty),
                "Call" or "Exec" => (shape.Type == "Call" ? "Call" : "Start orchestration") + ": " + shape.Name + (string.IsNullOrEmpty(shape.Property("Invokee")) ? string.Empty : " (" + shape.Property("Invokee") + ")"),
                "VariableAssignment" => "Expression: " + shape.Name,
                "Delay" => "Delay: " + shape.Name,
                "Terminate" => "Terminate: " + shape.Name,
                "Throw" => "Throw: " + shape.Name + (string.IsNullOrEmpty(shape.Property("ExceptionName")) ? string.Empty : " (" + shape.Property("ExceptionName") + ")"),
                "Suspend" => "Suspend: " + shape.Name,
                "Compensate" => "Compensate: " + shape.Name,
                _ => shape.Type + ": " + shape.Name
            };
        }

        /// <summary>
        /// Unlisted types, such as Delay, Compensate and VariableAssignment, are drawn as boxes.
        /// </summary>
        private static MermaidShape ShapeOf(string type) => type switch
        {
            "Receive" or "Send" => MermaidShape.Parallelogram,
            "Construct" => MermaidShape.Hexagon,
            "Call" or "Exec" => MermaidShape.Subroutine,
            "Throw" or "Suspend" or "Terminate" => MermaidShape.Stadium,
            _ => MermaidShape.Box
        };
    }

    /// <summary>
    /// Shape types that are branches or handlers of their parent shape rather than segments of its flow.
    /// </summary>
    private static readonly HashSet<string> BranchTypes = new(StringComparer.Ordinal)
        { "DecisionBranch", "Task", "ParallelBranch", "ListenBranch", "Catch", "Compensation" };

    /// <summary>
    /// Operation shapes whose children are not drawn as flow elements.
    /// </summary>
    private static readonly HashSet<string> LeafTypes = new(StringComparer.Ordinal)
        { "Receive", "Send", "Construct", "Transform", "MessageAssignment", "VariableAssignment", "Call", "Exec", "Delay", "Terminate", "Throw", "Suspend", "Compensate" };

    /// <summary>
    /// The transaction type set on the owning shape for each transaction element type.
    /// </summary>
    private static readonly Dictionary<string, string> TransactionTypes = new(StringComparer.Ordinal)
    {
        ["AtomicTransaction"] = "Atomic",
        ["LongRunningTransaction"] = "LongRunning"
    };

    /// <summary>
    /// Element types with no place in a shape's flow: declarations, references and attributes.
    /// </summary>
    private static readonly HashSet<string> IgnoredTypes = new(StringComparer.Ordinal)
    {
        "MessageDeclaration", "VariableDeclaration", "CorrelationDeclaration", "CorrelationType", "CorrelationTypeRef", "CorrelationRef", "MessageRef", "MessagePartRef", "PortDeclaration", "PortType", "OperationDeclaration", "LogicalBindingAttribute", "PhysicalBindingAttribute", "DirectBindingAttribute", "DNFPredicate", "DNFPredicateCollection", "StatementRef", "Annotation", "Documentation", "RoleLinkDeclaration", "ServiceLinkDeclaration", "ServiceLinkType",
        "ParameterDeclaration", "Parameter", "TransactionAttribute", "ScopeAttribute", "ExceptionHandlerAttribute",
        "MultipartMessageType", "PartDeclaration", "PropertyRef", "PortTypeRef", "RoleDeclaration", "OperationType"
    };

    /// <summary>
    /// Design properties kept on a shape.
    /// </summary>
    private static readonly string[] KeptProperties =
        ["PortName", "OperationName", "MessageName", "Invokee", "ClassName", "ExceptionName", "ExceptionType",
            "Activate", "DelayType", "IsGhostBranch", "Type"];
}
