/*
 * Converts Mermaid C4 markup into a C4ImportModel in one forward pass over its lines, after a
 * pre-scan that learns whether any boundary exists and where the last top-level boundary closes.
 * Each non-blank, non-%% line is offered to a fixed chain of TryHandle methods, and the first
 * whose regex matches records an actor, container, boundary, relationship or directive. Lines that
 * nothing matches are checked for an unknown keyword. A boundary stack and a brace depth are
 * shared across the chain, so each element is tagged with its innermost open boundary and with a
 * position hint relative to the boundaries. After the loop, structural checks run and, except for
 * dynamic diagrams, relationships are passed through C4FlowFold.Expand.
 */
using System.Text.RegularExpressions;

using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Exception thrown when C4 Mermaid markup cannot be parsed due to malformed syntax or unsupported content.
/// Includes line number, column number, and offending token for correction.
/// </summary>
public class C4MermaidParseException : Exception
{
    /// <summary>
    /// Gets the 1-based line number where the parse error occurred, or null if not applicable.
    /// </summary>
    public int? LineNumber { get; }

    /// <summary>
    /// Gets the 1-based column number where the parse error occurred, or null if not applicable.
    /// </summary>
    public int? ColumnNumber { get; }

    /// <summary>
    /// Gets the token or text that triggered the parse error, or null if not applicable.
    /// </summary>
    public string? OffendingToken { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="C4MermaidParseException"/> class with a message only.
    /// </summary>
    /// <param name="message">The error message describing what went wrong.</param>
    public C4MermaidParseException(string message) : base(message) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="C4MermaidParseException"/> class with full parse context.
    /// </summary>
    /// <param name="message">The error message describing what went wrong.</param>
    /// <param name="lineNumber">The 1-based line number where the error occurred.</param>
    /// <param name="columnNumber">The 1-based column number where the error occurred.</param>
    /// <param name="offendingToken">The token or text that triggered the error.</param>
    public C4MermaidParseException(string message, int lineNumber, int columnNumber, string offendingToken)
        : base(message)
    {
        // Only this constructor fills the three location properties. The other two leave them
        // null, which is what the parser's empty-input and missing-diagram-type errors produce.
        LineNumber = lineNumber;
        ColumnNumber = columnNumber;
        OffendingToken = offendingToken;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="C4MermaidParseException"/> class with an inner exception.
    /// </summary>
    /// <param name="message">The error message describing what went wrong.</param>
    /// <param name="innerException">The exception that caused this parse error.</param>
    public C4MermaidParseException(string message, Exception innerException)
        : base(message, innerException) { }
}

/// <summary>
/// Pure static parser that converts a Mermaid C4 diagram source string into a structured <see cref="C4ImportModel"/>.
/// Uses regex-based line classification — no external dependencies. Throws <see cref="C4MermaidParseException"/> on malformed input.
/// </summary>
public static class C4MermaidParser
{
    // Compiled regex patterns for each C4 element type
    private static readonly Regex PersonRegex = new(
        @"^\s*Person(_Ext)?\s*\(\s*(\w+)\s*,\s*""([^""]*)""\s*(?:,\s*""([^""]*)"")?\s*\)",
        RegexOptions.Compiled);

    /// <summary>
    /// Every element pattern is anchored at line start and captures the keyword, a \w+ alias and
    /// quoted strings that cannot contain a double quote. The opening parenthesis must follow the
    /// keyword directly, so System does not match System_Ext( or System_Boundary(, and each keyword
    /// lands in exactly one pattern.
    /// </summary>
    private static readonly Regex SystemRegex = new(
        @"^\s*(System|SystemDb|SystemQueue)\s*\(\s*(\w+)\s*,\s*""([^""]*)""\s*(?:,\s*""([^""]*)"")?\s*\)",
        RegexOptions.Compiled);

    /// <summary>
    /// Groups are 1 keyword, 2 alias, 3 name and 4 the optional description, matching the layout of
    /// SystemRegex so both handlers read the same group numbers.
    /// </summary>
    private static readonly Regex SystemExtRegex = new(
        @"^\s*(System_Ext|SystemDb_Ext|SystemQueue_Ext)\s*\(\s*(\w+)\s*,\s*""([^""]*)""\s*(?:,\s*""([^""]*)"")?\s*\)",
        RegexOptions.Compiled);

    /// <summary>
    /// A boundary opener must end with an opening brace on the same line. Without it the line is
    /// not a boundary, and once a diagram type has been seen it falls through to the
    /// unknown-keyword check and throws.
    /// </summary>
    private static readonly Regex BoundaryRegex = new(
        @"^\s*(Container_Boundary|System_Boundary|Enterprise_Boundary|Boundary|Deployment_Node)\s*\(\s*(\w+)\s*,\s*""([^""]*)""\s*(?:,\s*""([^""]*)"")?\s*\)\s*\{",
        RegexOptions.Compiled);

    /// <summary>
    /// Groups are 1 keyword, 2 the _Ext suffix, 3 alias, 4 name, 5 technology and 6 description. A
    /// description is only recognised after a technology, so Container(api, "API", "C#", "Serves
    /// orders") fills both, while three strings give name and technology only.
    /// </summary>
    private static readonly Regex ContainerRegex = new(
        @"^\s*(Container_Instance|ContainerQueue|ComponentDb|ComponentQueue|ContainerDb|Component|Container)(_Ext)?\s*\(\s*(\w+)\s*,\s*""([^""]*)""\s*(?:,\s*""([^""]*)""\s*(?:,\s*""([^""]*)"")?)?\s*\)",
        RegexOptions.Compiled);

    /// <summary>
    /// Groups are 1 keyword, 2 source alias, 3 target alias, 4 label and 5 optional technology.
    /// Because a parenthesis must follow the keyword, the Rel alternative cannot swallow Rel_D and
    /// the longer keyword is captured.
    /// </summary>
    private static readonly Regex RelRegex = new(
        @"^\s*(Rel|Rel_D|Rel_U|Rel_L|Rel_R|Rel_Back|Rel_Neighbor|BiRel)\s*\(\s*(\w+)\s*,\s*(\w+)\s*,\s*""([^""]*)""\s*(?:,\s*""([^""]*)"")?\s*\)",
        RegexOptions.Compiled);

    /// <summary>
    /// Splits a leading sequence number from a dynamic-diagram label, for example "12. Load orders"
    /// gives 12 and "Load orders"; the space after the dot is optional.
    /// </summary>
    private static readonly Regex RelationshipOrderRegex = new(
        @"^\s*(\d+)\.\s*(.*)$",
        RegexOptions.Compiled);

    /// <summary>
    /// Case-sensitive lowercase title followed by whitespace and at least one character, so a bare
    /// "title" line is not a title.
    /// </summary>
    private static readonly Regex TitleRegex = new(
        @"^\s*title\s+(.+)$",
        RegexOptions.Compiled);

    /// <summary>
    /// The diagram keyword must be the whole trimmed line; any trailing text makes the line fail
    /// this pattern.
    /// </summary>
    private static readonly Regex DiagramTypeRegex = new(
        @"^\s*(C4Context|C4Container|C4Component|C4Deployment|C4Dynamic)\s*$",
        RegexOptions.Compiled);

    /// <summary>
    /// A closing brace counts only when it stands alone on its line; a brace sharing a line with
    /// other text is not counted by either the pre-scan or the main loop.
    /// </summary>
    private static readonly Regex ClosingBraceRegex = new(
        @"^\s*\}\s*$",
        RegexOptions.Compiled);

    /// <summary>
    /// The \b limits matches to the whole directive name, and no argument shape is checked, so any
    /// line starting with either name is accepted as a skipped directive.
    /// </summary>
    private static readonly Regex WarningDirectiveRegex = new(
        @"^\s*(UpdateLayoutConfig|UpdateElementStyle)\b",
        RegexOptions.Compiled);

    // Regex to detect dashed line style from $lineStyle="dashed" in UpdateRelStyle
    private static readonly Regex LineStyleDashedRegex = new(
        @"\$lineStyle\s*=\s*""?dashed""?",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    // Regex to extract target alias from UpdateRelStyle second argument (e.g., "$lineStyle" or "target, $lineStyle=...")
    private static readonly Regex UpdateRelStyleRegex = new(
        @"^\s*UpdateRelStyle\s*\(\s*(\w+)\s*,\s*(.+)\s*\)",
        RegexOptions.Compiled);

    // Regex to detect any unknown keyword at the start of a line (word followed by open paren)
    private static readonly Regex UnknownKeywordRegex = new(
        @"^\s*(\w+)\s*\(",
        RegexOptions.Compiled);

    /// <summary>
    /// Parses a Mermaid C4 diagram source string into a <see cref="C4ImportModel"/>.
    /// </summary>
    /// <param name="mermaidMarkup">The raw Mermaid markup containing a C4 diagram.</param>
    /// <returns>A fully populated <see cref="C4ImportModel"/> with actors, containers, boundaries, relationships, etc.</returns>
    /// <exception cref="C4MermaidParseException">Thrown when the markup is malformed or contains unknown elements.</exception>
    public static C4ImportModel Parse(string mermaidMarkup)
    {
        // Null, empty and whitespace-only input is rejected before any splitting, with no line
        // information.
        ValidateInput(mermaidMarkup);

        var model = new C4ImportModel();
        // "\r\n" is listed first so a CRLF ends one line rather than two, and None keeps blank
        // lines, so index plus one always equals the line number in the source text.
        var lines = mermaidMarkup.Split(["\r\n", "\n", "\r"], StringSplitOptions.None);

        // Pre-scan: determine if diagram has boundaries and find the last boundary's closing brace line
        var (hasBoundary, lastBoundaryCloseLine) = PreScanBoundaries(lines);

        // The stack and braceDepth move in step: a boundary opener pushes and increments, a lone
        // closing brace decrements and pops. The stack top is the innermost open boundary attached
        // to each element.
        var boundaryStack = new Stack<C4ImportBoundary>();
        // Gates both the unknown-keyword errors and the final check. Elements that appear before
        // the declaration are still recorded.
        var diagramTypeFound = false;
        var braceDepth = 0;

        // Handlers are tried in a fixed order and the first match wins. Because the title is tried
        // before elements, a line beginning "title " is always taken as the title whatever follows
        // it.
        for (var lineIndex = 0; lineIndex < lines.Length; lineIndex++)
        {
            var rawLine = lines[lineIndex];
            var line = rawLine.Trim();

            // Blank and %% comment lines are skipped, but lineIndex still advances, so line
            // numbers reported later stay aligned with the source.
            if (string.IsNullOrEmpty(line) || line.StartsWith("%%"))
            {
                continue;
            }

            var lineNumber = lineIndex + 1; // 1-based

            // A later declaration overwrites DiagramType. Relationship handling reads the type
            // current at its own line, so a Rel placed before C4Dynamic gets no RelOrder.
            if (TryHandleDiagramType(line, model))
            {
                diagramTypeFound = true;
            }
            else if (TryHandleTitle(line, model))
            {
                // Title recorded
            }
            else if (TryHandlePerson(line, model, hasBoundary, braceDepth, lineIndex, lastBoundaryCloseLine, boundaryStack))
            {
                // Person/Person_Ext
            }
            else if (TryHandleSystemExt(line, model, hasBoundary, braceDepth, lineIndex, lastBoundaryCloseLine, boundaryStack))
            {
                // System_Ext, SystemDb_Ext, SystemQueue_Ext
            }
            else if (TryHandleSystem(line, model, hasBoundary, braceDepth, lineIndex, lastBoundaryCloseLine, boundaryStack))
            {
                // System, SystemDb, SystemQueue
            }
            else if (TryHandleBoundary(line, model, boundaryStack, ref braceDepth))
            {
                // Boundary openers (Container_Boundary, System_Boundary, etc.)
            }
            else if (TryHandleClosingBrace(line, rawLine, lineNumber, boundaryStack, ref braceDepth))
            {
                // Boundary closing brace
            }
            else if (TryHandleContainer(line, model, boundaryStack))
            {
                // Container/Component/_Ext variants
            }
            else if (TryHandleRelationship(line, model))
            {
                // Rel/Rel_D/.../BiRel
            }
            else if (TryHandleUpdateRelStyle(line, model))
            {
                // UpdateRelStyle (dashed lines or skipped style)
            }
            else if (TryHandleWarningDirective(line, model))
            {
                // UpdateLayoutConfig, UpdateElementStyle
            }
            else
            {
                // Reached only when no handler matched the line.
                ValidateUnknownKeyword(diagramTypeFound, line, rawLine, lineNumber);
            }
        }

        // Runs after the loop, so a missing diagram type or an unclosed boundary is reported only
        // once all lines have been read.
        ValidatePostParse(diagramTypeFound, braceDepth, lines.Length);

        // Fold flow relationships for all diagram types except dynamic diagrams.
        if (model.DiagramType != C4DiagramType.C4Dynamic)
        {
            // Dynamic diagrams are excluded so their numbered steps stay exactly as parsed. For
            // the others the existing list is emptied and refilled with the result rather than
            // replaced.
            var collapsed = C4FlowFold.Expand(model.Relationships);
            model.Relationships.Clear();
            model.Relationships.AddRange(collapsed);
        }

        return model;
    }

    /// <summary>
    /// Validates that the input string is not null, empty, or whitespace-only.
    /// </summary>
    /// <param name="mermaidMarkup">The input to validate.</param>
    /// <exception cref="C4MermaidParseException">Thrown when input is null, empty, or whitespace-only.</exception>
    private static void ValidateInput(string? mermaidMarkup)
    {
        if (string.IsNullOrWhiteSpace(mermaidMarkup))
        {
            throw new C4MermaidParseException(
                "Mermaid markup is empty or contains only whitespace. Expected a C4 diagram starting with C4Context, C4Container, C4Component, C4Deployment, or C4Dynamic.");
        }
    }

    /// <summary>
    /// Pre-scan that detects whether the diagram has boundary elements and finds the last boundary's closing brace line.
    /// </summary>
    /// <param name="lines">All lines of the Mermaid markup.</param>
    /// <returns>A tuple of (hasBoundary, lastBoundaryCloseLine) where lastBoundaryCloseLine is -1 if no boundaries exist.</returns>
    private static (bool hasBoundary, int lastBoundaryCloseLine) PreScanBoundaries(string[] lines)
    {
        var hasBoundary = false;
        var lastBoundaryCloseLine = -1;
        var scanDepth = 0;

        // Uses the same boundary and closing-brace patterns as the main loop, so both count depth
        // the same way. A closing brace at depth 0 is ignored here and left for the main loop to
        // reject.
        for (var i = 0; i < lines.Length; i++)
        {
            var trimmed = lines[i].Trim();

            if (BoundaryRegex.IsMatch(trimmed))
            {
                hasBoundary = true;
                scanDepth++;
            }
            else if (ClosingBraceRegex.IsMatch(trimmed) && scanDepth > 0)
            {
                scanDepth--;

                // Only a brace that brings depth back to 0 is recorded, so the last write is the
                // close of the last top-level boundary. With top-level boundaries spanning indices
                // 3–8 and 10–15 and a nested one inside, the result is 15.
                if (scanDepth == 0)
                {
                    lastBoundaryCloseLine = i;
                }
            }
        }

        return (hasBoundary, lastBoundaryCloseLine);
    }

    /// <summary>
    /// Attempts to parse the diagram type declaration (C4Context, C4Container, C4Component, C4Deployment, C4Dynamic).
    /// </summary>
    /// <param name="line">The trimmed line to check.</param>
    /// <param name="model">The model instance to populate.</param>
    /// <returns>True if the line was a diagram type declaration; otherwise, false.</returns>
    private static bool TryHandleDiagramType(string line, C4ImportModel model)
    {
        var match = DiagramTypeRegex.Match(line);

        if (!match.Success)
        {
            return false;
        }

        // The regex admits only the five keywords, and each one maps to its same-named enum value.
        model.DiagramType = match.Groups[1].Value switch
        {
            "C4Context" => C4DiagramType.C4Context,
            "C4Container" => C4DiagramType.C4Container,
            "C4Component" => C4DiagramType.C4Component,
            "C4Deployment" => C4DiagramType.C4Deployment,
            "C4Dynamic" => C4DiagramType.C4Dynamic,
            _ => C4DiagramType.C4Container
        };

        return true;
    }

    /// <summary>
    /// Attempts to parse a title declaration (e.g., title Gallerel Platform Overview).
    /// </summary>
    /// <param name="line">The trimmed line to check.</param>
    /// <param name="model">The model instance to populate.</param>
    /// <returns>True if the line was a title declaration; otherwise, false.</returns>
    private static bool TryHandleTitle(string line, C4ImportModel model)
    {
        var match = TitleRegex.Match(line);

        if (!match.Success)
        {
            return false;
        }

        // The captured text is trimmed again so trailing spaces after the title are dropped.
        model.DiagramTitle = match.Groups[1].Value.Trim();
        return true;
    }

    /// <summary>
    /// Attempts to parse Person or Person_Ext element definitions.
    /// </summary>
    /// <param name="line">The trimmed line to check.</param>
    /// <param name="model">The model instance to populate.</param>
    /// <param name="hasBoundary">Whether the diagram has any boundary blocks.</param>
    /// <param name="braceDepth">Current open brace count.</param>
    /// <param name="lineIndex">Current line index.</param>
    /// <param name="lastBoundaryCloseLine">Line index of last boundary close brace.</param>
    /// <param name="boundaryStack">Current boundary nesting stack.</param>
    /// <returns>True if the line was a Person declaration; otherwise, false.</returns>
    private static bool TryHandlePerson(
        string line,
        C4ImportModel model,
        bool hasBoundary,
        int braceDepth,
        int lineIndex,
        int lastBoundaryCloseLine,
        Stack<C4ImportBoundary> boundaryStack)
    {
        var match = PersonRegex.Match(line);

        if (!match.Success)
        {
            return false;
        }

        // Groups[1] is the optional _Ext suffix. An absent description gives an empty string,
        // since a failed group's Value is empty, unlike boundaries, which store null. Actors only
        // record BoundaryAlias and are not added to the boundary's Children.
        model.Actors.Add(new C4ImportActor
        {
            Alias = match.Groups[2].Value,
            Name = match.Groups[3].Value,
            Description = match.Groups[4].Value,
            ActorKind = match.Groups[1].Success ? C4ImportActorKind.ExternalPerson : C4ImportActorKind.Person,
            PositionHint = DeducePositionHint(hasBoundary, braceDepth, lineIndex, lastBoundaryCloseLine),
            BoundaryAlias = boundaryStack.Count > 0 ? boundaryStack.Peek().Alias : null
        });

        return true;
    }

    /// <summary>
    /// Attempts to parse System_Ext, SystemDb_Ext, or SystemQueue_Ext element definitions.
    /// </summary>
    /// <param name="line">The trimmed line to check.</param>
    /// <param name="model">The model instance to populate.</param>
    /// <param name="hasBoundary">Whether the diagram has any boundary blocks.</param>
    /// <param name="braceDepth">Current open brace count.</param>
    /// <param name="lineIndex">Current line index.</param>
    /// <param name="lastBoundaryCloseLine">Line index of last boundary close brace.</param>
    /// <param name="boundaryStack">Current boundary nesting stack.</param>
    /// <returns>True if the line was an external system declaration; otherwise, false.</returns>
    private static bool TryHandleSystemExt(
        string line,
        C4ImportModel model,
        bool hasBoundary,
        int braceDepth,
        int lineIndex,
        int lastBoundaryCloseLine,
        Stack<C4ImportBoundary> boundaryStack)
    {
        var match = SystemExtRegex.Match(line);

        if (!match.Success)
        {
            return false;
        }

        // Anything other than the Db and Queue variants, namely System_Ext, maps to
        // ExternalSystem.
        var actorKind = match.Groups[1].Value switch
        {
            "SystemDb_Ext" => C4ImportActorKind.ExternalSystemDb,
            "SystemQueue_Ext" => C4ImportActorKind.ExternalSystemQueue,
            _ => C4ImportActorKind.ExternalSystem
        };

        model.Actors.Add(new C4ImportActor
        {
            Alias = match.Groups[2].Value,
            Name = match.Groups[3].Value,
            Description = match.Groups[4].Value,
            ActorKind = actorKind,
            PositionHint = DeducePositionHint(hasBoundary, braceDepth, lineIndex, lastBoundaryCloseLine),
            BoundaryAlias = boundaryStack.Count > 0 ? boundaryStack.Peek().Alias : null
        });

        return true;
    }

    /// <summary>
    /// Attempts to parse System, SystemDb, or SystemQueue element definitions.
    /// </summary>
    /// <param name="line">The trimmed line to check.</param>
    /// <param name="model">The model instance to populate.</param>
    /// <param name="hasBoundary">Whether the diagram has any boundary blocks.</param>
    /// <param name="braceDepth">Current open brace count.</param>
    /// <param name="lineIndex">Current line index.</param>
    /// <param name="lastBoundaryCloseLine">Line index of last boundary close brace.</param>
    /// <param name="boundaryStack">Current boundary nesting stack.</param>
    /// <returns>True if the line was an internal system declaration; otherwise, false.</returns>
    private static bool TryHandleSystem(
        string line,
        C4ImportModel model,
        bool hasBoundary,
        int braceDepth,
        int lineIndex,
        int lastBoundaryCloseLine,
        Stack<C4ImportBoundary> boundaryStack)
    {
        var match = SystemRegex.Match(line);

        if (!match.Success)
        {
            return false;
        }

        // Anything other than SystemDb and SystemQueue, namely plain System, maps to System.
        var actorKind = match.Groups[1].Value switch
        {
            "SystemDb" => C4ImportActorKind.SystemDb,
            "SystemQueue" => C4ImportActorKind.SystemQueue,
            _ => C4ImportActorKind.System
        };

        model.Actors.Add(new C4ImportActor
        {
            Alias = match.Groups[2].Value,
            Name = match.Groups[3].Value,
            Description = match.Groups[4].Value,
            ActorKind = actorKind,
            PositionHint = DeducePositionHint(hasBoundary, braceDepth, lineIndex, lastBoundaryCloseLine),
            BoundaryAlias = boundaryStack.Count > 0 ? boundaryStack.Peek().Alias : null
        });

        return true;
    }

    /// <summary>
    /// Attempts to parse boundary opener lines (Container_Boundary, System_Boundary, Enterprise_Boundary, Boundary, Deployment_Node).
    /// </summary>
    /// <param name="line">The trimmed line to check.</param>
    /// <param name="model">The model instance to populate.</param>
    /// <param name="boundaryStack">Current boundary nesting stack.</param>
    /// <param name="braceDepth">Current open brace count (incremented on match).</param>
    /// <returns>True if the line was a boundary opener; otherwise, false.</returns>
    private static bool TryHandleBoundary(
        string line,
        C4ImportModel model,
        Stack<C4ImportBoundary> boundaryStack,
        ref int braceDepth)
    {
        var match = BoundaryRegex.Match(line);

        if (!match.Success)
        {
            return false;
        }

        // ParentAlias is read from the stack before this boundary is pushed, so it names the
        // enclosing boundary, or null at top level.
        var boundary = new C4ImportBoundary
        {
            Alias = match.Groups[2].Value,
            Name = match.Groups[3].Value,
            Description = match.Groups[4].Success ? match.Groups[4].Value : null,
            BoundaryType = match.Groups[1].Value switch
            {
                "Container_Boundary" => C4BoundaryType.ContainerBoundary,
                "System_Boundary" => C4BoundaryType.SystemBoundary,
                "Enterprise_Boundary" => C4BoundaryType.EnterpriseBoundary,
                "Boundary" => C4BoundaryType.Boundary,
                "Deployment_Node" => C4BoundaryType.DeploymentNode,
                _ => C4BoundaryType.Unknown
            },
            ParentAlias = boundaryStack.Count > 0 ? boundaryStack.Peek().Alias : null
        };

        model.Boundaries.Add(boundary);
        boundaryStack.Push(boundary);
        // Must stay paired with the push above, because the closing-brace handler decrements and
        // pops together and the end-of-input check reads only the depth.
        braceDepth++;

        return true;
    }

    /// <summary>
    /// Attempts to parse a boundary closing brace and pops the boundary stack.
    /// </summary>
    /// <param name="line">The trimmed line to check.</param>
    /// <param name="rawLine">The raw line (for column calculation).</param>
    /// <param name="lineNumber">The 1-based line number.</param>
    /// <param name="boundaryStack">Current boundary nesting stack.</param>
    /// <param name="braceDepth">Current open brace count (decremented).</param>
    /// <returns>True if the line was a closing brace; otherwise, false.</returns>
    private static bool TryHandleClosingBrace(
        string line,
        string rawLine,
        int lineNumber,
        Stack<C4ImportBoundary> boundaryStack,
        ref int braceDepth)
    {
        if (!ClosingBraceRegex.IsMatch(line))
        {
            return false;
        }

        // Decrementing first means a result of -1 identifies a brace with no open boundary. For
        // the raw line "  }" the column is IndexOf 2 plus one, giving 3.
        braceDepth--;

        if (braceDepth < 0)
        {
            var col = rawLine.IndexOf('}') + 1;
            throw new C4MermaidParseException(
                "Unexpected closing brace '}' without a matching opening boundary",
                lineNumber, col, "}");
        }

        // Keeps the stack top equal to the boundary that this brace closes.
        if (boundaryStack.Count > 0)
        {
            boundaryStack.Pop();
        }

        return true;
    }

    /// <summary>
    /// Attempts to parse Container/Component/Database/Queue element definitions.
    /// </summary>
    /// <param name="line">The trimmed line to check.</param>
    /// <param name="model">The model instance to populate.</param>
    /// <param name="boundaryStack">Current boundary nesting stack.</param>
    /// <returns>True if the line was a container declaration; otherwise, false.</returns>
    private static bool TryHandleContainer(string line, C4ImportModel model, Stack<C4ImportBoundary> boundaryStack)
    {
        var match = ContainerRegex.Match(line);

        if (!match.Success)
        {
            return false;
        }

        var elementType = match.Groups[1].Value;
        var isExt = match.Groups[2].Success;
        // Maps the keyword and the presence of the _Ext suffix to one of fourteen element kinds.
        var kind = (elementType, isExt) switch
        {
            ("Container", false) => C4ElementKind.Container,
            ("Container", true) => C4ElementKind.ContainerExt,
            ("ContainerDb", false) => C4ElementKind.ContainerDb,
            ("ContainerDb", true) => C4ElementKind.ContainerDbExt,
            ("ContainerQueue", false) => C4ElementKind.ContainerQueue,
            ("ContainerQueue", true) => C4ElementKind.ContainerQueueExt,
            ("Component", false) => C4ElementKind.Component,
            ("Component", true) => C4ElementKind.ComponentExt,
            ("ComponentDb", false) => C4ElementKind.ComponentDb,
            ("ComponentDb", true) => C4ElementKind.ComponentDbExt,
            ("ComponentQueue", false) => C4ElementKind.ComponentQueue,
            ("ComponentQueue", true) => C4ElementKind.ComponentQueueExt,
            ("Container_Instance", false) => C4ElementKind.ContainerInstance,
            ("Container_Instance", true) => C4ElementKind.ContainerInstanceExt,
            _ => C4ElementKind.Container
        };

        // Technology and description become empty strings when they are absent from the markup.
        var container = new C4ImportContainer
        {
            Alias = match.Groups[3].Value,
            Name = match.Groups[4].Value,
            Technology = match.Groups[5].Value,
            Description = match.Groups[6].Value,
            BoundaryAlias = boundaryStack.Count > 0 ? boundaryStack.Peek().Alias : null,
            C4ElementKind = kind
        };

        model.Containers.Add(container);

        // Also add container to its parent boundary's children
        if (boundaryStack.Count > 0)
        {
            // Unlike actors, containers are also appended to the innermost open boundary's
            // Children, so that boundary owns them in the model.
            boundaryStack.Peek().Children.Add(container);
        }

        return true;
    }

    /// <summary>
    /// Attempts to parse relationship lines (Rel, Rel_D, Rel_U, Rel_L, Rel_R, Rel_Back, Rel_Neighbor, BiRel).
    /// </summary>
    /// <param name="line">The trimmed line to check.</param>
    /// <param name="model">The model instance to populate.</param>
    /// <returns>True if the line was a relationship declaration; otherwise, false.</returns>
    private static bool TryHandleRelationship(string line, C4ImportModel model)
    {
        var match = RelRegex.Match(line);

        if (!match.Success)
        {
            return false;
        }

        var relType = match.Groups[1].Value;
        var label = match.Groups[4].Value;
        // Stays null except in a dynamic diagram whose label starts with a number and a dot.
        int? relOrder = null;

        // For Dynamic diagrams, extract inline sequence numbers from the label (e.g. "1. Get data")
        if (model.DiagramType == C4DiagramType.C4Dynamic)
        {
            var orderMatch = RelationshipOrderRegex.Match(label);
            // TryParse rejects a number too large for int, such as "99999999999. Step", leaving
            // the label whole and RelOrder null.
            if (orderMatch.Success && int.TryParse(orderMatch.Groups[1].Value, out var parsedOrder))
            {
                relOrder = parsedOrder;
                label = orderMatch.Groups[2].Value;
            }
        }

        // BiRel sets IsBidirectional and keeps the Default direction, and plain Rel also maps to
        // Default.
        model.Relationships.Add(new C4ImportRelationship
        {
            SourceAlias = match.Groups[2].Value,
            TargetAlias = match.Groups[3].Value,
            Label = label,
            Technology = match.Groups[5].Value,
            IsBidirectional = relType == "BiRel",
            Direction = relType switch
            {
                "Rel_D" => C4RelationshipDirection.Down,
                "Rel_U" => C4RelationshipDirection.Up,
                "Rel_L" => C4RelationshipDirection.Left,
                "Rel_R" => C4RelationshipDirection.Right,
                "Rel_Back" => C4RelationshipDirection.Back,
                "Rel_Neighbor" => C4RelationshipDirection.Neighbor,
                _ => C4RelationshipDirection.Default
            },
            RelOrder = relOrder
        });

        return true;
    }

    /// <summary>
    /// Attempts to parse UpdateRelStyle directives and marks targeted relationships as dashed if applicable.
    /// </summary>
    /// <param name="line">The trimmed line to check.</param>
    /// <param name="model">The model instance to populate.</param>
    /// <returns>True if the line was an UpdateRelStyle directive; otherwise, false.</returns>
    private static bool TryHandleUpdateRelStyle(string line, C4ImportModel model)
    {
        var match = UpdateRelStyleRegex.Match(line);

        if (!match.Success)
        {
            return false;
        }

        var sourceAlias = match.Groups[1].Value;
        var args = match.Groups[2].Value;

        if (LineStyleDashedRegex.IsMatch(args))
        {
            // For UpdateRelStyle(a, b, $lineStyle="dashed"), args is "b, $lineStyle=\"dashed\""
            // and the target is b. For UpdateRelStyle(a, $lineStyle="dashed"), the first argument
            // starts with $, so the target is null.
            var firstArg = args.Split(',')[0].Trim();
            var targetAlias = firstArg.StartsWith('$') ? null : firstArg;
            // Only relationships from earlier lines exist yet, so a style placed above its Rel
            // finds nothing. The first relationship from the source with a matching target is
            // marked, or else the first from that source at all.
            var rel = model.Relationships.FirstOrDefault(
                          r => r.SourceAlias == sourceAlias && (targetAlias == null || r.TargetAlias == targetAlias))
                      ?? model.Relationships.FirstOrDefault(r => r.SourceAlias == sourceAlias);
            if (rel is not null)
            {
                rel.IsDashed = true;
            }
        }
        else
        {
            // Styles other than dashed lines are counted and reported as warnings, but not
            // applied.
            model.SkippedStyleDirectiveCount++;
            model.Warnings.Add($"Unknown directive skipped: {line}");
        }

        return true;
    }

    /// <summary>
    /// Attempts to parse warning directives (UpdateLayoutConfig, UpdateElementStyle).
    /// </summary>
    /// <param name="line">The trimmed line to check.</param>
    /// <param name="model">The model instance to populate.</param>
    /// <returns>True if the line was a warning directive; otherwise, false.</returns>
    private static bool TryHandleWarningDirective(string line, C4ImportModel model)
    {
        var match = WarningDirectiveRegex.Match(line);

        if (!match.Success)
        {
            return false;
        }

        // Only UpdateElementStyle raises the skipped-style count; UpdateLayoutConfig produces just
        // the warning.
        if (match.Groups[1].Value == "UpdateElementStyle")
        {
            model.SkippedStyleDirectiveCount++;
        }

        model.Warnings.Add($"Unknown directive skipped: {line}");

        return true;
    }

    /// <summary>
    /// Validates that an unrecognized line after the diagram type declaration is not an unknown keyword.
    /// </summary>
    /// <param name="diagramTypeFound">Whether a diagram type was found yet.</param>
    /// <param name="line">The trimmed line.</param>
    /// <param name="rawLine">The raw line.</param>
    /// <param name="lineNumber">The 1-based line number.</param>
    /// <exception cref="C4MermaidParseException">Thrown if an unknown keyword is found after the diagram type.</exception>
    private static void ValidateUnknownKeyword(bool diagramTypeFound, string line, string rawLine, int lineNumber)
    {
        // Before the diagram type is declared, unmatched lines are ignored without error.
        if (!diagramTypeFound)
        {
            return;
        }

        // Only lines shaped like a word followed by an opening parenthesis are errors. Free text
        // without a parenthesis passes silently even after the declaration.
        var unknownMatch = UnknownKeywordRegex.Match(line);

        if (unknownMatch.Success)
        {
            var keyword = unknownMatch.Groups[1].Value;
            // The column comes from the untrimmed line, so for "  Foo(x)" it is 3.
            var col = rawLine.IndexOf(keyword, StringComparison.Ordinal) + 1;
            throw new C4MermaidParseException(
                $"Unknown keyword \"{keyword}\"",
                lineNumber, col, keyword);
        }
    }

    /// <summary>
    /// Validates the parsing state after processing all lines (diagram type found, balanced braces).
    /// </summary>
    /// <param name="diagramTypeFound">Whether a diagram type was found.</param>
    /// <param name="braceDepth">Final open brace count.</param>
    /// <param name="totalLines">Total number of lines in the input.</param>
    /// <exception cref="C4MermaidParseException">Thrown if diagram type missing or braces unbalanced.</exception>
    private static void ValidatePostParse(bool diagramTypeFound, int braceDepth, int totalLines)
    {
        if (!diagramTypeFound)
        {
            // Raised without location, since there is no single line to point at.
            throw new C4MermaidParseException(
                "No valid C4 diagram type found. Expected the markup to contain C4Context, C4Container, C4Component, C4Deployment, or C4Dynamic as a diagram type declaration.");
        }

        if (braceDepth > 0)
        {
            // Reports the last line, column 1. For example, three opened boundaries and one close
            // leave depth 2, and the message asks for 2 closing braces.
            throw new C4MermaidParseException(
                $"Unclosed boundary block — expected {braceDepth} closing brace(s) '}}' but reached end of input",
                totalLines, 1, "{");
        }
    }

    /// <summary>
    /// Deduces whether an element belongs to Above, Inside, or Below the topmost boundary.
    /// </summary>
    /// <param name="hasBoundary">Whether the diagram has any boundary blocks.</param>
    /// <param name="currentBraceDepth">Current open brace count.</param>
    /// <param name="currentLineIndex">Current line index (0-based).</param>
    /// <param name="lastBoundaryCloseLine">Line index of the last top-level boundary's closing brace (0-based, -1 if none).</param>
    /// <returns>Position hint: 0 inside, 1 above, 2 below the topmost boundary.</returns>
    private static int DeducePositionHint(bool hasBoundary, int currentBraceDepth, int currentLineIndex, int lastBoundaryCloseLine)
    {
        // Returns 0 inside a boundary, 1 above and 2 below. With no boundaries anywhere, every
        // element is 0.
        if (!hasBoundary)
        {
            return 0;
        }

        // Any open boundary, at any nesting level, counts as inside.
        if (currentBraceDepth > 0)
        {
            return 0;
        }

        // With the last top-level close at index 15, an element at index 20 is below (2), while
        // one at index 9, between two top-level boundaries, falls through to above (1).
        if (lastBoundaryCloseLine >= 0 && currentLineIndex > lastBoundaryCloseLine)
        {
            return 2;
        }

        return 1;
    }
}
