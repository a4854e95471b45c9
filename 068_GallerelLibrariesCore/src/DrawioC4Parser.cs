/*
 * Turns draw.io mxfile XML into a C4ImportModel in a fixed sequence. The raw text is first
 * rewritten so multi-line value attributes survive XML parsing. Then the first diagram page is
 * read, either as a plain mxGraphModel or as base64, raw-deflate, URL-escaped content, and each
 * mxCell is visited once in file order. Vertices become boundaries, actors or containers, edges
 * become one relationship per label line, image children are staged as deduplicated SVG icons, and
 * edge-label children are held back. After that pass, cell ids are swapped for data-c4alias
 * values, held-back labels are attached, geometry fills in missing boundary membership, and the
 * diagram type promotes containers or marks top-level boundaries. Envelope problems raise
 * C4MermaidParseException, while unknown type labels and ambiguous nesting are added to
 * model.Warnings.
 */
namespace Gallerel.Libraries.Core;

using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Xml.Linq;

using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

/// <summary>
///   Parses a draw.io (diagrams.net) mxfile round-trip artifact into a <see cref="C4ImportModel" />.
///   Recovers boundary nesting (geometry-first, parent-fallback), per-cell C4 metadata from
///   the <c>data-c4*</c> attributes, type-label intent, the three icon-staging shapes, and edge
///   labels that wrap the relationship <c>Technology</c>/<c>Label</c> in brackets.
/// </summary>
public class DrawioC4Parser : IC4DiagramFormatParser
{
    /// <summary>
    /// Controls how relationship label text is cut into separate lines, and so how many
    /// relationships one draw.io edge produces; each enabled separator splits further.
    /// </summary>
    private readonly record struct RelationshipSplitOptions(bool SplitOnNewLine, bool SplitOnComma, bool SplitOnSemicolon)
    {
        /// <summary>
        /// Splits on line breaks only, so commas and semicolons inside a label stay part of one
        /// relationship line.
        /// </summary>
        public static RelationshipSplitOptions Default { get; } = new(true, false, false);
    }

    /// <summary>
    /// Used both to read the attribute from parsed XML and to find it in raw text during
    /// pre-processing, where it is matched case-insensitively.
    /// </summary>
    private const string ValueAttributeName = "value";

    /// <summary>Minimum area (width × height) for a container to be classified as a boundary when kind is unknown.</summary>
    private const double BoundaryAreaThreshold = 40000.0;

    /// <inheritdoc />
    public C4SourceFormat Format => C4SourceFormat.Drawio;

    /// <inheritdoc />
    public C4ImportModel Parse(string input) =>
        ParseAsync(input, C4DiagramType.Container, RelationshipSplitOptions.Default);

    /// <inheritdoc />
    public C4ImportModel Parse(string input, C4DiagramType diagramTypeHint) =>
        ParseAsync(input, diagramTypeHint, RelationshipSplitOptions.Default);

    /// <summary>
    /// Lets callers enable comma and semicolon splitting; the two-argument overloads split on
    /// newlines only.
    /// </summary>
    public C4ImportModel Parse(
        string input,
        C4DiagramType diagramTypeHint,
        bool splitFlowOnNewLine,
        bool splitFlowOnComma,
        bool splitFlowOnSemicolon) =>
        ParseAsync(input, diagramTypeHint, new RelationshipSplitOptions(splitFlowOnNewLine, splitFlowOnComma, splitFlowOnSemicolon));

    /// <inheritdoc />
    public C4ImportModel ParseAsync(string markup, C4DiagramType hint) =>
        ParseAsync(markup, hint, RelationshipSplitOptions.Default);

    /// <summary>
    /// All public entry points end here. The steps after the cell loop depend on its output and on
    /// each other, so their order matters: aliases must be resolved before labels and geometry
    /// compare aliases, and geometry must run before the diagram-type step inspects parents.
    /// </summary>
    private C4ImportModel ParseAsync(string markup, C4DiagramType hint, RelationshipSplitOptions splitOptions)
    {
        // Rejects blank input before any XML work, so an empty string never reaches
        // XDocument.Parse.
        if (string.IsNullOrWhiteSpace(markup))
        {
            throw new C4MermaidParseException("Input is empty or whitespace — expected draw.io mxfile XML.");
        }

        // Parse the XML envelope ---------------------------------------------------
        XDocument document;
        // The rewrite has to happen on the raw string, because once XDocument has parsed the text
        // the newlines inside attribute values are already lost.
        var rawContent = PreserveMultilineValueAttributes(markup);
        try
        {
            // Any XML syntax error is wrapped below so callers only need to handle
            // C4MermaidParseException for malformed envelopes.
            document = XDocument.Parse(rawContent);
        }
        catch (Exception ex)
        {
            throw new C4MermaidParseException("Input is not valid XML — expected draw.io mxfile format. Details: " + ex.Message, ex);
        }

        var mxfile = document.Root;
        // The root element name is compared case-insensitively, so <MXFILE> is accepted, but any
        // other root element is refused.
        if (mxfile is null || !mxfile.Name.LocalName.Equals("mxfile", StringComparison.OrdinalIgnoreCase))
        {
            throw new C4MermaidParseException(
                $"Root element is '{mxfile?.Name.LocalName ?? "(none)"}' — expected '<mxfile>'.");
        }

        // Get diagram content (try uncompressed first, then decompress) -----------
        var diagram = mxfile.Element("diagram");
        // Element returns only the first <diagram> child, so in a multi-page file only the first
        // page is imported.
        var root = GetRootElement(mxfile);
        var cells = root.Elements("mxCell");

        // Build the model + descriptor (determines diagram type) -------------------
        var diagramType = hint;
        // A data-c4diagramtype attribute on the page overrides the caller's hint, and the result
        // is also used for the final normalisation step. An attribute that does not parse as
        // C4DiagramType is ignored and the hint stands.
        var diagramTypeAttr = diagram?.Attribute("data-c4diagramtype")?.Value;
        if (!string.IsNullOrEmpty(diagramTypeAttr)
            && Enum.TryParse<C4DiagramType>(diagramTypeAttr, ignoreCase: true, out var parsedHint))
        {
            diagramType = parsedHint;
        }

        // The page's name attribute becomes the title; it is null when absent.
        var model = new C4ImportModel
        {
            DiagramType = diagramType,
            DiagramTitle = diagram?.Attribute("name")?.Value,
        };

        // Index cells by id for per-cell lookups ----------------------------------
        var cellsById = new Dictionary<string, XElement>();
        // All cells are indexed before any are processed, so icon staging and alias resolution can
        // look up parents and endpoints that appear later in the file. With duplicate ids the last
        // cell wins, and cells without an id are never indexed.
        foreach (var cell in cells)
        {
            var id = cell.Attribute("id")?.Value;
            if (id is not null)
            {
                cellsById[id] = cell;
            }
        }

        // Track relationship index by edge cell ID for label resolution ------------
        var edgeCellToRelIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        // Holds label text per parent edge id until every edge has produced its relationships,
        // since a label cell may come before or after its edge.
        var deferredEdgeLabels = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Collects aliases whose kind came from data-c4kind, so later promotion leaves those
        // elements unchanged.
        var explicitKindAliases = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Process cells in file order ----------------------------------------------
        foreach (var cell in cells)
        {
            // Only the exact value "1" marks a cell as an edge or vertex; "true" or "yes" do not.
            var isEdge = cell.Attribute("edge")?.Value == "1";
            var isVertex = cell.Attribute("vertex")?.Value == "1";
            var style = cell.Attribute("style")?.Value ?? string.Empty;
            var value = cell.Attribute(ValueAttributeName)?.Value ?? string.Empty;
            var parent = cell.Attribute("parent")?.Value;
            var id = cell.Attribute("id")?.Value;

            // The order of the checks matters. An image child is staged as an icon even when its
            // style also contains edgeLabel, and cells without an id can still act as icons or
            // labels but never become relationships or elements.
            if (isVertex && IsIconDecorator(style, parent))
            {
                // parent is non-null here because IsIconDecorator returns false for a null or
                // empty parent.
                StageIconEntry(style, parent!, cellsById, model);
            }
            else if (isVertex && !string.IsNullOrEmpty(parent) && IsEdgeLabelStyle(style))
            {
                // TryAdd keeps the first label cell found for an edge; later label cells with the
                // same parent are ignored.
                deferredEdgeLabels.TryAdd(parent, ResolveEdgeLabelValue(cell, splitOptions));
            }
            else if (id is not null)
            {
                if (isEdge)
                {
                    // The count is read before ProcessEdge appends, so the stored index points at
                    // the first of the edge's relationships. For example, with 4 relationships
                    // present and an edge yielding 2 lines, index 4 is stored and indexes 4 and 5
                    // are added.
                    var relIndex = model.Relationships.Count;
                    ProcessEdge(cell, value, style, model, splitOptions);
                    edgeCellToRelIndex[id] = relIndex;
                }
                else if (isVertex)
                {
                    ProcessVertex(cell, id, value, style, parent, model, explicitKindAliases);
                }
            }
        }

        // Resolve parent references: cell IDs → C4 aliases ------------------------
        ResolveParentAliases(model, cellsById);
        // Runs after the whole cell loop, so an edge may point at vertices defined later in the
        // file and still receive their data-c4alias.
        ResolveRelationshipAliases(model, cellsById);

        // Resolve edge labels: attach edge-label text to matching relationships ---
        // IMPORTANT: Resolve in reverse order so rel indices are not disturbed by
        // InsertRange expansion when an edge has multiple label lines.
        ResolveEdgeLabels(deferredEdgeLabels, edgeCellToRelIndex, model, splitOptions);

        // Resolve boundary membership from geometry ---------------------------------
        ResolveLeafNodeBoundaries(model);
        // Uses diagramType rather than hint, so a page attribute also controls promotion and shell
        // marking.
        NormalizeForDiagramTypeHint(model, diagramType, explicitKindAliases);

        return model;
    }

    // ---------------------------------------------------------------------
    // XML envelope + diagram root resolution
    // ---------------------------------------------------------------------

    private static XElement GetRootElement(XElement mxfile)
    {
        // Takes the same first <diagram> child that ParseAsync reads the title and type attribute
        // from.
        var diagram = mxfile.Element("diagram")
            ?? throw new C4MermaidParseException("No <diagram> element found inside <mxfile>.");

        // Try uncompressed mxGraphModel first ---------------------------------------
        var mxGraphModel = diagram.Element("mxGraphModel");
        // An uncompressed page is used directly; only when no mxGraphModel child exists is the
        // element text treated as compressed content.
        if (mxGraphModel is not null)
        {
            return mxGraphModel.Element("root")
                ?? throw new C4MermaidParseException("No <root> element found inside <mxGraphModel>.");
        }

        // Attempt decompression (base64-encoded, URL-escaped draw.io content) ------
        var rawContent = diagram.Value.Trim();
        // Whitespace-only content is rejected here with its own message rather than failing inside
        // base64 decoding.
        if (string.IsNullOrEmpty(rawContent))
        {
            throw new C4MermaidParseException(
                "The <diagram> element is empty — expected mxGraphModel or compressed content.");
        }

        // Compressed pages go base64 → raw deflate → UTF-8 text → percent-unescaping → XML. A
        // failure at any stage is reported as a single decompression error.
        try
        {
            var decompressed = DecompressDiagram(rawContent);
            // The inflated payload is percent-encoded XML, so it must be unescaped before it can
            // be parsed.
            var unescaped = Uri.UnescapeDataString(decompressed);
            var decompressedDoc = XDocument.Parse(unescaped);

            var decompressedRoot = decompressedDoc.Root;
            // Unlike the mxfile root check, this name comparison is exact and case-sensitive.
            if (decompressedRoot is null || decompressedRoot.Name.LocalName != "mxGraphModel")
            {
                throw new C4MermaidParseException(
                    "Decompressed diagram content does not contain <mxGraphModel>.");
            }

            return decompressedRoot.Element("root")
                ?? throw new C4MermaidParseException("No <root> element found inside decompressed <mxGraphModel>.");
        }
        catch (C4MermaidParseException)
        {
            // Rethrows this parser's own exceptions unchanged, so their specific messages are not
            // wrapped by the general handler below.
            throw;
        }
        catch (Exception ex)
        {
            // Base64, deflate and XML errors all end up here with the underlying message appended.
            throw new C4MermaidParseException(
                "Failed to decompress draw.io diagram content. Details: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// DeflateStream reads raw deflate data without a zlib header, which is what this decoding path
    /// expects after base64.
    /// </summary>
    private static string DecompressDiagram(string base64Content)
    {
        var bytes = Convert.FromBase64String(base64Content);
        using var input = new MemoryStream(bytes);
        using var deflate = new DeflateStream(input, CompressionMode.Decompress);
        using var output = new MemoryStream();
        deflate.CopyTo(output);
        // The inflated bytes are decoded as UTF-8; the caller still has to percent-unescape the
        // result.
        return Encoding.UTF8.GetString(output.ToArray());
    }

    /// <summary>
    /// Scans the raw markup with a small state machine: it notes when it is inside a tag, detects
    /// the start of a value attribute, and while inside that attribute replaces every line break
    /// with the &amp;#10; character reference. XML attribute normalisation turns literal newlines
    /// into spaces but keeps character references as newlines. For example, value="A⏎B" is emitted
    /// as value="A&amp;#10;B". All other text passes through unchanged.
    /// </summary>
    private static string PreserveMultilineValueAttributes(string markup)
    {
        // draw.io can emit raw multi-line value attributes. XML attribute normalization would
        // convert those newlines into spaces, so preserve them as character references first.
        var builder = new StringBuilder(markup.Length);
        // Tracks whether the scan is inside markup, so that the word value in element text is not
        // treated as an attribute.
        var insideTag = false;
        var insideValueAttribute = false;
        var valueQuote = '\0';

        for (var index = 0; index < markup.Length; index++)
        {
            var current = markup[index];

            // A '<' inside a value attribute is left as data and does not restart tag tracking.
            if (!insideValueAttribute && current == '<')
            {
                insideTag = true;
            }

            // On a match, the whole `value = "` token up to and including the opening quote is
            // copied in one step, and the index jumps past it.
            if (insideTag && !insideValueAttribute && TryMatchValueAttribute(markup, index, out var quote, out var tokenLength))
            {
                insideValueAttribute = true;
                valueQuote = quote;
                builder.Append(markup, index, tokenLength);
                // The minus one offsets the loop's own increment, so the next iteration starts
                // just after the opening quote.
                index += tokenLength - 1;
                continue;
            }

            if (insideValueAttribute)
            {
                // The helper returns the next unread index; one is subtracted because the for loop
                // adds it back.
                index = AppendPreservedValueCharacter(markup, index, builder, ref insideValueAttribute, ref valueQuote) - 1;
                continue;
            }

            // Only a '>' outside a value attribute ends the tag, so a '>' inside a value's text
            // leaves the scan in tag mode.
            if (insideTag && current == '>')
            {
                insideTag = false;
            }

            builder.Append(current);
        }

        return builder.ToString();
    }

    /// <summary>
    /// Copies one character (or one CR LF pair) of a value attribute and returns the index after
    /// it. Only the quote that opened the attribute ends it, so a single quote inside a
    /// double-quoted value is copied as plain text.
    /// </summary>
    private static int AppendPreservedValueCharacter(
        string markup,
        int index,
        StringBuilder builder,
        ref bool insideValueAttribute,
        ref char valueQuote)
    {
        var current = markup[index];
        if (current == valueQuote)
        {
            insideValueAttribute = false;
            valueQuote = '\0';
            builder.Append(current);
            return index + 1;
        }

        // A CR LF pair is consumed as one break and yields a single &#10;, so Windows line endings
        // do not double the line count.
        if (current == '\r')
        {
            if (index + 1 < markup.Length && markup[index + 1] == '\n')
            {
                index++;
            }

            builder.Append("&#10;");
            return index + 1;
        }

        // A lone LF becomes the same reference as a CR or CR LF pair.
        if (current == '\n')
        {
            builder.Append("&#10;");
            return index + 1;
        }

        builder.Append(current);
        return index + 1;
    }

    /// <summary>
    /// Reports whether a value attribute begins at index, allowing whitespace around '='.
    /// tokenLength spans from the name through the opening quote. For example, `value = "x"` gives
    /// 5 + 1 + 1 + 1 + 1 = 9 and quote '"'.
    /// </summary>
    private static bool TryMatchValueAttribute(string markup, int index, out char quote, out int tokenLength)
    {
        quote = '\0';
        tokenLength = 0;

        // A name character just before the match means it is the tail of a longer name, so
        // data-value or data-c4value is rejected because of the preceding '-'.
        if (index > 0 && IsXmlAttributeNameChar(markup[index - 1]))
        {
            return false;
        }

        // Case-insensitive, so Value= and VALUE= are also rewritten.
        if (!markup.AsSpan(index).StartsWith(ValueAttributeName, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        var cursor = index + ValueAttributeName.Length;
        // Rejects longer names that begin with value, such as values or value-x.
        if (cursor < markup.Length && IsXmlAttributeNameChar(markup[cursor]))
        {
            return false;
        }

        while (cursor < markup.Length && char.IsWhiteSpace(markup[cursor]))
        {
            cursor++;
        }

        // A bare value with no '=' is not an attribute assignment, so nothing is rewritten.
        if (cursor >= markup.Length || markup[cursor] != '=')
        {
            return false;
        }

        cursor++;
        while (cursor < markup.Length && char.IsWhiteSpace(markup[cursor]))
        {
            cursor++;
        }

        // Unquoted values are not XML and are left alone.
        if (cursor >= markup.Length || (markup[cursor] != '"' && markup[cursor] != '\''))
        {
            return false;
        }

        quote = markup[cursor];
        tokenLength = (cursor - index) + 1;
        return true;
    }

    /// <summary>
    /// Covers the characters the scanner treats as part of an attribute name when checking word
    /// boundaries on either side.
    /// </summary>
    private static bool IsXmlAttributeNameChar(char value)
        => char.IsLetterOrDigit(value) || value is '-' or '_' or ':' or '.';

    // ---------------------------------------------------------------------
    // Icon staging — containers with shape=image; style with base64 SVG
    // ---------------------------------------------------------------------

    private static bool IsIconDecorator(string style, string? parent)
    {
        // Icon decorators have shape=image and are children (not root-level vertices).
        // Root-level cells (0, 1) are not decorators.
        if (string.IsNullOrEmpty(parent) || parent == "0" || parent == "1")
        {
            // Cells directly under the draw.io root layers "0" or "1" are top-level shapes, so
            // even an image there is processed as an ordinary vertex.
            return false;
        }

        // An exact style token is required, so shape=imageX does not count.
        return StyleContains(style, "shape=image");
    }

    /// <summary>
    /// A plain substring test, unlike StyleContains, so any style text containing edgeLabel, in any
    /// case, qualifies.
    /// </summary>
    private static bool IsEdgeLabelStyle(string style)
        => style.Contains("edgeLabel", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Attaches held-back label text to the relationship recorded for each edge. Relationships are
    /// visited from the highest index down, so inserting extra lines after one edge never shifts
    /// the indexes of edges still to be handled. Edges with no label cell, or whose first
    /// relationship already has a label, are left as they are.
    /// </summary>
    private static void ResolveEdgeLabels(
        Dictionary<string, string> edgeLabelCandidates,
        Dictionary<string, int> edgeCellToRelIndex,
        C4ImportModel model,
        RelationshipSplitOptions splitOptions)
    {
        // Process edge labels in REVERSE order of relationship index to avoid
        // index shifts caused by multi-line label expansion (InsertRange).
        foreach (var (edgeCellId, relIndex) in edgeCellToRelIndex.OrderByDescending(item => item.Value))
        {
            if (!edgeLabelCandidates.TryGetValue(edgeCellId, out var edgeLabelValue))
            {
                continue;
            }

            // Guards against an index that no longer points into the list.
            if (relIndex < 0 || relIndex >= model.Relationships.Count)
            {
                continue;
            }

            var rel = model.Relationships[relIndex];
            // Text on the edge itself takes precedence: a label cell only fills an edge whose
            // first line is empty, which is what ProcessEdge produces for an edge with no value.
            if (!string.IsNullOrEmpty(rel.Label))
            {
                continue;
            }

            // A bracketed second line supplies the protocol and is removed from the lines.
            var labelLines = ParseRelationshipLabelLines(edgeLabelValue, splitOptions, out var parsedProtocol);
            if (labelLines.Count == 0)
            {
                continue;
            }

            // A protocol from data-c4protocol or from the edge's own value is kept; the label cell
            // only fills an empty Technology.
            if (string.IsNullOrEmpty(rel.Technology) && !string.IsNullOrEmpty(parsedProtocol))
            {
                rel.Technology = parsedProtocol;
            }

            rel.Label = labelLines[0];
            // Clones are inserted from the last line back to the second, each at relIndex + 1, so
            // they end up in order. For lines A, B, C: the relationship becomes A, C is inserted,
            // then B is inserted before it, giving A, B, C.
            for (var lineIndex = labelLines.Count - 1; lineIndex >= 1; lineIndex--)
            {
                model.Relationships.Insert(relIndex + 1, CloneRelationshipWithLabel(rel, labelLines[lineIndex]));
            }
        }
    }

    /// <summary>
    /// Same selection as the overload below, fixed to the default newline-only split options.
    /// </summary>
    private static string ResolveEdgeLabelValue(XElement edgeLabelCell)
    {
        var primaryValue = edgeLabelCell.Attribute(ValueAttributeName)?.Value ?? string.Empty;

        var offsetText = edgeLabelCell
            .Element("mxGeometry")
            ?.Elements("mxPoint")
            .FirstOrDefault(point => string.Equals(point.Attribute("as")?.Value, "offset", StringComparison.OrdinalIgnoreCase))
            ?.Attribute(ValueAttributeName)
            ?.Value
            ?? string.Empty;

        return GetPreferredRelationshipValue(primaryValue, offsetText, RelationshipSplitOptions.Default);
    }

    /// <summary>
    /// Reads both the label cell's own value and the value on its mxPoint marked as="offset", then
    /// lets GetPreferredRelationshipValue choose. Splitting uses the caller's options, so the
    /// comparison counts lines the same way the final split will.
    /// </summary>
    private static string ResolveEdgeLabelValue(XElement edgeLabelCell, RelationshipSplitOptions splitOptions)
    {
        var primaryValue = edgeLabelCell.Attribute(ValueAttributeName)?.Value ?? string.Empty;

        var offsetText = edgeLabelCell
            .Element("mxGeometry")
            ?.Elements("mxPoint")
            .FirstOrDefault(point => string.Equals(point.Attribute("as")?.Value, "offset", StringComparison.OrdinalIgnoreCase))
            ?.Attribute(ValueAttributeName)
            ?.Value
            ?? string.Empty;

        return GetPreferredRelationshipValue(primaryValue, offsetText, splitOptions);
    }

    /// <summary>
    /// Picks the candidate that yields more lines, then on a tie the longer string, and otherwise
    /// the primary value. For example, primary "Calls" (1 line) and offset
    /// "Calls&lt;br/&gt;[HTTPS]" (2 lines) return the offset. When either candidate is empty, the
    /// other is returned without any parsing.
    /// </summary>
    private static string GetPreferredRelationshipValue(
        string primaryValue,
        string offsetValue,
        RelationshipSplitOptions splitOptions)
    {
        if (string.IsNullOrEmpty(offsetValue))
        {
            return primaryValue;
        }

        if (string.IsNullOrEmpty(primaryValue))
        {
            return offsetValue;
        }

        var primaryLines = ParseRelationshipValueLines(primaryValue, splitOptions);
        var offsetLines = ParseRelationshipValueLines(offsetValue, splitOptions);

        if (offsetLines.Count > primaryLines.Count)
        {
            return offsetValue;
        }

        if (offsetLines.Count == primaryLines.Count && offsetValue.Length > primaryValue.Length)
        {
            return offsetValue;
        }

        return primaryValue;
    }

    /// <summary>
    /// Decodes the SVG from an image child's style and records it against the C4 alias of its host
    /// cell, falling back to the raw parent id when the host has no data-c4alias. Icons whose
    /// normalised content hashes to the same value share one entry that lists every host.
    /// </summary>
    private static void StageIconEntry(
        string style,
        string parentId,
        Dictionary<string, XElement> cellsById,
        C4ImportModel model)
    {
        // Returns with nothing staged when the style carries no SVG data URI.
        var rawString = ExtractBase64SvgContent(style);
        if (rawString is null)
        {
            return;
        }

        // Resolve parent to its C4 alias (may be a cell ID at this point)
        var hostAlias = parentId;
        // The alias is read straight from the parent cell, because the host may not have been
        // processed yet when its icon child is seen.
        if (cellsById.TryGetValue(parentId, out var parentCell))
        {
            var alias = parentCell.Attribute("data-c4alias")?.Value;
            if (!string.IsNullOrEmpty(alias))
            {
                hostAlias = alias!;
            }
        }

        // Deduplicate within this parse call: same SVG → same entry, multiple hosts
        var contentHash = SvgContentNormalizer.ComputeNormalizedHash(rawString);
        // Compares against every staged entry, recomputing each stored hash, so the number of
        // entries stays at one per distinct normalised SVG.
        foreach (var existing in model.IconStagingEntries)
        {
            var existingHash = SvgContentNormalizer.ComputeNormalizedHash(existing.SvgContent);
            if (existingHash == contentHash)
            {
                existing.AddHostAlias(hostAlias);
                return;
            }
        }

        model.IconStagingEntries.Add(new C4ImportIconEntry(hostAlias, rawString));
    }

    /// <summary>
    /// Handles two style forms, each value ending at the next ';' or at the end of the style. The
    /// first is a ;base64, data URI. The second is a plain data URI whose payload is
    /// percent-unescaped when it starts with %3C or '&lt;', and is otherwise decoded as base64.
    /// Invalid base64 makes Convert.FromBase64String throw FormatException, which is not caught
    /// here.
    /// </summary>
    private static string? ExtractBase64SvgContent(string style)
    {
        // Case 1: base64-encoded (image=data:image/svg+xml;base64,XXXXXX)
        const string base64Prefix = "image=data:image/svg+xml;base64,";
        var base64Index = style.IndexOf(base64Prefix, StringComparison.OrdinalIgnoreCase);
        if (base64Index >= 0)
        {
            var start = base64Index + base64Prefix.Length;
            // ';' separates draw.io style entries and is not a base64 character, so the first one
            // after the prefix ends the payload.
            var terminator = style.IndexOf(';', start);
            var base64String = terminator < 0
                ? style[start..]
                : style[start..terminator];

            if (string.IsNullOrEmpty(base64String))
            {
                return null;
            }

            var bytes = Convert.FromBase64String(base64String);
            return Encoding.UTF8.GetString(bytes);
        }

        // Case 2: URL-escaped inline SVG (image=data:image/svg+xml,%3Csvg…%3C/svg%3E)
        const string plainSvgPrefix = "image=data:image/svg+xml,";
        var plainIndex = style.IndexOf(plainSvgPrefix, StringComparison.OrdinalIgnoreCase);
        if (plainIndex < 0)
        {
            return null;
        }

        var plainStart = plainIndex + plainSvgPrefix.Length;
        var plainTerminator = style.IndexOf(';', plainStart);
        var encoded = plainTerminator < 0
            ? style[plainStart..]
            : style[plainStart..plainTerminator];

        if (string.IsNullOrEmpty(encoded))
        {
            return null;
        }

        // %3C is the percent-encoded '<', so either prefix shows the payload is SVG markup rather
        // than base64.
        if (encoded.StartsWith("%3C", StringComparison.OrdinalIgnoreCase) || encoded.StartsWith('<'))
        {
            // URL-escaped SVG content
            return Uri.UnescapeDataString(encoded);
        }

        // Fallback: might be base64 without the "base64," prefix
        var decoded = Convert.FromBase64String(encoded);
        return Encoding.UTF8.GetString(decoded);
    }

    // ---------------------------------------------------------------------
    // Edge → Relationship
    // ---------------------------------------------------------------------

    private static void ProcessEdge(
        XElement cell,
        string value,
        string style,
        C4ImportModel model,
        RelationshipSplitOptions splitOptions)
    {
        // Endpoints start as raw cell ids and are replaced with aliases in
        // ResolveRelationshipAliases after all cells are read. A missing endpoint becomes an empty
        // string, which alias resolution leaves unchanged.
        var sourceId = cell.Attribute("source")?.Value ?? string.Empty;
        var targetId = cell.Attribute("target")?.Value ?? string.Empty;

        // Parse value lines: "Label<br/>[Technology]" or "Label<br/>[Technology]<br/>Extra"
        var valueLines = ParseRelationshipLabelLines(value, splitOptions, out var protocol);

        // Resolve edge flags from C4 round-trip attributes with style fallback
        var protocolFromAttribute = cell.Attribute("data-c4protocol")?.Value;
        // A data-c4protocol attribute wins over a [Technology] line parsed from the value.
        var resolvedProtocol = !string.IsNullOrEmpty(protocolFromAttribute)
            ? protocolFromAttribute!
            : protocol;

        var direction = cell.Attribute("data-c4direction")?.Value;
        // True/false attributes take precedence over style. When they are absent or unparsable,
        // style decides: classic arrows at both ends mean bidirectional, and the dashed=1 token
        // means dashed.
        var isBidirectional = ParseNullableBoolean(cell.Attribute("data-c4isbidirectional")?.Value);
        var isDashed = ParseNullableBoolean(cell.Attribute("data-c4isdashed")?.Value);

        // mxGeometry points (for waypoints)
        var waypoints = ExtractWaypoints(cell);

        // An edge with no label text still produces one relationship with an empty label, which a
        // held-back edge-label cell may fill in later.
        var lines = valueLines.Count > 0
            ? valueLines
            : [string.Empty];

        // Emit one relationship per label line, carrying edge attributes.
        foreach (var lineItem in lines)
        {
            // Every relationship from one edge gets the same Waypoints list instance and the same
            // endpoints and flags. Only the label differs.
            var rel = new C4ImportRelationship
            {
                SourceAlias = sourceId,
                TargetAlias = targetId,
                Label = lineItem,
                Technology = resolvedProtocol,
                IsBidirectional = isBidirectional
                    ?? StyleContains(style, "startArrow=classic") && StyleContains(style, "endArrow=classic"),
                Direction = ParseRelationshipDirection(direction),
                IsDashed = isDashed ?? StyleContains(style, "dashed=1"),
                Waypoints = waypoints,
            };
            // These relationships are appended in line order, directly after one another, which is
            // the contiguous range ResolveEdgeLabels relies on when it stores only the first
            // index.
            model.Relationships.Add(rel);
        }
    }

    // ---------------------------------------------------------------------
    // Post-processing — resolve cell ID references to C4 aliases
    // ---------------------------------------------------------------------

    private static void ResolveParentAliases(
        C4ImportModel model,
        Dictionary<string, XElement> cellsById)
    {
        // The parent and boundary aliases stored here are raw draw.io parent ids; each is replaced
        // with the referenced cell's data-c4alias when that cell has one. This must run before
        // geometric nesting, which compares these values with boundary aliases.
        foreach (var boundary in model.Boundaries)
        {
            boundary.ParentAlias = ResolveCellAlias(boundary.ParentAlias, cellsById);
        }

        foreach (var container in model.Containers)
        {
            container.BoundaryAlias = ResolveCellAlias(container.BoundaryAlias, cellsById);
        }

        foreach (var actor in model.Actors)
        {
            actor.BoundaryAlias = ResolveCellAlias(actor.BoundaryAlias, cellsById);
        }
    }

    private static void ResolveRelationshipAliases(
        C4ImportModel model,
        Dictionary<string, XElement> cellsById)
    {
        foreach (var rel in model.Relationships)
        {
            // ResolveCellAlias only returns null for null input; the ?? keeps the declared
            // non-null type on the endpoints.
            rel.SourceAlias = ResolveCellAlias(rel.SourceAlias, cellsById) ?? rel.SourceAlias;
            rel.TargetAlias = ResolveCellAlias(rel.TargetAlias, cellsById) ?? rel.TargetAlias;
        }
    }

    /// <summary>
    /// Swaps a draw.io cell id for that cell's data-c4alias. It returns the input unchanged when
    /// the id is unknown or the cell has no alias, so values that are already aliases pass through.
    /// </summary>
    private static string? ResolveCellAlias(
        string? aliasOrCellId,
        Dictionary<string, XElement> cellsById)
    {
        if (string.IsNullOrEmpty(aliasOrCellId))
        {
            return aliasOrCellId;
        }

        if (cellsById.TryGetValue(aliasOrCellId, out var cell))
        {
            var c4Alias = cell.Attribute("data-c4alias")?.Value;
            if (!string.IsNullOrEmpty(c4Alias))
            {
                return c4Alias!;
            }
        }

        return aliasOrCellId;
    }

    /// <summary>
    /// Accepts "true"/"false" in any case, as well as "1"/"0". Anything else, including blanks,
    /// yields null so the caller falls back to style tokens.
    /// </summary>
    private static bool? ParseNullableBoolean(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        if (bool.TryParse(value, out var parsed))
        {
            return parsed;
        }

        return value switch
        {
            "1" => true,
            "0" => false,
            _ => null,
        };
    }

    /// <summary>
    /// Numeric text is tried first as a defined enum ordinal, then as an enum name in any case.
    /// Blank text defaults to Downstream.
    /// </summary>
    private static C4RelationshipDirection ParseRelationshipDirection(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return C4RelationshipDirection.Downstream;
        }

        // Accept ordinal values or text representations
        if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var ordinal)
            && Enum.IsDefined(typeof(C4RelationshipDirection), ordinal))
        {
            return (C4RelationshipDirection)ordinal;
        }

        return Enum.TryParse<C4RelationshipDirection>(value, ignoreCase: true, out var parsed)
            ? parsed
            : C4RelationshipDirection.Downstream;
    }

    // Pull [Technology] tokens out of relationship labels. Only recognises the canonical
    // bracket-wrap shape — other shapes leave values untouched.
    private static bool TryParseBracketedToken(string? value, out string token)
    {
        // Only a value whose trimmed form starts with '[' and ends with ']' with non-blank content
        // inside counts. For example, " [ HTTPS ] " gives "HTTPS", while "[]" and "HTTPS" return
        // false.
        token = string.Empty;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        var trimmed = value.Trim();
        if (trimmed.Length < 2 || trimmed[0] != '[' || trimmed[^1] != ']')
        {
            return false;
        }

        token = trimmed[1..^1].Trim();
        return !string.IsNullOrEmpty(token);
    }

    /// <summary>
    /// When the second line is a bracketed token, it becomes the protocol and only the first line
    /// is returned, so any lines after the bracket are dropped. For example,
    /// "Calls&lt;br/&gt;[HTTPS]" gives ["Calls"] with protocol "HTTPS", while
    /// "Reads&lt;br/&gt;Writes" gives both lines and an empty protocol.
    /// </summary>
    private static IReadOnlyList<string> ParseRelationshipLabelLines(
        string? value,
        RelationshipSplitOptions splitOptions,
        out string protocol)
    {
        protocol = string.Empty;
        var labelLines = ParseRelationshipValueLines(value, splitOptions);
        if (labelLines.Count > 1 && TryParseBracketedToken(labelLines[1], out var parsedProtocol))
        {
            protocol = parsedProtocol;
            return [labelLines[0]];
        }

        return labelLines;
    }

    /// <summary>
    /// Normalises line breaks and then, if enabled, splits each line on commas and then semicolons.
    /// Segments are trimmed and empty ones dropped. For example, "a;b, c" with both options set
    /// becomes "a;b" and " c", then "a", "b", " c", and finally "a", "b", "c".
    /// </summary>
    private static IReadOnlyList<string> ParseRelationshipValueLines(
        string? value,
        RelationshipSplitOptions splitOptions)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return [];
        }

        var normalizedValue = value;
        // Turning every newline form into <br/> gives DrawioValueParser.ParseLines raw newlines
        // and <br/> tags in one form. With the option off, newlines are flattened to spaces
        // instead.
        if (splitOptions.SplitOnNewLine)
        {
            normalizedValue = normalizedValue
                .Replace("\r\n", "\n", StringComparison.Ordinal)
                .Replace('\r', '\n')
                .Replace("\n", "<br/>", StringComparison.Ordinal);
        }
        else
        {
            normalizedValue = normalizedValue
                .Replace("\r\n", " ", StringComparison.Ordinal)
                .Replace('\r', ' ')
                .Replace('\n', ' ');
        }

        var labelLines = DrawioValueParser.ParseLines(normalizedValue);
        // Without comma or semicolon splitting, the parsed lines are returned as they are,
        // untrimmed and unfiltered.
        if (!splitOptions.SplitOnComma && !splitOptions.SplitOnSemicolon)
        {
            return labelLines;
        }

        var expanded = new List<string>(labelLines.Count);
        foreach (var line in labelLines)
        {
            IEnumerable<string> segments = [line];

            if (splitOptions.SplitOnComma)
            {
                // RemoveEmptyEntries drops empty pieces from adjacent separators such as "a,,b".
                segments = segments.SelectMany(part => part.Split(',', StringSplitOptions.RemoveEmptyEntries));
            }

            if (splitOptions.SplitOnSemicolon)
            {
                segments = segments.SelectMany(part => part.Split(';', StringSplitOptions.RemoveEmptyEntries));
            }

            foreach (var segment in segments)
            {
                var trimmedSegment = segment.Trim();
                if (!string.IsNullOrEmpty(trimmedSegment))
                {
                    expanded.Add(trimmedSegment);
                }
            }
        }

        return expanded;
    }

    /// <summary>
    /// Copies every field, including the shared Waypoints list and RelOrder, and changes only the
    /// label, so the extra relationships from a multi-line label differ from the first only in
    /// text.
    /// </summary>
    private static C4ImportRelationship CloneRelationshipWithLabel(C4ImportRelationship relationship, string label)
        => new()
        {
            SourceAlias = relationship.SourceAlias,
            TargetAlias = relationship.TargetAlias,
            Label = label,
            Technology = relationship.Technology,
            IsBidirectional = relationship.IsBidirectional,
            Direction = relationship.Direction,
            RelOrder = relationship.RelOrder,
            IsDashed = relationship.IsDashed,
            Waypoints = relationship.Waypoints,
        };

    /// <summary>
    /// Reads the mxPoint children of the geometry's Array marked as="points". Points missing a
    /// parsable x or y are skipped, and null rather than an empty list is returned when none
    /// remain.
    /// </summary>
    private static IReadOnlyList<(double X, double Y)>? ExtractWaypoints(XElement cell)
    {
        var geometry = cell.Element("mxGeometry");
        if (geometry is null)
        {
            return null;
        }

        var array = geometry
            .Elements("Array")
            .FirstOrDefault(a => a.Attribute("as")?.Value == "points");

        if (array is null)
        {
            return null;
        }

        var waypoints = new List<(double, double)>();
        foreach (var point in array.Elements("mxPoint"))
        {
            var xStr = point.Attribute("x")?.Value;
            var yStr = point.Attribute("y")?.Value;
            var x = ParseDouble(xStr);
            var y = ParseDouble(yStr);
            if (x.HasValue && y.HasValue)
            {
                waypoints.Add((x.Value, y.Value));
            }
        }

        return waypoints.Count > 0
            ? waypoints
            : null;
    }

    // ---------------------------------------------------------------------
    // Vertex → Boundary / Actor / Container
    // ---------------------------------------------------------------------

    private static void ProcessVertex(
        XElement cell,
        string id,
        string value,
        string style,
        string? parent,
        C4ImportModel model,
        HashSet<string> explicitKindAliases)
    {
        // Parse value lines: name + [type-label] + optional description
        var valueLines = DrawioValueParser.ParseLines(value);
        // The first line is the name and the second is the type label, which may be a known label
        // such as Container or a bracketed technology token.
        var name = valueLines.Count > 0 ? valueLines[0] : string.Empty;
        var typeLabel = valueLines.Count > 1 ? valueLines[1] : string.Empty;

        // Skip nodes that have neither a parsable name nor a type label.
        if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(typeLabel))
        {
            // A vertex whose value yields no text at all is dropped, so it can be neither a
            // boundary nor an element.
            return;
        }

        // Geometry
        var (x, y, width, height) = ExtractGeometry(cell);

        // C4 round-trip attributes
        var kindAttr = cell.Attribute("data-c4kind")?.Value;
        var aliasAttr = cell.Attribute("data-c4alias")?.Value;
        var repoIdAttr = cell.Attribute("data-c4repoid")?.Value;
        var descAttr = cell.Attribute("data-c4description")?.Value;
        var techAttr = cell.Attribute("data-c4technology")?.Value;

        int? repositoryEntityId = null;
        // A non-numeric data-c4repoid leaves RepositoryEntityId null rather than failing the
        // parse.
        if (!string.IsNullOrEmpty(repoIdAttr) && int.TryParse(repoIdAttr, out var parsedRepoId))
        {
            repositoryEntityId = parsedRepoId;
        }

        // Parse type label for bracketed tokens like [API]
        var bracketedTechnology = string.Empty;
        var bracketedDescription = string.Empty;
        // With a bracketed second line, the bracket becomes the technology and lines three onward,
        // joined with spaces, become the description. For example, the lines "Orders API",
        // "[ASP.NET]", "Handles", "orders" give technology "ASP.NET" and description "Handles
        // orders".
        if (valueLines.Count > 1 && TryParseBracketedToken(typeLabel, out var parsedBracket))
        {
            bracketedTechnology = parsedBracket;
            if (valueLines.Count > 2)
            {
                bracketedDescription = string.Join(" ", valueLines.Skip(2));
            }
        }

        // Determine if this is a boundary or element based on geometry + style hints
        var isContainer = style.Contains("group", StringComparison.OrdinalIgnoreCase)
            || style.Contains("swimlane", StringComparison.OrdinalIgnoreCase)
            || StyleContains(style, "container=1");
        // A large area or a dashed box with no fill can make a plain shape a boundary. For
        // example, 250 × 200 = 50000 is above the threshold, while 200 × 200 = 40000 is not.
        var isLargeRegion = IsGeometryBoundary(style, width, height);

        // Cells with explicit type labels (System, Container, Person) are leaves, not boundaries
        if (isLargeRegion && !isContainer && IsKnownLeafTypeLabel(typeLabel) && !IsStyledAsBoundary(style))
        {
            isLargeRegion = false;
        }

        C4ElementKind c4Kind;
        C4BoundaryType? c4BoundaryType = null;

        // Try explicit kind from round-trip attributes
        if (!string.IsNullOrEmpty(kindAttr)
            && Enum.TryParse<C4ElementKind>(kindAttr, ignoreCase: true, out var explicitKind))
        {
            c4Kind = explicitKind;
            var kindAlias = !string.IsNullOrEmpty(aliasAttr) ? aliasAttr : id;
            explicitKindAliases.Add(kindAlias);
        }
        else
        {
            // Check if data-c4kind says it's a boundary type
            if (!string.IsNullOrEmpty(kindAttr)
                && Enum.TryParse<C4BoundaryType>(kindAttr, ignoreCase: true, out var boundaryType))
            {
                c4BoundaryType = boundaryType;
            }

            // Map type label to C4ElementKind
            c4Kind = MapTypeLabel(typeLabel, style, isContainer, model);
        }

        // Canonical description precedence (shared by boundary and element branches):
        //   data-c4description > bracketed-token description > type-label line
        var canonicalAlias = !string.IsNullOrEmpty(aliasAttr) ? aliasAttr! : id;
        var resolvedTechnology = !string.IsNullOrEmpty(techAttr) ? techAttr! : bracketedTechnology;
        // With no bracket and no attribute, the type label itself becomes the description.
        // PromoteContainersToSystem depends on this when it looks for "Service" or "Container".
        var resolvedDescription = typeLabel;
        if (!string.IsNullOrEmpty(bracketedTechnology))
        {
            resolvedDescription = bracketedDescription;
        }
        if (!string.IsNullOrEmpty(descAttr))
        {
            resolvedDescription = descAttr!;
        }

        // Decide if this cell represents a boundary
        // Include type labels that are boundary-forming (App Services, Company Partner)
        if (isContainer || IsBoundaryKind(typeLabel, style) || isLargeRegion)
        {
            var boundary = new C4ImportBoundary
            {
                Alias = canonicalAlias,
                Name = name,
                Description = string.IsNullOrEmpty(resolvedDescription) ? null : resolvedDescription,
                BoundaryType = c4BoundaryType ?? default,
                ParentAlias = IsRootParent(parent) ? null : parent,
                X = x,
                Y = y,
                Width = width,
                Height = height,
                SourceCellId = id,
            };

            model.Boundaries.Add(boundary);
        }
        else if (c4Kind is C4ElementKind.ActorPerson or C4ElementKind.ActorExternal)
        {
            // Actors get no technology or repository id; those values are only kept on containers.
            var actor = new C4ImportActor
            {
                Alias = canonicalAlias,
                Name = name,
                Description = resolvedDescription,
                ActorKind = c4Kind == C4ElementKind.ActorExternal
                    ? C4ImportActorKind.ExternalActor
                    : C4ImportActorKind.Person,
                BoundaryAlias = IsRootParent(parent) ? null : parent,
                X = x,
                Y = y,
                Width = width,
                Height = height,
                SourceCellId = id,
            };

            model.Actors.Add(actor);
        }
        else
        {
            var container = new C4ImportContainer
            {
                Alias = canonicalAlias,
                Name = name,
                Technology = resolvedTechnology,
                Description = resolvedDescription,
                C4ElementKind = c4Kind,
                BoundaryAlias = IsRootParent(parent) ? null : parent,
                X = x,
                Y = y,
                Width = width,
                Height = height,
                SourceCellId = id,
                RepositoryEntityId = repositoryEntityId,
            };

            model.Containers.Add(container);
        }
    }

    /// <summary>
    /// Each coordinate is parsed on its own, so a geometry may carry position without size. A cell
    /// with any value missing is skipped by the later geometric steps.
    /// </summary>
    private static (double? X, double? Y, double? Width, double? Height) ExtractGeometry(XElement cell)
    {
        var geometry = cell.Element("mxGeometry");
        if (geometry is null)
        {
            return (null, null, null, null);
        }

        var x = ParseDouble(geometry.Attribute("x")?.Value);
        var y = ParseDouble(geometry.Attribute("y")?.Value);
        var width = ParseDouble(geometry.Attribute("width")?.Value);
        var height = ParseDouble(geometry.Attribute("height")?.Value);

        return (x, y, width, height);
    }

    // ---------------------------------------------------------------------
    // Type label → C4ElementKind mapping
    // ---------------------------------------------------------------------

    private static C4ElementKind MapTypeLabel(
        string typeLabel,
        string style,
        bool hasChildren,
        C4ImportModel model)
    {
        if (string.IsNullOrWhiteSpace(typeLabel))
        {
            return C4ElementKind.System;
        }

        var trimmedLabel = typeLabel.Trim();

        if (trimmedLabel.Equals("System", StringComparison.OrdinalIgnoreCase))
        {
            return C4ElementKind.System;
        }

        if (trimmedLabel.Equals("Person", StringComparison.OrdinalIgnoreCase))
        {
            return C4ElementKind.ActorPerson;
        }

        if (trimmedLabel.Equals("Container", StringComparison.OrdinalIgnoreCase))
        {
            return C4ElementKind.ContainerApp;
        }

        if (trimmedLabel.Equals("Component", StringComparison.OrdinalIgnoreCase))
        {
            return C4ElementKind.Component;
        }

        // Domain-specific labels — map to nearest C4 kind
        if (trimmedLabel.Equals("Service", StringComparison.OrdinalIgnoreCase))
        {
            return C4ElementKind.ContainerApp;
        }

        if (trimmedLabel.Equals("External System", StringComparison.OrdinalIgnoreCase))
        {
            return C4ElementKind.SystemExternal;
        }

        if (trimmedLabel.Equals("API collection", StringComparison.OrdinalIgnoreCase))
        {
            return C4ElementKind.ApiCollection;
        }

        if (trimmedLabel.Equals("Logic Apps", StringComparison.OrdinalIgnoreCase))
        {
            return C4ElementKind.ContainerApp;
        }

        if (trimmedLabel.Equals("Storage Accounts", StringComparison.OrdinalIgnoreCase))
        {
            return C4ElementKind.ContainerDb;
        }

        if (trimmedLabel.Equals("API Management Services", StringComparison.OrdinalIgnoreCase))
        {
            return C4ElementKind.ContainerApp;
        }

        if (trimmedLabel.Equals("Table", StringComparison.OrdinalIgnoreCase))
        {
            return C4ElementKind.ComponentDb;
        }

        if (trimmedLabel.Equals("API Operation", StringComparison.OrdinalIgnoreCase))
        {
            return C4ElementKind.Component;
        }

        if (trimmedLabel.Equals("Workflow", StringComparison.OrdinalIgnoreCase))
        {
            return C4ElementKind.Component;
        }

        if (trimmedLabel.Equals("Server SFTP", StringComparison.OrdinalIgnoreCase))
        {
            return C4ElementKind.SystemExternal;
        }

        if (trimmedLabel.Equals("Environment", StringComparison.OrdinalIgnoreCase))
        {
            return C4ElementKind.ContainerApp;
        }

        if (trimmedLabel.Equals("Email", StringComparison.OrdinalIgnoreCase))
        {
            return C4ElementKind.SystemExternal;
        }

        // Boundary-forming labels → System or SystemExt based on container style
        if (trimmedLabel.Equals("App Services", StringComparison.OrdinalIgnoreCase))
        {
            // Container-styled cells with this label are also classed as boundaries by
            // ProcessVertex, so the System kind here only matters when that flag is false.
            return ResolveBoundaryOrSystemExt(hasChildren);
        }

        if (trimmedLabel.Equals("Company Partner", StringComparison.OrdinalIgnoreCase))
        {
            return ResolveBoundaryOrSystemExt(hasChildren);
        }

        // Handle unrecognized type labels
        return HandleUnknownTypeLabel(trimmedLabel, model);
    }

    private static C4ElementKind ResolveBoundaryOrSystemExt(bool hasChildren)
    {
        // Container-styled cells map to System; all others to System External.
        return hasChildren ? C4ElementKind.System : C4ElementKind.SystemExternal;
    }

    /// <summary>
    /// The warning quotes the trimmed label so it can be traced back to the shape.
    /// </summary>
    private static C4ElementKind HandleUnknownTypeLabel(string typeLabel, C4ImportModel model)
    {
        model.Warnings.Add($"Unknown draw.io type label '{typeLabel}' — defaulting to System.");
        return C4ElementKind.System;
    }

    /// <summary>
    /// True only when the label is App Services or Company Partner and the style has the same
    /// group, swimlane or container=1 markers that set isContainer in ProcessVertex.
    /// </summary>
    private static bool IsBoundaryKind(string typeLabel, string style)
    {
        // Boundary-type label presence confirms the shape is actually a boundary container
        var isBoundaryLabel = typeLabel.Trim() switch
        {
            _ when typeLabel.Trim().Equals("App Services", StringComparison.OrdinalIgnoreCase) => true,
            _ when typeLabel.Trim().Equals("Company Partner", StringComparison.OrdinalIgnoreCase) => true,
            _ => false,
        };

        return isBoundaryLabel && (
            style.Contains("group", StringComparison.OrdinalIgnoreCase)
            || style.Contains("swimlane", StringComparison.OrdinalIgnoreCase)
            || StyleContains(style, "container=1"));
    }

    /// <summary>
    /// Decides whether a shape is a boundary from style and size alone. Image shapes never qualify,
    /// dashed unfilled shapes always do, and otherwise the area must be strictly greater than
    /// BoundaryAreaThreshold. Shapes missing a width or height never qualify by size.
    /// </summary>
    private static bool IsGeometryBoundary(
        string style,
        double? width,
        double? height)
    {
        // Round-trip image cells must never be inferred as boundaries from geometry alone.
        if (StyleContains(style, "shape=image"))
        {
            return false;
        }

        // Boundary-styled shapes regardless of size
        if (IsStyledAsBoundary(style))
        {
            return true;
        }

        if (width.HasValue && height.HasValue)
        {
            var area = width.Value * height.Value;
            if (area > BoundaryAreaThreshold)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Both exact tokens dashed=1 and fillColor=none are required. Dashed with a fill, or unfilled
    /// without dashes, is not enough.
    /// </summary>
    private static bool IsStyledAsBoundary(string style)
    {
        if (string.IsNullOrWhiteSpace(style))
        {
            return false;
        }

        // A dashed box with transparent fill IS a boundary, regardless of size.
        var isDashed = StyleContains(style, "dashed=1");
        var isTransparent = StyleContains(style, "fillColor=none");
        return isDashed && isTransparent;
    }

    /// <summary>
    /// Lists every label that MapTypeLabel maps directly, except the two boundary-forming ones. A
    /// label added to MapTypeLabel needs adding here too if a large shape carrying it should stay
    /// an element.
    /// </summary>
    private static bool IsKnownLeafTypeLabel(string typeLabel)
    {
        if (string.IsNullOrWhiteSpace(typeLabel))
        {
            return false;
        }

        var trimmed = typeLabel.Trim();
        return trimmed.Equals("System", StringComparison.OrdinalIgnoreCase)
            || trimmed.Equals("Person", StringComparison.OrdinalIgnoreCase)
            || trimmed.Equals("Container", StringComparison.OrdinalIgnoreCase)
            || trimmed.Equals("Component", StringComparison.OrdinalIgnoreCase)
            || trimmed.Equals("Service", StringComparison.OrdinalIgnoreCase)
            || trimmed.Equals("External System", StringComparison.OrdinalIgnoreCase)
            || trimmed.Equals("API collection", StringComparison.OrdinalIgnoreCase)
            || trimmed.Equals("Logic Apps", StringComparison.OrdinalIgnoreCase)
            || trimmed.Equals("Storage Accounts", StringComparison.OrdinalIgnoreCase)
            || trimmed.Equals("API Management Services", StringComparison.OrdinalIgnoreCase)
            || trimmed.Equals("Table", StringComparison.OrdinalIgnoreCase)
            || trimmed.Equals("API Operation", StringComparison.OrdinalIgnoreCase)
            || trimmed.Equals("Workflow", StringComparison.OrdinalIgnoreCase)
            || trimmed.Equals("Server SFTP", StringComparison.OrdinalIgnoreCase)
            || trimmed.Equals("Environment", StringComparison.OrdinalIgnoreCase)
            || trimmed.Equals("Email", StringComparison.OrdinalIgnoreCase);
    }

    // ---------------------------------------------------------------------
    // Leaf node boundary resolution — geometry-based boundary membership
    // ---------------------------------------------------------------------

    private static void ResolveLeafNodeBoundaries(C4ImportModel model)
    {
        // Resolve missing parents of boundaries whose geometry is contained
        // within a larger boundary.
        ResolveBoundaryNesting(model);

        // Second pass: assign each leaf with geometry and no parent-attribute boundary to the
        // boundary its geometric center falls inside (none when it falls outside all boundaries).
        foreach (var container in model.Containers)
        {
            if (!container.X.HasValue || !container.Y.HasValue || !container.Width.HasValue
                || !container.Height.HasValue)
            {
                continue;
            }

            var centreX = container.X.Value + (container.Width.Value / 2.0);
            var centreY = container.Y.Value + (container.Height.Value / 2.0);

            // When no boundary contains the centre, the alias stays null and the leaf remains
            // top-level.
            var resolvedBoundary = container.BoundaryAlias is null
                ? ResolveParentBoundary(centreX, centreY, model.Boundaries, model)
                : null;
            container.BoundaryAlias = resolvedBoundary?.Alias ?? container.BoundaryAlias;
        }

        // Actors follow the same centre-point rule as containers.
        foreach (var actor in model.Actors)
        {
            if (!actor.X.HasValue || !actor.Y.HasValue || !actor.Width.HasValue
                || !actor.Height.HasValue)
            {
                continue;
            }

            var centreX = actor.X.Value + (actor.Width.Value / 2.0);
            var centreY = actor.Y.Value + (actor.Height.Value / 2.0);

            var resolvedBoundary = actor.BoundaryAlias is null
                ? ResolveParentBoundary(centreX, centreY, model.Boundaries, model)
                : null;
            actor.BoundaryAlias = resolvedBoundary?.Alias ?? actor.BoundaryAlias;
        }
    }

    /// <summary>
    /// System and SystemLandscape pages promote containers to systems, Container pages mark shell
    /// boundaries, and all other diagram types leave the model as it is.
    /// </summary>
    private static void NormalizeForDiagramTypeHint(
        C4ImportModel model,
        C4DiagramType hint,
        HashSet<string> explicitKindAliases)
    {
        if (hint is C4DiagramType.System or C4DiagramType.SystemLandscape)
        {
            PromoteContainersToSystem(model, explicitKindAliases);
            return;
        }

        if (hint == C4DiagramType.Container)
        {
            MarkSubjectShellCandidates(model);
        }
    }

    /// <summary>
    /// Only ContainerApp elements whose description is exactly "Service" or "Container" (ignoring
    /// case) and whose kind was not set by data-c4kind become System. In practice these are the
    /// cells whose type label line was one of those words.
    /// </summary>
    private static void PromoteContainersToSystem(
        C4ImportModel model,
        HashSet<string> explicitKindAliases)
    {
        foreach (var container in model.Containers)
        {
            if (explicitKindAliases.Contains(container.Alias))
            {
                continue;
            }

            if (container.C4ElementKind != C4ElementKind.ContainerApp)
            {
                continue;
            }

            if (!IsPromotableContainerLabel(container.Description))
            {
                continue;
            }

            container.C4ElementKind = C4ElementKind.System;
        }
    }

    private static bool IsPromotableContainerLabel(string description)
    {
        return description.Equals("Service", StringComparison.OrdinalIgnoreCase)
            || description.Equals("Container", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Marks only top-level boundaries that contain at least one container or boundary, comparing
    /// aliases case-insensitively. Actors alone do not count. This runs after geometric resolution,
    /// so children placed by geometry are included.
    /// </summary>
    private static void MarkSubjectShellCandidates(C4ImportModel model)
    {
        foreach (var boundary in model.Boundaries)
        {
            if (boundary.ParentAlias is not null)
            {
                continue;
            }

            var hasContainerChildren = model.Containers.Exists(
                c => string.Equals(c.BoundaryAlias, boundary.Alias, StringComparison.OrdinalIgnoreCase));
            var hasBoundaryChildren = model.Boundaries.Exists(
                b => string.Equals(b.ParentAlias, boundary.Alias, StringComparison.OrdinalIgnoreCase));

            if (hasContainerChildren || hasBoundaryChildren)
            {
                boundary.IsSubjectShellCandidate = true;
            }
        }
    }

    // ---------------------------------------------------------------------
    // Boundary nesting resolution (geometry-first, parent-fallback)
    // ---------------------------------------------------------------------

    private static void ResolveBoundaryNesting(C4ImportModel model)
    {
        // Sorting by ascending area lets the first qualifying match be the tightest enclosing
        // boundary.
        var sortedBoundaries = model.Boundaries
            .Where(b => b.X.HasValue && b.Y.HasValue && b.Width.HasValue && b.Height.HasValue)
            .OrderBy(b => b.Width!.Value * b.Height!.Value)
            .ToList();

        foreach (var outer in model.Boundaries)
        {
            // Skip boundaries that already have a valid parent
            if (!string.IsNullOrEmpty(outer.ParentAlias))
            {
                // A parent taken from the file's parent attribute is never overridden by geometry.
                continue;
            }

            // Skip boundaries without geometry (can't use geometric inference)
            if (!outer.X.HasValue || !outer.Y.HasValue || !outer.Width.HasValue || !outer.Height.HasValue)
            {
                continue;
            }

            var centreX = outer.X.Value + (outer.Width.Value / 2.0);
            var centreY = outer.Y.Value + (outer.Height.Value / 2.0);

            foreach (var inner in sortedBoundaries)
            {
                if (ReferenceEquals(inner, outer))
                {
                    continue;
                }

                var innerX = inner.X!.Value;
                var innerY = inner.Y!.Value;
                var innerRight = innerX + inner.Width!.Value;
                var innerBottom = innerY + inner.Height!.Value;

                // Edges count as inside; only the centre point is tested, not full containment.
                if (centreX >= innerX && centreX <= innerRight && centreY >= innerY && centreY <= innerBottom)
                {
                    var innerArea = inner.Width.Value * inner.Height.Value;
                    var outerArea = outer.Width.Value * outer.Height.Value;

                    if (innerArea > outerArea)
                    {
                        outer.ParentAlias = inner.Alias;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the smallest-area boundary whose rectangle contains the point, edges included, or
    /// null when none does. The list is filtered and re-sorted on every call.
    /// </summary>
    private static C4ImportBoundary? ResolveParentBoundary(
        double centreX,
        double centreY,
        List<C4ImportBoundary> boundaries,
        C4ImportModel model)
    {
        var sorted = boundaries
            .Where(b => b.X.HasValue && b.Y.HasValue && b.Width.HasValue && b.Height.HasValue)
            .OrderBy(b => b.Width!.Value * b.Height!.Value)
            .ToList();

        C4ImportBoundary? bestBoundary = null;
        var overlapCount = 0;

        foreach (var boundary in sorted)
        {
            var bx = boundary.X!.Value;
            var by = boundary.Y!.Value;
            var br = bx + boundary.Width!.Value;
            var bb = by + boundary.Height!.Value;

            if (centreX >= bx && centreX <= br && centreY >= by && centreY <= bb)
            {
                // A containing boundary that fully encloses the current best is treated as plain
                // nesting and is not counted. The first match is always counted, because there is
                // no best yet at that point.
                var enclosesBest = bestBoundary is not null
                    && bx <= bestBoundary.X!.Value && by <= bestBoundary.Y!.Value
                    && br >= bestBoundary.X.Value + bestBoundary.Width!.Value
                    && bb >= bestBoundary.Y.Value + bestBoundary.Height!.Value;
                if (!enclosesBest)
                {
                    overlapCount++;
                }

                // Keeps the first match, which is the smallest by area, while counting containing
                // boundaries that do not enclose it for the ambiguity warning.
                bestBoundary ??= boundary;
            }
        }

        // Multiple overlaps means ambiguous nesting — the smallest-area boundary is picked
        if (overlapCount > 1)
        {
            model.Warnings.Add(
                $"Node centre ({centreX}, {centreY}) falls inside {overlapCount} overlapping boundaries — " +
                $"smallest-area boundary '{bestBoundary!.Alias}' wins.");
        }

        return bestBoundary;
    }

    // ---------------------------------------------------------------------
    // Style-token utility
    // ---------------------------------------------------------------------

    private static bool StyleContains(string style, string token)
    {
        if (string.IsNullOrEmpty(style))
        {
            return false;
        }

        return style
            .Split(';', StringSplitOptions.None)
            .Any(part => part.Trim().Equals(token, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// The ids "0" and "1" are the draw.io root cell and default layer, so shapes under them, or
    /// with no parent at all, are treated as top-level.
    /// </summary>
    private static bool IsRootParent(string? parent)
    {
        return string.IsNullOrEmpty(parent)
            || parent == "0"
            || parent == "1";
    }

    private static double? ParseDouble(string? value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return null;
        }

        // Parsing uses the invariant culture, so "12.5" parses on any machine, while "12,5" yields
        // null and the value counts as missing geometry.
        if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
        {
            return null;
        }

        return result;
    }
}
