/*
 * Converts article markdown or HTML into plain text and records, for every stretch of output,
 * which source offset it came from, so that a plain-text hit can be traced back into the article.
 * Each markup construct becomes an Edit: a source range, a replacement string and the source
 * offset the replacement maps to. Emit sorts the edits, applies the ones that do not overlap an
 * earlier edit, and copies everything between them through Builder. Builder keeps the plain text,
 * the segment map and the headings; headings are then placed on plain offsets, either through
 * PlainOffsetOf for HTML or straight from the builder length for markdown. Markdown runs through
 * MarkdownState one line at a time, because fences and setext underlines depend on the lines
 * before them; HTML is handled in one pass over the whole text.
 */
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;

using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core.ContentSearch;

/// <summary>
/// Turns article markdown or HTML into plain text. Every plain character maps back to its
/// source offset, and the headings are collected with their anchors.
/// <para>
/// Text that is not markup is copied verbatim.
/// </para>
/// <para>
/// Markdown is scanned line by line following the CommonMark block rules. In HTML, tags are
/// structure (block tags become a line break), not content, and <c>&lt;script&gt;</c>/<c>&lt;style&gt;</c>
/// bodies are code the page runs, never prose.
/// </para>
/// </summary>
/// <seealso href="https://spec.commonmark.org/current/">CommonMark Specification</seealso>
/// <seealso href="https://github.com/xoofx/markdig">Markdig, implementation used by this application</seealso>
/// <seealso href="https://w3c.github.io/html-aria/#docconformance">ARIA and HTML Conformance 1.2</seealso>
/// <seealso href="https://www.w3.org/WAI/tips/text/">W3C - Text in accessible images</seealso>
/// <seealso href="https://www.unicode.org/versions/latest/core-spec/chapter-6/">Unicode Standard, Chapter 6 - Writing Systems and Punctuation</seealso>
public static partial class ContentTextNormalizer
{
    /// <summary>The single dispatch point every article-text caller must use.</summary>
    public static NormalizedText Normalize(
        string? text,
        ArticleContentType contentType,
        ContentSearchElements excluded = ContentSearchElements.None,
        IReadOnlyDictionary<string, string>? assetTitles = null)
    {
        // A null text is treated as empty, and every content type other than Html goes through the
        // markdown path.
        text ??= string.Empty;
        return contentType switch
        {
            ArticleContentType.Html => NormalizeHtml(text, excluded, assetTitles),
            _ => NormalizeMarkdown(text, excluded, assetTitles),
        };
    }

    /// <summary>
    /// Removes the markdown syntax line by line and keeps the content and the line breaks.
    /// Inline HTML tags in the markdown are removed as markup.
    /// </summary>
    /// <seealso href="https://spec.commonmark.org/current/">CommonMark Specification</seealso>
    public static NormalizedText NormalizeMarkdown(
        string? text,
        ContentSearchElements excluded = ContentSearchElements.None,
        IReadOnlyDictionary<string, string>? assetTitles = null)
    {
        text ??= string.Empty;
        // The builder maps into this same source string, so every offset a line handler passes on
        // is an absolute offset into the text.
        var state = new MarkdownState(new Builder(text), text, excluded, assetTitles);

        var lineStart = 0;
        // The condition uses <= so that an empty text, or a text ending in '\n', still produces
        // one final empty line, which resets the paragraph state for setext detection.
        while (lineStart <= text.Length)
        {
            var lf = text.IndexOf('\n', lineStart);
            var end = lf < 0 ? text.Length : lf;
            // A CRLF ending is cut back to the '\r'. For "a\r\nb" the first line is the range
            // 0..1, and the '\r' at offset 1 is never copied.
            var contentEnd = end > lineStart && text[end - 1] == '\r' ? end - 1 : end;

            state.ProcessLine(lineStart, contentEnd);

            if (lf < 0)
                break;
            // Only the '\n' is copied, so CRLF input becomes LF in the plain text, and each line
            // break maps to its own source offset.
            state.Builder.Copy(lf, 1);
            lineStart = lf + 1;
        }

        return state.Builder.Build();
    }

    public static NormalizedText NormalizeHtml(
        string? text,
        ContentSearchElements excluded = ContentSearchElements.None,
        IReadOnlyDictionary<string, string>? assetTitles = null)
    {
        text ??= string.Empty;
        var builder = new Builder(text);
        // An allocator per call keeps the anchor names of one document apart from those of any
        // other call.
        var anchors = new AnchorAllocator(AnchorRule.Reader);
        var edits = new List<Edit>();
        // Headings are kept as source ranges here because their plain offsets exist only once Emit
        // has run.
        var headings = new List<(int Level, int Start, int End, string? Id, string? Prefix)>();

        // Comments and script or style elements are removed first. Emit skips any later edit that
        // starts inside them, so their tags and entities never reach the output.
        foreach (Match match in HtmlSkipRegex().Matches(text))
            edits.Add(new Edit(match.Index, match.Length, string.Empty, match.Index));

        AddExcludedElementEdits(edits, text, 0, excluded);

        foreach (Match match in HtmlHeadingRegex().Matches(text))
        {
            // The heading pattern captures one digit from 1 to 6, so this parse cannot fail.
            var level = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
            var id = HtmlIdRegex().Match(match.Groups[2].Value);
            // A heading without an id whose text could change because of exclusions or asset
            // titles takes its anchor from a second pass with the default settings. This keeps the
            // anchor the same as when nothing is excluded, and the pass does not recurse again
            // because its own arguments are both at their defaults.
            var prefix = !id.Success && (excluded != ContentSearchElements.None || assetTitles != null)
                ? NormalizeHtml(match.Groups[3].Value).Text
                : null;
            headings.Add((level, match.Groups[3].Index, match.Groups[3].Index + match.Groups[3].Length,
                id.Success ? id.Groups[1].Value : null, prefix));
        }

        var inline = new InlineElements(excluded, null, assetTitles);
        foreach (Match tag in HtmlTagRegex().Matches(text))
        {
            var name = tag.Groups[1].Value.ToLowerInvariant();
            var closing = tag.Value.StartsWith("</", StringComparison.Ordinal);
            // Only closing block tags, plus br and hr, become a line break, so "<p>a</p><p>b</p>"
            // becomes "a\n\nb" with no break before the first paragraph.
            var block = name is "br" or "hr" || (closing && BlockTags.Contains(name));
            // A non-block tag that carries an asset token is replaced around the token instead of
            // being dropped, which keeps the token searchable.
            if (block || !TryKeepAssetReference(edits, text, 0, tag.Index, tag.Index + tag.Length, inline, true))
                edits.Add(new Edit(tag.Index, tag.Length, block ? "\n" : string.Empty, tag.Index));
        }

        // Tokens in plain text outside tags get the asset title inserted after them. A zero-length
        // insertion at the same offset as a longer replacement sorts after it in Emit and is
        // skipped there, so no title appears twice.
        AddAssetTitleEdits(edits, text, 0, inline);

        // Entities are decoded over the whole text. Those inside removed tags or skipped elements
        // start within an earlier edit and are dropped by Emit.
        AddEntityEdits(edits, text, 0, text.Length);
        Emit(builder, 0, text.Length, edits);

        foreach (var heading in headings)
        {
            // For "<h2>Intro</h2>" the content range 4..9 maps to plain 0..5, because the removed
            // "<h2>" leaves the copied "Intro" at plain 0 and the closing tag's pinned "\n" sits
            // at plain 5.
            var plainStart = builder.PlainOffsetOf(heading.Start);
            var plainEnd = builder.PlainOffsetOf(heading.End);
            builder.AddHeading(heading.Level, plainStart, plainEnd, heading.Start, heading.Id, anchors, heading.Prefix);
        }

        return builder.Build();
    }

    /// <summary>
    /// Renders inline markup over a line or table-cell slice into plain-text edits,
    /// including the element exclusion and asset titles: an excluded element leaves no
    /// character, while a searchable asset reference remains in its place.
    /// </summary>
    /// <seealso href="https://spec.commonmark.org/current/">CommonMark 6 - Inlines</seealso>
    /// <seealso href="https://www.w3.org/WAI/tips/text/#no-text-in-images">W3C - Different types of text alternatives</seealso>
    private static void EmitInline(Builder builder, string text, int start, int end, InlineElements inline)
    {
        // An empty or inverted range, such as a blank table cell or a heading with no text, emits
        // nothing.
        if (end <= start)
            return;

        var edits = new List<Edit>();
        // All regexes run on the slice, so every match index is shifted by start to turn it back
        // into a source offset.
        var slice = text[start..end];
        AddExcludedElementEdits(edits, slice, start, inline.Excluded);

        // Raw HTML in markdown is removed whole before links are looked for; a link match inside a
        // tag starts within that tag's edit and is skipped by Emit.
        foreach (Match tag in HtmlCommentOrTagRegex().Matches(slice))
        {
            if (!TryKeepAssetReference(edits, slice, start, tag.Index, tag.Index + tag.Length, inline, true))
                edits.Add(new Edit(start + tag.Index, tag.Length, string.Empty, start + tag.Index));
        }

        foreach (Match link in ImageOrLinkRegex().Matches(slice))
        {
            // An excluded image or file link leaves no character at all, not even its label.
            if (inline.IsExcluded(link))
            {
                edits.Add(new Edit(start + link.Index, link.Length, string.Empty, start + link.Index));
                continue;
            }

            // Target and image title are markdown syntax: removed, the text (or alt) kept.
            var label = link.Groups[1];
            // This removes "[" or "![", so the length is 1 or 2, and leaves the label as text.
            edits.Add(new Edit(start + link.Index, label.Index - link.Index, string.Empty, start + link.Index));
            var labelEnd = label.Index + label.Length;
            // Only an inline target is searched for an asset token. For "[Doc](x/ID)" with a title
            // known for ID, the result is "Doc ID Title", because "](" becomes a space and the
            // rest after the id becomes " Title".
            if (!link.Groups[2].Success || !TryKeepAssetReference(edits, slice, start, labelEnd, link.Index + link.Length, inline, false))
                edits.Add(new Edit(start + labelEnd, link.Index + link.Length - labelEnd, string.Empty, start + labelEnd));
        }

        AddAssetTitleEdits(edits, slice, start, inline);

        // Emphasis, strikethrough and stray backtick markers are removed as plain deletions, even
        // if they never pair up.
        foreach (Match marker in InlineMarkupRegex().Matches(slice))
            edits.Add(new Edit(start + marker.Index, marker.Length, string.Empty, start + marker.Index));

        // The entity pass slices the text itself, so it gets the whole text with the range instead
        // of the slice.
        AddEntityEdits(edits, text, start, end);
        // This must run last, after every other edit exists, so that it can remove the ones that
        // fall inside code spans.
        ProtectCodeSpans(edits, slice, start, HtmlCommentOrTagRegex().Matches(slice));
        Emit(builder, start, end, edits);
    }

    /// <summary>
    /// A code span is source code, not prose: every edit inside it is dropped and only its
    /// fences (with one padding space on each side, when present) are removed. A span starting
    /// inside a tag is no span.
    /// </summary>
    /// <seealso href="https://spec.commonmark.org/current/#code-spans">CommonMark 6.1 - Code spans</seealso>
    private static void ProtectCodeSpans(List<Edit> edits, string slice, int start, MatchCollection tags)
    {
        // Spans are collected first, and the edits are rewritten only after that, once all span
        // ranges are known.
        var spans = new List<Match>();
        var span = CodeSpanRegex().Match(slice);
        while (span.Success)
        {
            var at = span.Index;
            // A backtick run inside a tag, for example in an attribute value, does not start a
            // span; the search starts again just after that opening run.
            if (tags.Any(t => t.Index < at && at < t.Index + t.Length))
            {
                span = CodeSpanRegex().Match(slice, at + span.Groups["open"].Length);   // inside a tag: no span there
                continue;
            }

            spans.Add(span);
            span = span.NextMatch();
        }

        if (spans.Count == 0)
            return;

        // Every edit starting inside a span goes, so the code stays as written.
        edits.RemoveAll(e => spans.Exists(s => start + s.Index <= e.Start && e.Start < start + s.Index + s.Length));
        // Each span loses only its fences. An edit that starts before a span and reaches into it
        // is not removed by the step above.
        foreach (var codeSpan in spans)
        {
            var opening = start + codeSpan.Index;
            var body = codeSpan.Groups["body"].Value;
            // One space is stripped from each side only when both sides have one and the body is
            // not all spaces. For "`` a ``" the body " a " gives trim 1, removed 3, and edits at 0
            // and 4 with length 3 each, so "a" remains; "`x`" removes one backtick on each side.
            var trim = body.Length > 2 && body[0] == ' ' && body[^1] == ' ' && !string.IsNullOrWhiteSpace(body) ? 1 : 0;
            var removed = codeSpan.Groups["open"].Length + trim;
            edits.Add(new Edit(opening, removed, string.Empty, opening));   // opening fence
            var closing = opening + codeSpan.Length - removed;
            edits.Add(new Edit(closing, removed, string.Empty, closing));   // closing fence
        }
    }

    /// <summary>
    /// Removes the tokens of the excluded element kinds, and with files excluded also the
    /// HTML anchors that link to a file.
    /// </summary>
    /// <seealso href="https://www.w3.org/WAI/tips/text/#no-text-in-images">W3C - Different types of text alternatives</seealso>
    private static void AddExcludedElementEdits(List<Edit> edits, string slice, int start, ContentSearchElements excluded)
    {
        // Every match is removed with no replacement, so the excluded token leaves nothing in the
        // plain text.
        void RemoveAll(Regex regex)
        {
            foreach (Match match in regex.Matches(slice))
                edits.Add(new Edit(start + match.Index, match.Length, string.Empty, start + match.Index));
        }

        // Icons cover both the shortcode form and NdxTokenRegex tokens.
        if (excluded.HasFlag(ContentSearchElements.Icons))
        {
            RemoveAll(IconShortcodeRegex());
            RemoveAll(ArticleReferenceTokens.NdxTokenRegex);
        }

        if (excluded.HasFlag(ContentSearchElements.Images))
            RemoveAll(ArticleReferenceTokens.NdiTokenRegex);

        if (excluded.HasFlag(ContentSearchElements.Files))
        {
            RemoveAll(ArticleReferenceTokens.NdfTokenRegex);
            // A whole HTML anchor, its link text included, is removed when its href is a file
            // target; anchors to anything else stay and have only their tags stripped later.
            foreach (Match anchor in HtmlAnchorRegex().Matches(slice))
            {
                if (IsFileTarget(anchor.Groups[1].Value))
                    edits.Add(new Edit(start + anchor.Index, anchor.Length, string.Empty, start + anchor.Index));
            }
        }
    }

    /// <summary>
    /// Keeps a searchable asset token found in the markup range: the markup before it becomes a
    /// space, the markup after it the asset's title.
    /// </summary>
    /// <returns>true if an asset token was found and kept.</returns>
    /// <seealso href="https://www.w3.org/WAI/tips/text/#no-text-in-images">W3C - Different types of text alternatives</seealso>
    /// <seealso href="https://www.w3.org/WAI/WCAG22/Understanding/non-text-content">W3C - Understanding Non-text Content</seealso>
    private static bool TryKeepAssetReference(List<Edit> edits, string slice, int start, int from, int to, InlineElements inline, bool spaceAfter)
    {
        // With no title map, asset tokens get no special handling and the surrounding tag or
        // target is removed like any other markup.
        if (inline.AssetTitles == null)
            return false;

        // Image tokens are tried before file tokens, and only the first kind found in the range is
        // kept.
        foreach (var gid in SearchedAssetTokens(inline.Excluded))
        {
            // The search is limited to the range from..to, so a token elsewhere in the slice is
            // not picked up here.
            var match = gid.Match(slice, from, to - from);
            if (!match.Success)
                continue;

            var id = match.Groups[1];
            var idEnd = id.Index + id.Length;
            // markup before the token becomes a space
            edits.Add(new Edit(start + from, id.Index - from, " ", start + from));
            // markup after the token becomes the asset's title, when it has one
            var replacement = inline.AssetTitles.TryGetValue(id.Value, out var title) && !string.IsNullOrWhiteSpace(title)
                ? " " + title
                : string.Empty;
            // With spaceAfter, as for HTML tags, a space follows the title so the next word does
            // not run into it. A markdown target ends at the link, so no space is added. For a tag
            // at 0..30 with the id at 10..15, the edits are (0, 10, " ") and (15, 15, " Title ").
            edits.Add(new Edit(start + idEnd, to - idEnd, spaceAfter ? replacement + " " : replacement, start + idEnd));
            return true;
        }

        return false;
    }

    private static void AddAssetTitleEdits(List<Edit> edits, string slice, int start, InlineElements inline)
    {
        // An empty map returns early here, while TryKeepAssetReference checks only for null; a
        // token without a usable title gets nothing added after it.
        if (inline.AssetTitles == null || inline.AssetTitles.Count == 0)
            return;

        foreach (var gid in SearchedAssetTokens(inline.Excluded))
        {
            foreach (Match match in gid.Matches(slice))
            {
                if (!inline.AssetTitles.TryGetValue(match.Groups[1].Value, out var title) || string.IsNullOrWhiteSpace(title))
                    continue;

                // The title is inserted right after the whole token match, as a zero-length edit.
                var at = start + match.Index + match.Length;
                edits.Add(new Edit(at, 0, " " + title, at));
            }
        }
    }

    /// <summary>Token patterns of the asset kinds that are not excluded.</summary>
    private static IEnumerable<Regex> SearchedAssetTokens(ContentSearchElements excluded)
    {
        // An excluded asset kind is removed by AddExcludedElementEdits, so it is never searched
        // for a title.
        if (!excluded.HasFlag(ContentSearchElements.Images))
            yield return ArticleReferenceTokens.NdiTokenRegex;

        if (!excluded.HasFlag(ContentSearchElements.Files))
            yield return ArticleReferenceTokens.NdfTokenRegex;
    }

    /// <summary>A file token target or a shared-asset file download path, optionally in angle brackets.</summary>
    /// <seealso href="https://spec.commonmark.org/current/#links">CommonMark - Links and angle-bracket destinations</seealso>
    public static bool IsFileTarget(string? target)
    {
        // Whitespace is trimmed first and then angle brackets, so " <target> " is tested as
        // "target"; a null target tests as empty and matches neither check.
        var trimmed = (target ?? string.Empty).Trim().Trim('<', '>');
        // The shared-asset pattern is not anchored, so a full URL that contains the download path
        // also counts as a file target.
        return trimmed.StartsWith("{ndf}/", StringComparison.OrdinalIgnoreCase)
               || SharedAssetFileRegex().IsMatch(trimmed);
    }

    /// <summary>Reference link definitions, lower-cased label to target, for resolving reference links.</summary>
    /// <seealso href="https://spec.commonmark.org/current/#link-reference-definitions">CommonMark 4.7 - Link reference definitions</seealso>
    private static Dictionary<string, string> LinkDefinitions(string text)
    {
        // Keys are lower-cased before they are stored, so ordinal comparison still gives
        // case-insensitive labels, and TryAdd keeps the first definition of a label.
        var definitions = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (Match definition in LinkDefinitionCaptureRegex().Matches(text))
            definitions.TryAdd(definition.Groups[1].Value.Trim().ToLowerInvariant(), definition.Groups[2].Value);
        return definitions;
    }

    /// <summary>Entities to the character they represent, only within the given range.</summary>
    /// <seealso href="https://spec.commonmark.org/current/#entity-and-numeric-character-references">CommonMark 2.5 - Entity and numeric character references</seealso>
    private static void AddEntityEdits(List<Edit> edits, string text, int start, int end)
    {
        // Match indexes are relative to the range, so start is added back to them.
        foreach (Match entity in EntityRegex().Matches(text[start..end]))
        {
            var decoded = WebUtility.HtmlDecode(entity.Value);
            // An entity name that decodes to itself stays in the text as written, for example an
            // unknown "&foo;".
            if (!string.Equals(decoded, entity.Value, StringComparison.Ordinal))
                edits.Add(new Edit(start + entity.Index, entity.Length, decoded, start + entity.Index));
        }
    }

    /// <summary>Apply the edits in ascending order, everything else copied verbatim.</summary>
    private static void Emit(Builder builder, int start, int end, List<Edit> edits)
    {
        // Edits are sorted by start, and the longer edit comes first at the same start, so a
        // removal or replacement wins over an insertion at that offset.
        edits.Sort((a, b) => a.Start != b.Start ? a.Start.CompareTo(b.Start) : b.Length.CompareTo(a.Length));
        var cursor = start;
        foreach (var (editStart, length, replacement, sourceOffset) in edits)
        {
            // An edit starting inside an earlier applied edit is dropped in full, even if it
            // reaches past that edit's end.
            if (editStart < cursor)   // overlaps an earlier edit
                continue;

            // The source between applied edits is copied verbatim, and Copy ignores a zero length
            // when two edits touch.
            builder.Copy(cursor, editStart - cursor);
            if (replacement.Length > 0)
                builder.Replace(replacement, sourceOffset);
            // A zero-length insertion leaves the cursor where it was, so the source text after it
            // is still copied.
            cursor = editStart + length;
        }

        // Whatever follows the last edit, up to the end of the range, is copied unchanged.
        builder.Copy(cursor, end - cursor);
    }

    /// <summary>Fence line (``` or ~~~) opening or closing a fenced code block.</summary>
    /// <seealso href="https://spec.commonmark.org/current/#fenced-code-blocks">CommonMark 4.5 - Fenced code blocks</seealso>
    [GeneratedRegex(@"^\s{0,3}(`{3,}|~{3,})")]
    private static partial Regex FenceRegex();

    /// <seealso href="https://spec.commonmark.org/current/">CommonMark 4.3 - Setext headings</seealso>
    [GeneratedRegex(@"^\s{0,3}(=+|-+)\s*$")]
    private static partial Regex SetextRegex();

    /// <seealso href="https://spec.commonmark.org/current/">CommonMark 4.1 - Thematic breaks</seealso>
    [GeneratedRegex(@"^\s{0,3}(?:(?:\*\s*){3,}|(?:-\s*){3,}|(?:_\s*){3,})$")]
    private static partial Regex ThematicBreakRegex();

    /// <seealso href="https://spec.commonmark.org/current/#link-reference-definitions">CommonMark 4.7 - Link reference definitions</seealso>
    [GeneratedRegex(@"^\s{0,3}\[[^\]]+\]:\s*\S+")]
    private static partial Regex LinkDefinitionRegex();

    /// <seealso href="https://github.github.com/gfm/">GitHub Flavored Markdown - Tables</seealso>
    [GeneratedRegex(@"^(?=[^-]*-)(?=[^|]*\|)[\s|:-]+$")]
    private static partial Regex TableDelimiterRegex();

    /// <summary>One block quote marker with up to three leading spaces, matched repeatedly for nesting.</summary>
    /// <seealso href="https://spec.commonmark.org/current/#block-quotes">CommonMark 5.1 - Block quotes</seealso>
    [GeneratedRegex(@"\G\s{0,3}>\s?")]
    private static partial Regex BlockquoteRegex();

    /// <summary>List marker up to a task item's checkbox (GFM); the numeric marker has 1–9 digits.</summary>
    /// <seealso href="https://spec.commonmark.org/current/#list-items">CommonMark 5.2 - List items</seealso>
    /// <seealso href="https://github.github.com/gfm/">GitHub Flavored Markdown - Task list items</seealso>
    [GeneratedRegex(@"\G\s*(?:[-*+]|\d{1,9}[.)])\s+(?:\[[ xX]\]\s+)?")]
    private static partial Regex ListMarkerRegex();

    /// <seealso href="https://spec.commonmark.org/current/#atx-headings">CommonMark 4.2 - ATX headings</seealso>
    [GeneratedRegex(@"\G\s{0,3}(#{1,6})(?:\s+|$)")]
    private static partial Regex AtxHeadingRegex();

    /// <summary>
    /// This trailing run of '#' is the closing sequence of an ATX heading; it needs whitespace
    /// before it and may have only whitespace after it.
    /// </summary>
    [GeneratedRegex(@"\s+#+\s*$")]
    private static partial Regex AtxClosingRegex();

    /// <summary>
    /// An HTML comment or tag inside markdown: removed as a whole and never
    /// scanned for markup, otherwise an attribute value would become link text.
    /// </summary>
    /// <seealso href="https://spec.commonmark.org/current/#raw-html">CommonMark 6.6 - Raw HTML</seealso>
    [GeneratedRegex("<!--.*?-->|</?[A-Za-z][^<>]*>")]
    private static partial Regex HtmlCommentOrTagRegex();

    /// <seealso href="https://spec.commonmark.org/current/">CommonMark 6.3 - Links and 6.4 - Images</seealso>
    [GeneratedRegex(@"!?\[([^\[\]]*)\](?:\(([^)]*)\)|\[([^\]]*)\])")]
    private static partial Regex ImageOrLinkRegex();

    /// <seealso href="https://spec.commonmark.org/current/#link-reference-definitions">CommonMark 4.7 - Link reference definitions</seealso>
    [GeneratedRegex(@"^\s{0,3}\[([^\]]+)\]:\s*(\S+)", RegexOptions.Multiline)]
    private static partial Regex LinkDefinitionCaptureRegex();

    /// <summary>Font Awesome icon shortcode, both <c>:fa-name:</c> and <c>:fas fa-name:</c> forms.</summary>
    [GeneratedRegex(@":(?:fa[a-z]{0,2} )?fa-[a-z0-9-]+:", RegexOptions.IgnoreCase)]
    private static partial Regex IconShortcodeRegex();

    /// <summary>
    /// This exposes the same generated icon pattern to the rest of the assembly.
    /// </summary>
    internal static Regex IconShortcode => IconShortcodeRegex();

    /// <summary>
    /// Group 1 is the href value in either kind of quote. Singleline lets the link text span lines,
    /// and the lazy body stops at the first closing "&lt;/a&gt;".
    /// </summary>
    [GeneratedRegex(@"<a\b[^>]*?\bhref\s*=\s*[""']([^""']*)[""'][^>]*>.*?</a\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    private static partial Regex HtmlAnchorRegex();

    /// <summary>Shared-asset file download path, by id or by name.</summary>
    /// <seealso href="https://html.spec.whatwg.org/">WHATWG HTML - Attributes and URLs</seealso>
    [GeneratedRegex(@"/api/SharedAssets/(?:name/)?[A-Za-z0-9_-]+/File\b", RegexOptions.IgnoreCase)]
    private static partial Regex SharedAssetFileRegex();

    /// <summary>A code span: opening and closing backtick runs of the same length.</summary>
    /// <seealso href="https://spec.commonmark.org/current/#code-spans">CommonMark 6.1 - Code spans</seealso>
    [GeneratedRegex("(?<!`)(?<open>`+)(?!`)(?<body>.+?)(?<!`)\\k<open>(?!`)")]
    private static partial Regex CodeSpanRegex();

    /// <summary>Backtick runs, emphasis and strikethrough delimiters; underscores only at word edges.</summary>
    /// <seealso href="https://spec.commonmark.org/current/">CommonMark 6.1 - Code spans and 6.2 - Emphasis and strong emphasis</seealso>
    [GeneratedRegex("`+|\\*{1,3}|~~|(?<![\\p{L}\\p{Nd}])_{1,3}|_{1,3}(?![\\p{L}\\p{Nd}])")]
    private static partial Regex InlineMarkupRegex();

    /// <summary>Numeric and named HTML entities.</summary>
    /// <seealso href="https://spec.commonmark.org/current/#entity-and-numeric-character-references">CommonMark 2.5 - Entity and numeric character references</seealso>
    [GeneratedRegex("&(?:#\\d{1,7}|#x[0-9A-Fa-f]{1,6}|[A-Za-z][A-Za-z0-9]{1,31});")]
    private static partial Regex EntityRegex();

    /// <summary>Elements that are not part of the text to be read at all.</summary>
    [GeneratedRegex("<!--.*?-->|<script\\b[^>]*>.*?</script\\s*>|<style\\b[^>]*>.*?</style\\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    private static partial Regex HtmlSkipRegex();

    /// <summary>
    /// Group 1 is the level, group 2 the attributes and group 3 the content, which runs lazily to
    /// the closing tag of the same level through the \1 backreference.
    /// </summary>
    [GeneratedRegex(@"<h([1-6])\b([^>]*)>(.*?)</h\1\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    private static partial Regex HtmlHeadingRegex();

    /// <summary>
    /// The id must be non-empty and quoted, and group 1 becomes the heading's explicit anchor.
    /// </summary>
    [GeneratedRegex(@"\bid\s*=\s*[""']([^""']+)[""']", RegexOptions.IgnoreCase)]
    private static partial Regex HtmlIdRegex();

    /// <summary>Start and end tags, capturing the tag name.</summary>
    /// <seealso href="https://html.spec.whatwg.org/#syntax-start-tag">WHATWG HTML - Start tags</seealso>
    [GeneratedRegex("</?([A-Za-z][A-Za-z0-9]*)\\b[^<>]*>")]
    private static partial Regex HtmlTagRegex();

    /// <summary>
    /// Names are compared in lower case because tag names are lower-cased before the lookup.
    /// Opening block tags are still removed with no line break.
    /// </summary>
    private static readonly HashSet<string> BlockTags = new(StringComparer.Ordinal)
    {
        "p", "div", "li", "tr", "h1", "h2", "h3", "h4", "h5", "h6",
        "blockquote", "pre", "section", "article", "td", "th", "dt", "dd", "ul", "ol",
        "table", "header", "footer", "nav", "aside",
    };

    /// <summary>Follows the document's scanning sequence; fences and reference definitions hide their contents.</summary>
    /// <seealso href="https://spec.commonmark.org/current/">CommonMark Specification</seealso>
    private sealed class MarkdownState(Builder builder, string text, ContentSearchElements excluded, IReadOnlyDictionary<string, string>? assetTitles)
    {
        private readonly string _text = text;
        /// <summary>
        /// The link definitions are built only when files are excluded, because only the file check
        /// in IsExcluded reads them.
        /// </summary>
        private readonly InlineElements _inline = new(
            excluded,
            excluded.HasFlag(ContentSearchElements.Files) ? LinkDefinitions(text) : null,
            assetTitles);
        private readonly AnchorAllocator _anchors = new(AnchorRule.Markdig);
        /// <summary>
        /// The marker is non-null while inside a fenced block, and holds the run that opened it.
        /// </summary>
        private string? _fenceMarker;
        /// <summary>
        /// These three fields describe the previous line, which a setext underline turns into a
        /// heading.
        /// </summary>
        private bool _previousIsParagraph;
        private int _previousPlainStart = -1;
        private int _previousSourceStart = -1;
        private int _previousSourceEnd = -1;

        public Builder Builder { get; } = builder;

        public void ProcessLine(int lineStart, int contentEnd)
        {
            var line = _text[lineStart..contentEnd];
            // The builder length before this line is where the line's plain text starts, and
            // becomes the heading start if a setext underline follows.
            var lineOutputStart = Builder.Length;
            var emittedParagraph = false;

            // Fence lines themselves emit nothing, but the line break after them is still copied
            // by the caller.
            if (!TryToggleFence(line))
            {
                if (_fenceMarker != null)
                {
                    // Lines inside a fence are code and are copied verbatim, with no inline markup
                    // removed.
                    Builder.Copy(lineStart, contentEnd - lineStart);
                }
                else if (_previousIsParagraph && SetextRegex().IsMatch(line))
                {
                    // SetextRegex guarantees a non-blank line, so [0] is safe. "Title" followed by
                    // "===" marks "Title" as level 1, from the previous line's plain start to the
                    // current builder length, with that line's source start.
                    var setextPrefix = _inline.Excluded != ContentSearchElements.None || _inline.AssetTitles != null
                        ? InlineText(_previousSourceStart, _previousSourceEnd)
                        : null;
                    Builder.MarkHeading(line.TrimStart()[0] == '=' ? 1 : 2, _previousPlainStart, _previousSourceStart, _anchors, setextPrefix);
                }
                else if (!TableDelimiterRegex().IsMatch(line))
                {
                    // Delimiter rows, link definitions and thematic breaks emit nothing, but their
                    // line break is still copied.
                    if (line.TrimStart().StartsWith('|'))
                        EmitTableRow(line, lineStart);
                    else if (!LinkDefinitionRegex().IsMatch(line) && !ThematicBreakRegex().IsMatch(line))
                        emittedParagraph = EmitTextLine(line, lineStart, lineOutputStart);
                }
            }

            // This state is updated on every line, so a blank or skipped line ends the paragraph
            // and a following "---" is a thematic break instead of a setext underline.
            _previousPlainStart = lineOutputStart;
            _previousSourceStart = lineStart;
            _previousSourceEnd = contentEnd;
            _previousIsParagraph = emittedParagraph;
        }

        private bool TryToggleFence(string line)
        {
            var fence = FenceRegex().Match(line);
            if (!fence.Success)
                return false;

            // The first fence line opens a block with exactly the run it used.
            if (_fenceMarker == null)
            {
                _fenceMarker = fence.Groups[1].Value;
                return true;
            }

            // A line closes the block when it starts with the opening marker, so a longer run of
            // the same character closes it too, while a fence of the other character stays inside
            // as code.
            if (line.TrimStart().StartsWith(_fenceMarker, StringComparison.Ordinal))
            {
                _fenceMarker = null;
                return true;
            }

            return false;
        }

        private bool EmitTextLine(string line, int lineStart, int plainLineStart)
        {
            var contentStart = StripBlockPrefixes(line);
            var contentEnd = line.Length;
            var headingLevel = 0;
            // The heading marker is matched after any block quote or list prefix, so "> ## Title"
            // is a heading and "#Title" is not.
            var heading = AtxHeadingRegex().Match(line, contentStart);
            if (heading.Success)
            {
                headingLevel = heading.Groups[1].Length;
                contentStart += heading.Length;
                // A closing sequence needs a space before it ("## foo#" keeps its '#').
                var closing = AtxClosingRegex().Match(line, contentStart);
                if (closing.Success)
                    contentEnd = closing.Index;
            }

            // With no exclusions and no asset titles the plain heading text already equals the
            // default rendering, so no separate anchor text is needed.
            var headingPrefix = headingLevel > 0 && (_inline.Excluded != ContentSearchElements.None || _inline.AssetTitles != null)
                ? InlineText(lineStart + contentStart, lineStart + contentEnd)
                : null;
            EmitInline(Builder, _text, lineStart + contentStart, lineStart + contentEnd, _inline);
            // This is read before MarkHeading, and tells whether the line produced any plain
            // characters.
            var emitted = Builder.Length > plainLineStart;

            if (headingLevel > 0)
            {
                // The source offset is the start of the line, not of its content. A heading is
                // never a paragraph, so it cannot take a setext underline.
                Builder.MarkHeading(headingLevel, plainLineStart, lineStart, _anchors, headingPrefix);
                return false;
            }

            // Only unprefixed, non-blank lines that emit text count as paragraphs, so "- item"
            // followed by "---" does not make a heading.
            return emitted && contentStart == 0 && !string.IsNullOrWhiteSpace(line);
        }

        private void EmitTableRow(string line, int lineStart)
        {
            // The leading pipe is skipped; the line is known to contain one because it starts with
            // '|' after trimming.
            var cellStart = line.IndexOf('|') + 1;
            var first = true;
            for (var i = cellStart; i <= line.Length; i++)
            {
                // A pipe preceded by a backslash does not split cells, and the backslash is kept
                // in the cell text. The loop runs one step past the end to close the last cell.
                if (i < line.Length && (line[i] != '|' || line[i - 1] == '\\'))
                    continue;

                var s = cellStart;
                var e = i;
                while (s < e && char.IsWhiteSpace(line[s]))
                    s++;
                while (e > s && char.IsWhiteSpace(line[e - 1]))
                    e--;

                if (e > s)
                {
                    // For "| a | b |" the result is "a · b". The separator is pinned to the source
                    // offset of the pipe before "b", and empty cells add neither text nor a
                    // separator.
                    if (!first)
                        Builder.Replace(" · ", lineStart + cellStart - 1);

                    EmitInline(Builder, _text, lineStart + s, lineStart + e, _inline);
                    first = false;
                }

                cellStart = i + 1;
            }
        }

        private string InlineText(int start, int end)
        {
            // A throwaway builder over the same source renders the text with default settings,
            // leaving the main output untouched.
            var builder = new Builder(_text);
            EmitInline(builder, _text, start, end, InlineElements.All);
            return builder.Text;
        }

        /// <summary>Block quotes and list markers of a line, including task lists.</summary>
        /// <seealso href="https://spec.commonmark.org/current/#block-quotes">CommonMark 5.1 - Block quotes</seealso>
        /// <seealso href="https://spec.commonmark.org/current/#list-items">CommonMark 5.2 - List items</seealso>
        /// <seealso href="https://docs.github.com/en/get-started/writing-on-github/working-with-advanced-formatting/about-task-lists">GitHub Flavored Markdown - About task lists</seealso>
        private static int StripBlockPrefixes(string line)
        {
            var index = 0;
            // Nested quotes are removed one marker at a time; \G keeps each match at the current
            // index. "> > - [x] done" gives 4 after the quotes and 10 after the list marker.
            var quote = BlockquoteRegex().Match(line, index);
            while (quote.Success)
            {
                index += quote.Length;
                quote = BlockquoteRegex().Match(line, index);
            }

            var list = ListMarkerRegex().Match(line, index);
            return list.Success ? index + list.Length : index;
        }
    }

    /// <summary>Exclusion settings, reference link definitions and asset titles used while rendering inlines.</summary>
    private sealed class InlineElements(
        ContentSearchElements excluded,
        Dictionary<string, string>? definitions,
        IReadOnlyDictionary<string, string>? assetTitles)
    {
        private readonly Dictionary<string, string>? _definitions = definitions;

        /// <summary>
        /// These default settings, with nothing excluded, no definitions and no asset titles, are
        /// used to render anchor text.
        /// </summary>
        public static readonly InlineElements All = new(ContentSearchElements.None, null, null);

        public ContentSearchElements Excluded { get; } = excluded;

        public IReadOnlyDictionary<string, string>? AssetTitles { get; } = assetTitles;

        /// <summary>An image is excluded with images; a link with files when its target, direct or by reference, is a file.</summary>
        /// <seealso href="https://spec.commonmark.org/current/#links">CommonMark 6.3 - Links</seealso>
        /// <seealso href="https://spec.commonmark.org/current/#images">CommonMark 6.4 - Images</seealso>
        public bool IsExcluded(Match imageOrLink)
        {
            // An image is decided by the image exclusion alone, whatever its target.
            if (imageOrLink.Value.StartsWith('!'))
                return Excluded.HasFlag(ContentSearchElements.Images);

            if (!Excluded.HasFlag(ContentSearchElements.Files))
                return false;

            if (imageOrLink.Groups[2].Success)
                return IsFileTarget(imageOrLink.Groups[2].Value.Split(' ', 2)[0]);

            // For a reference link the explicit label is used, or the link text itself for a
            // collapsed "[x][]".
            var label = imageOrLink.Groups[3].Value.Length > 0 ? imageOrLink.Groups[3].Value : imageOrLink.Groups[1].Value;
            return _definitions != null && _definitions.TryGetValue(label.Trim().ToLowerInvariant(), out var target) && IsFileTarget(target);
        }
    }

    /// <summary>
    /// Start and Length are the removed source range; SourceOffset is the single source offset that
    /// every character of Replacement maps to.
    /// </summary>
    private readonly record struct Edit(int Start, int Length, string Replacement, int SourceOffset);

    private sealed class Builder(string source)
    {
        private readonly string _source = source;
        private readonly System.Text.StringBuilder _text = new();
        /// <summary>
        /// Segments are added in plain-text order, and their source offsets rise with them because
        /// emission walks the source forward.
        /// </summary>
        private readonly List<NormalizedText.Segment> _segments = [];
        private readonly List<HeadingInfo> _headings = [];

        public int Length => _text.Length;

        public string Text => _text.ToString();

        public void Copy(int sourceStart, int length)
        {
            // Zero-length copies leave no empty segment in the map.
            if (length <= 0)
                return;

            _segments.Add(new NormalizedText.Segment(_text.Length, sourceStart, length, Pinned: false));
            _text.Append(_source, sourceStart, length);
        }

        /// <summary>
        /// Emit synthetic text. Its source offset is pinned: every character of it maps
        /// to that one source offset.
        /// </summary>
        public void Replace(string replacement, int sourceOffset)
        {
            _segments.Add(new NormalizedText.Segment(_text.Length, sourceOffset, replacement.Length, Pinned: true));
            _text.Append(replacement);
        }

        /// <summary>
        /// Plain offset for a source offset. A pinned segment catches every offset up to its
        /// origin; a copied segment maps by position within its span.
        /// </summary>
        public int PlainOffsetOf(int sourceOffset)
        {
            // This is a linear scan in emission order. For "<p>Hi</p>" the segments are a copy
            // (plain 0, source 3, length 2) and a pinned "\n" (plain 2, source 5): offset 3 maps
            // to 0, offset 5 maps to 2, and offset 1, inside the removed "<p>", maps to 0.
            foreach (var segment in _segments)
            {
                if (segment.Pinned)
                {
                    if (segment.SourceStart < sourceOffset)
                        continue;

                    return segment.PlainStart;
                }

                if (segment.SourceStart + segment.Length > sourceOffset)
                    return segment.PlainStart + Math.Max(0, sourceOffset - segment.SourceStart);
            }

            // An offset past every segment maps to the end of the plain text.
            return _text.Length;
        }

        /// <summary>
        /// The heading runs up to the current end of the plain text, which for a setext heading
        /// includes the copied line break that AddHeading trims away.
        /// </summary>
        public void MarkHeading(int level, int plainStart, int sourceOffset, AnchorAllocator anchors, string? anchorText = null)
            => AddHeading(level, plainStart, _text.Length, sourceOffset, null, anchors, anchorText);

        /// <summary>Adds a heading over a plain-text range; the anchor is made from <paramref name="anchorText"/> when given.</summary>
        public void AddHeading(int level, int plainStart, int plainEnd, int sourceOffset, string? explicitId, AnchorAllocator anchors, string? anchorText = null)
        {
            // The end is clamped to the current length, and an empty or inverted range gives an
            // empty body.
            var end = Math.Min(plainEnd, _text.Length);
            var body = plainStart < end ? _text.ToString(plainStart, end - plainStart) : string.Empty;
            var trimmed = body.Trim();
            var source = (anchorText ?? trimmed).Trim();
            // A heading with no text and no anchor text is not recorded.
            if (source.Length == 0)
                return;

            // Text falls back to the anchor text when the plain body is empty, for example when
            // the heading held only an excluded icon. PlainOffset skips leading whitespace in the
            // body.
            _headings.Add(new HeadingInfo
            {
                Level = level,
                Text = trimmed.Length > 0 ? trimmed : source,
                Anchor = anchors.Allocate(source, explicitId),
                PlainOffset = plainStart + (body.Length - body.TrimStart().Length),
                SourceOffset = sourceOffset,
            });
        }

        public NormalizedText Build()
        {
            // Sorting leaves the heading list ascending by plain position in both paths.
            _headings.Sort((a, b) => a.PlainOffset.CompareTo(b.PlainOffset));

            // The segment and heading lists are handed over as they are, so the builder is not
            // used after Build.
            return new NormalizedText(_text.ToString(), _segments, NormalizedText.LineStarts(_source), _headings);
        }
    }
}
