/*
 * Parses Mermaid C4 text line by line into a C4ImportModel holding the diagram type, title,
 * actors, boundaries, containers, relationships and warnings. Parse first rejects blank input,
 * then pre-scans every line to learn whether any boundary block exists and where the last
 * top-level one closes. It then walks the trimmed lines, and the first handler whose pattern
 * matches consumes the line. A boundary stack, a brace-depth counter and a diagram-type flag are
 * shared across the loop. Afterwards ValidatePostParse checks that a type was declared and every
 * brace closed, and errors carry line and column where known.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Parses Mermaid C4 markup text into a structured <see cref="C4ImportModel"/>.
/// Pure read-only text analysis with no side effects, no database access, and no file I/O.
/// </summary>
public static class C4MermaidParser
{
    // ---------------------------------------------------------------
    // Compiled regex patterns
    // ---------------------------------------------------------------

    private static readonly Regex PersonRegex = new(
        @"^\s*Person(_Ext)?\s*\(\s*(\w+)\s*,\s*""([^""]*)""(?:\s*,\s*""([^""]*)"")?\s*\)",
        RegexOptions.Compiled);

    /// <summary>
    /// The keyword must be followed directly by optional spaces and "(", so "System_Ext(" and
    /// "System_Boundary(" fail here. Group 2 is the word-character alias, group 3 the quoted name
    /// and group 4 the optional quoted description. Quoted arguments cannot contain a double quote.
    /// </summary>
    private static readonly Regex SystemRegex = new(
        @"^\s*(System|SystemDb|SystemQueue)\s*\(\s*(\w+)\s*,\s*""([^""]*)""(?:\s*,\s*""([^""]*)"")?\s*\)",
        RegexOptions.Compiled);

    /// <summary>
    /// External variant with the same groups as SystemRegex. It is tried before that pattern, but
    /// the two never match the same line.
    /// </summary>
    private static readonly Regex SystemExtRegex = new(
        @"^\s*(System_Ext|SystemDb_Ext|SystemQueue_Ext)\s*\(\s*(\w+)\s*,\s*""([^""]*)""(?:\s*,\s*""([^""]*)"")?\s*\)",
        RegexOptions.Compiled);

    /// <summary>
    /// Needs the opening "{" on the same line as the call. A boundary whose brace sits on the next
    /// line does not match here or in the pre-scan.
    /// </summary>
    private static readonly Regex BoundaryRegex = new(
        @"^\s*(Container_Boundary|System_Boundary|Enterprise_Boundary|Boundary|Deployment_Node)\s*\(\s*(\w+)\s*,\s*""([^""]*)""(?:\s*,\s*""([^""]*)"")?\s*\)\s*\{",
        RegexOptions.Compiled);

    /// <summary>
    /// Group 2 captures an optional "_Ext" suffix, group 3 the alias, 4 the name and 5 the
    /// technology. Group 6 is the description, which is only captured when a technology argument is
    /// also present.
    /// </summary>
    private static readonly Regex ContainerRegex = new(
        @"^\s*(Container_Instance|ContainerQueue|ComponentDb|ComponentQueue|ContainerDb|Component|Container)(_Ext)?\s*\(\s*(\w+)\s*,\s*""([^""]*)""(?:\s*,\s*""([^""]*)""(?:\s*,\s*""([^""]*)"")?)?\s*\)",
        RegexOptions.Compiled);

    /// <summary>
    /// Both aliases are bare word tokens, then a quoted label and an optional quoted technology.
    /// "Rel" also matches the start of "Rel_D" but then fails on "_", so regex backtracking picks
    /// the longer alternative.
    /// </summary>
    private static readonly Regex RelRegex = new(
        // C4 Mermaid: Rel(from, to, label, techOrDescription?) — from is FIRST argument.
        @"^\s*(Rel|Rel_D|Rel_U|Rel_L|Rel_R|Rel_Back|Rel_Neighbor|BiRel)\s*\(\s*(\w+)\s*,\s*(\w+)\s*,\s*""([^""]*)""(?:\s*,\s*""([^""]*)"")?\s*\)",
        RegexOptions.Compiled);

    /// <summary>
    /// For a label "3. Reads data", group 1 is "3" and group 2 is "Reads data". Without the dot
    /// after the digits there is no match.
    /// </summary>
    private static readonly Regex RelationshipOrderRegex = new(
        // Mermaid relationship numbering: 1. label text
        @"^\s*(\d+)\.\s*(.*)$",
        RegexOptions.Compiled);

    /// <summary>
    /// Needs at least one whitespace after "title", so a bare "title" line is not a title. Having
    /// no "(", it is later skipped silently.
    /// </summary>
    private static readonly Regex TitleRegex = new(
        @"^\s*title\s+(.+)$",
        RegexOptions.Compiled);

    /// <summary>
    /// Anchored at both ends, so trailing text such as "C4Context x" is not a declaration.
    /// </summary>
    private static readonly Regex DiagramTypeRegex = new(
        @"^\s*(C4Context|C4Container|C4Component|C4Deployment|C4Dynamic)\s*$",
        RegexOptions.Compiled);

    /// <summary>
    /// Only a line holding nothing but "}" counts as a closing brace.
    /// </summary>
    private static readonly Regex ClosingBraceRegex = new(
        @"^\s*\}\s*$",
        RegexOptions.Compiled);

    /// <summary>
    /// The word boundary keeps longer identifiers that begin with these names from matching.
    /// UpdateRelStyle has its own pattern.
    /// </summary>
    private static readonly Regex WarningDirectiveRegex = new(
        @"^\s*(UpdateLayoutConfig|UpdateElementStyle)\b",
        RegexOptions.Compiled);

    /// <summary>
    /// Accepts the value with or without quotes, in any letter case.
    /// </summary>
    private static readonly Regex LineStyleDashedRegex = new(
        @"\$lineStyle\s*=\s*""?dashed""?",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Group 1 is the first argument (source alias). Group 2 greedily takes the rest up to the last
    /// ")".
    /// </summary>
    private static readonly Regex UpdateRelStyleRegex = new(
        @"^\s*UpdateRelStyle\s*\(\s*(\w+)\s*,\s*(.+)\s*\)",
        RegexOptions.Compiled);

    /// <summary>
    /// Catch-all for any identifier followed by "(". It is used only after every known handler has
    /// declined the line.
    /// </summary>
    private static readonly Regex UnknownKeywordRegex = new(
        @"^\s*(\w+)\s*\(",
        RegexOptions.Compiled);

    /// <summary>
    /// Parses Mermaid C4 markup text into a <see cref="C4ImportModel"/>.
    /// </summary>
    /// <param name="mermaidMarkup">The raw Mermaid text, including the C4 diagram type declaration.</param>
    /// <returns>A populated <see cref="C4ImportModel"/>.</returns>
    /// <exception cref="C4MermaidParseException">Thrown when the markup is invalid or unparseable.</exception>
    public static C4ImportModel Parse(string mermaidMarkup)
    {
        // Null, empty or whitespace-only input throws here, before any splitting.
        ValidateInput(mermaidMarkup);

        var model = new C4ImportModel();
        // "\r\n" is listed first so a CRLF pair is taken as one break. This keeps array indices
        // aligned with editor lines, and index i maps to line number i + 1.
        var lines = mermaidMarkup.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);

        // Pre-scan for boundaries to determine PositionHint semantics
        var (hasBoundary, lastBoundaryCloseLine) = PreScanBoundaries(lines);

        // Innermost open boundary is on top. Persons, systems and containers read it to set their
        // BoundaryAlias.
        var boundaryStack = new Stack<C4ImportBoundary>();
        // Until a type declaration is seen, unknown call-like lines are skipped instead of
        // rejected.
        var diagramTypeFound = false;
        // Raised only by boundary openers and lowered by lone "}" lines. A negative value throws,
        // and a value above zero at the end throws.
        var braceDepth = 0;

        for (var i = 0; i < lines.Length; i++)
        {
            var rawLine = lines[i];
            // The trimmed text is matched against the patterns, while rawLine is kept so error
            // columns count leading whitespace.
            var line = rawLine.Trim();

            // Skip empty lines and comments
            if (string.IsNullOrEmpty(line) || line.StartsWith("%%"))
                continue;

            var lineNumber = i + 1; // 1-based

            // Try each parser method — order matters (more specific patterns first)

            if (TryHandleDiagramType(line, model))
            {
                // A later declaration overwrites the type, and only relationships parsed after a
                // C4Dynamic declaration get their order prefix stripped.
                diagramTypeFound = true;
                continue;
            }

            if (TryHandleTitle(line, model))
                continue;

            // Persons and systems get a position hint from the pre-scan results; containers and
            // boundaries do not.
            if (TryHandlePerson(line, model, hasBoundary, braceDepth, i, lastBoundaryCloseLine, boundaryStack))
                continue;

            if (TryHandleSystemExt(line, model, hasBoundary, braceDepth, i, lastBoundaryCloseLine, boundaryStack))
                continue;

            if (TryHandleSystem(line, model, hasBoundary, braceDepth, i, lastBoundaryCloseLine, boundaryStack))
                continue;

            // Must run before the unknown-keyword check, which would otherwise reject boundary
            // keywords followed by "(".
            if (TryHandleBoundary(line, model, boundaryStack, ref braceDepth))
                continue;

            if (TryHandleClosingBrace(line, rawLine, lineNumber, boundaryStack, ref braceDepth))
                continue;

            if (TryHandleContainer(line, model, boundaryStack))
                continue;

            // Aliases are stored as written. Nothing checks that they name a parsed element.
            if (TryHandleRelationship(line, model))
                continue;

            // Searches only relationships already parsed, so a style line placed before its Rel
            // has no effect on it.
            if (TryHandleUpdateRelStyle(line, model))
                continue;

            if (TryHandleWarningDirective(line, model))
                continue;

            // Unknown directive — if it looks like a function call with unrecognised name, throw
            ValidateUnknownKeyword(diagramTypeFound, line, rawLine, lineNumber);
        }

        // Passing lines.Length makes an unclosed-block error point at the final line, including
        // trailing empty ones.
        ValidatePostParse(diagramTypeFound, braceDepth, lines.Length);

        return model;
    }

    // ---------------------------------------------------------------
    // Input validation
    // ---------------------------------------------------------------

    private static void ValidateInput(string mermaidMarkup)
    {
        // Rejects empty markup up front so the diagram-type error later only fires for non-empty
        // text.
        if (string.IsNullOrWhiteSpace(mermaidMarkup))
        {
            throw new C4MermaidParseException(
                "Mermaid markup is empty or contains only whitespace. Expected a C4 diagram starting with C4Context, C4Container, C4Component, C4Deployment, or C4Dynamic.");
        }
    }

    // ---------------------------------------------------------------
    // PositionHint deduction (batch-level)
    // ---------------------------------------------------------------

    private static (bool HasBoundary, int LastBoundaryCloseLine) PreScanBoundaries(string[] lines)
    {
        // These values feed DeducePositionHint for every person and system line in the main pass.
        var hasBoundary = false;
        var lastBoundaryCloseLine = -1;
        // Counts only boundary openers. A "}" at depth 0 is ignored here and left for the main
        // loop to report.
        var depth = 0;

        for (var i = 0; i < lines.Length; i++)
        {
            var line = lines[i].Trim();

            if (BoundaryRegex.IsMatch(line))
            {
                hasBoundary = true;
                depth++;
            }
            else if (ClosingBraceRegex.IsMatch(line) && depth > 0)
            {
                depth--;
                if (depth == 0)
                {
                    lastBoundaryCloseLine = i;
                }
            }
        }

        return (hasBoundary, lastBoundaryCloseLine);
    }

    // ---------------------------------------------------------------
    // Element handlers
    // ---------------------------------------------------------------

    private static bool TryHandleDiagramType(string line, C4ImportModel model)
    {
        var match = DiagramTypeRegex.Match(line);
        if (!match.Success)
            return false;

        // The regex only admits the five listed names, so the discard arm only makes the switch
        // exhaustive.
        model.DiagramType = match.Groups[1].Value switch
        {
            "C4Context" => C4DiagramType.Context,
            "C4Container" => C4DiagramType.Container,
            "C4Component" => C4DiagramType.Component,
            "C4Deployment" => C4DiagramType.Deployment,
            "C4Dynamic" => C4DiagramType.Dynamic,
            _ => C4DiagramType.Container,
        };

        return true;
    }

    private static bool TryHandleTitle(string line, C4ImportModel model)
    {
        var match = TitleRegex.Match(line);
        if (!match.Success)
            return false;

        // The trimmed remainder of the line becomes the title, and a later title line replaces an
        // earlier one.
        model.DiagramTitle = match.Groups[1].Value.Trim();
        return true;
    }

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
            return false;

        // Group 1 succeeds only when "_Ext" is present.
        var actorKind = match.Groups[1].Success
            ? C4ImportActorKind.ExternalPerson
            : C4ImportActorKind.Person;

        // An absent description gives an empty string, since an unmatched group's Value is empty.
        // Actors are linked to a boundary by alias only and are not added to its Children.
        model.Actors.Add(new C4ImportActor
        {
            Alias = match.Groups[2].Value,
            Name = match.Groups[3].Value,
            Description = match.Groups[4].Value,
            ActorKind = actorKind,
            PositionHint = DeducePositionHint(hasBoundary, braceDepth, lineIndex, lastBoundaryCloseLine),
            BoundaryAlias = boundaryStack.Count > 0 ? boundaryStack.Peek().Alias : null,
        });

        return true;
    }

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
            return false;

        // Plain "System_Ext" falls to the default arm.
        var actorKind = match.Groups[1].Value switch
        {
            "SystemDb_Ext" => C4ImportActorKind.ExternalSystemDb,
            "SystemQueue_Ext" => C4ImportActorKind.ExternalSystemQueue,
            _ => C4ImportActorKind.ExternalSystem,
        };

        model.Actors.Add(new C4ImportActor
        {
            Alias = match.Groups[2].Value,
            Name = match.Groups[3].Value,
            Description = match.Groups[4].Value,
            ActorKind = actorKind,
            PositionHint = DeducePositionHint(hasBoundary, braceDepth, lineIndex, lastBoundaryCloseLine),
            BoundaryAlias = boundaryStack.Count > 0 ? boundaryStack.Peek().Alias : null,
        });

        return true;
    }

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
            return false;

        var systemType = match.Groups[1].Value;
        // Plain "System" falls to the default arm.
        var actorKind = systemType switch
        {
            "SystemDb" => C4ImportActorKind.SystemDb,
            "SystemQueue" => C4ImportActorKind.SystemQueue,
            _ => C4ImportActorKind.System,
        };

        model.Actors.Add(new C4ImportActor
        {
            Alias = match.Groups[2].Value,
            Name = match.Groups[3].Value,
            Description = match.Groups[4].Value,
            ActorKind = actorKind,
            PositionHint = DeducePositionHint(hasBoundary, braceDepth, lineIndex, lastBoundaryCloseLine),
            BoundaryAlias = boundaryStack.Count > 0 ? boundaryStack.Peek().Alias : null,
        });

        return true;
    }

    private static bool TryHandleBoundary(
        string line,
        C4ImportModel model,
        Stack<C4ImportBoundary> boundaryStack,
        ref int braceDepth)
    {
        var match = BoundaryRegex.Match(line);
        if (!match.Success)
            return false;

        var boundaryKeyword = match.Groups[1].Value;
        var boundaryType = boundaryKeyword switch
        {
            "Container_Boundary" => C4BoundaryType.ContainerBoundary,
            "System_Boundary" => C4BoundaryType.SystemBoundary,
            "Enterprise_Boundary" => C4BoundaryType.EnterpriseBoundary,
            "Boundary" => C4BoundaryType.Boundary,
            "Deployment_Node" => C4BoundaryType.DeploymentNode,
            _ => C4BoundaryType.Unknown,
        };

        // ParentAlias is read before the push, so a boundary takes the enclosing one as parent and
        // never itself. Unlike elements, a missing description is stored as null.
        var boundary = new C4ImportBoundary
        {
            Alias = match.Groups[2].Value,
            Name = match.Groups[3].Value,
            Description = match.Groups[4].Success ? match.Groups[4].Value : null,
            BoundaryType = boundaryType,
            ParentAlias = boundaryStack.Count > 0 ? boundaryStack.Peek().Alias : null,
        };

        model.Boundaries.Add(boundary);
        boundaryStack.Push(boundary);
        // Stack and depth rise together here and fall together on "}", so they stay in step.
        braceDepth++;

        return true;
    }

    private static bool TryHandleClosingBrace(
        string line,
        string rawLine,
        int lineNumber,
        Stack<C4ImportBoundary> boundaryStack,
        ref int braceDepth)
    {
        if (!ClosingBraceRegex.IsMatch(line))
            return false;

        // Decrementing first means a stray "}" at depth 0 yields -1 and is reported.
        braceDepth--;

        if (braceDepth < 0)
        {
            // 1-based column of the first "}" in the untrimmed line. For "  }" this gives 3.
            var column = rawLine.IndexOf('}') + 1;
            throw new C4MermaidParseException(
                $"Unexpected closing brace '}}' without a matching opening boundary",
                lineNumber,
                column,
                "}");
        }

        // The guard covers a "}" left at depth zero or above when the stack is already empty.
        if (boundaryStack.Count > 0)
        {
            boundaryStack.Pop();
        }

        return true;
    }

    private static bool TryHandleContainer(
        string line,
        C4ImportModel model,
        Stack<C4ImportBoundary> boundaryStack)
    {
        var match = ContainerRegex.Match(line);
        if (!match.Success)
            return false;

        var containerKeyword = match.Groups[1].Value;
        var hasExtSuffix = match.Groups[2].Success;

        // Each keyword maps to an external kind when "_Ext" is present. Plain "Container" becomes
        // WebApplication.
        var elementKind = containerKeyword switch
        {
            "Container" when hasExtSuffix => C4ElementKind.ExternalContainer,
            "Container" => C4ElementKind.WebApplication,
            "ContainerDb" when hasExtSuffix => C4ElementKind.ExternalContainerDb,
            "ContainerDb" => C4ElementKind.Database,
            "ContainerQueue" when hasExtSuffix => C4ElementKind.ExternalContainerQueue,
            "ContainerQueue" => C4ElementKind.Queue,
            "Component" when hasExtSuffix => C4ElementKind.ExternalComponent,
            "Component" => C4ElementKind.Component,
            "ComponentDb" when hasExtSuffix => C4ElementKind.ExternalComponentDb,
            "ComponentDb" => C4ElementKind.ComponentDb,
            "ComponentQueue" when hasExtSuffix => C4ElementKind.ExternalComponentQueue,
            "ComponentQueue" => C4ElementKind.ComponentQueue,
            "Container_Instance" when hasExtSuffix => C4ElementKind.ExternalContainerInstance,
            "Container_Instance" => C4ElementKind.ContainerInstance,
            _ => C4ElementKind.WebApplication,
        };

        // Missing technology or description become empty strings.
        var container = new C4ImportContainer
        {
            Alias = match.Groups[3].Value,
            Name = match.Groups[4].Value,
            Technology = match.Groups[5].Value,
            Description = match.Groups[6].Value,
            BoundaryAlias = boundaryStack.Count > 0 ? boundaryStack.Peek().Alias : null,
            C4ElementKind = elementKind,
        };

        model.Containers.Add(container);

        if (boundaryStack.Count > 0)
        {
            // The container is listed both in model.Containers and in the innermost boundary's
            // Children.
            boundaryStack.Peek().Children.Add(container);
        }

        return true;
    }

    private static bool TryHandleRelationship(string line, C4ImportModel model)
    {
        var match = RelRegex.Match(line);
        if (!match.Success)
            return false;

        var relType = match.Groups[1].Value;

        // C4 Mermaid syntax: Rel(from, to, label, techOrDescription?) — from is the first argument.
        // Groups: 1=relType, 2=firstAlias, 3=secondAlias, 4=labelPart, 5=techDesc
        // Map to source = first element, target = second element.
        var labelPart = match.Groups[4].Value;
        // Stays null unless a Dynamic diagram label starts with a number and a dot.
        int? relOrder = null;

        // Dynamic diagrams may contain "1." prefixes; parse and strip for import.
        if (model.DiagramType == C4DiagramType.Dynamic)
        {
            var orderedMatch = RelationshipOrderRegex.Match(labelPart);
            // With label "2. Reads data" in a Dynamic diagram, RelOrder becomes 2 and Label "Reads
            // data". A number too large for int fails TryParse, so the label stays whole and the
            // order stays null.
            if (orderedMatch.Success && int.TryParse(orderedMatch.Groups[1].Value, out var parsedOrder))
            {
                relOrder = parsedOrder;
                labelPart = orderedMatch.Groups[2].Value;
            }
        }

        // "Rel" and "BiRel" both get the Default direction. Only "BiRel" sets IsBidirectional.
        model.Relationships.Add(new C4ImportRelationship
        {
            SourceAlias = match.Groups[2].Value,
            TargetAlias = match.Groups[3].Value,
            Label = labelPart,
            Technology = match.Groups[5].Value,
            Direction = relType switch
            {
                "Rel_D" => C4RelationshipDirection.Down,
                "Rel_U" => C4RelationshipDirection.Up,
                "Rel_L" => C4RelationshipDirection.Left,
                "Rel_R" => C4RelationshipDirection.Right,
                "Rel_Back" => C4RelationshipDirection.Back,
                "Rel_Neighbor" => C4RelationshipDirection.Neighbor,
                _ => C4RelationshipDirection.Default,
            },
            IsBidirectional = relType == "BiRel",
            RelOrder = relOrder,
        });

        return true;
    }

    private static bool TryHandleUpdateRelStyle(string line, C4ImportModel model)
    {
        var match = UpdateRelStyleRegex.Match(line);
        if (!match.Success)
            return false;

        var sourceAlias = match.Groups[1].Value;
        var remainingParams = match.Groups[2].Value;

        // A dashed style marks a relationship and adds no warning. Any other parameters only
        // produce a warning.
        if (LineStyleDashedRegex.IsMatch(remainingParams))
        {
            // Extract target_alias (first parameter)
            var firstParam = remainingParams.Split(',')[0].Trim();
            // The first argument after the source is a target alias unless it is already a "$"
            // parameter. For UpdateRelStyle(web, $lineStyle="dashed") the target is null.
            var targetAlias = firstParam.StartsWith('$') ? null : firstParam;

            // Prefers the first web-to-api relationship for UpdateRelStyle(web, api, ...). If none
            // exists, it falls back to the first relationship from web to any target. Only one
            // relationship is marked, and no warning is added when none is found.
            var relationship = model.Relationships.FirstOrDefault(rel =>
                rel.SourceAlias == sourceAlias &&
                (targetAlias == null || rel.TargetAlias == targetAlias))
                ?? model.Relationships.FirstOrDefault(rel => rel.SourceAlias == sourceAlias);

            if (relationship != null)
            {
                relationship.IsDashed = true;
            }
        }
        else
        {
            // Unrecognised UpdateRelStyle parameters — store as warning
            model.SkippedStyleDirectiveCount++;
            model.Warnings.Add($"Unknown directive skipped: {line}");
        }

        return true;
    }

    private static bool TryHandleWarningDirective(string line, C4ImportModel model)
    {
        var match = WarningDirectiveRegex.Match(line);
        if (!match.Success)
            return false;

        // UpdateElementStyle is both counted and warned. UpdateLayoutConfig only adds a warning.
        if (match.Groups[1].Value == "UpdateElementStyle")
            model.SkippedStyleDirectiveCount++;

        model.Warnings.Add($"Unknown directive skipped: {line}");
        return true;
    }

    // ---------------------------------------------------------------
    // Validation helpers
    // ---------------------------------------------------------------

    private static void ValidateUnknownKeyword(bool diagramTypeFound, string line, string rawLine, int lineNumber)
    {
        // Call-like lines before the type declaration are skipped.
        if (!diagramTypeFound)
            return; // Don't validate keywords until we've found the diagram type

        // Check if line looks like a function call with unrecognised name
        var unknownMatch = UnknownKeywordRegex.Match(line);
        if (unknownMatch.Success)
        {
            var keyword = unknownMatch.Groups[1].Value;
            // The trimmed line starts with the keyword, so its first match in rawLine gives
            // leading whitespace plus one. "  Foo(a)" yields column 3.
            var column = rawLine.IndexOf(keyword, StringComparison.Ordinal) + 1;

            throw new C4MermaidParseException(
                $"Unknown keyword \"{keyword}\"",
                lineNumber,
                column,
                keyword);
        }

        // Multi-line function calls or continuation lines — skip silently
    }

    private static void ValidatePostParse(bool diagramTypeFound, int braceDepth, int totalLines)
    {
        // Markup holding only comments, titles or unknown text ends here.
        if (!diagramTypeFound)
        {
            throw new C4MermaidParseException(
                "No valid C4 diagram type found. Expected the markup to contain C4Context, C4Container, C4Component, C4Deployment, or C4Dynamic as a diagram type declaration.");
        }

        // The message shows how many braces remain open. For example, two unclosed nested
        // boundaries give a count of 2.
        if (braceDepth > 0)
        {
            throw new C4MermaidParseException(
                $"Unclosed boundary block — expected {braceDepth} closing brace(s) '}}' but reached end of input",
                totalLines,
                1,
                "{");
        }
    }

    // ---------------------------------------------------------------
    // PositionHint deduction logic
    // ---------------------------------------------------------------

    private static int DeducePositionHint(
        bool hasBoundary,
        int currentBraceDepth,
        int currentLineIndex,
        int lastBoundaryCloseLine)
    {
        // Without any boundary block, every person and system gets hint 0.
        if (!hasBoundary)
            return 0;

        // Elements inside a boundary block get no hint
        if (currentBraceDepth > 0)
            return 0;

        // If current line is after the last boundary close, it's a secondary element
        if (lastBoundaryCloseLine >= 0 && currentLineIndex > lastBoundaryCloseLine)
            return 2;

        // Before any boundary
        return 1;
    }
}
