/*
 * Holds either Mermaid source text or a note saying why there is none, so callers test HasDiagram
 * rather than checking for an empty string. CreateCapped compares the item count with a limit
 * before it calls the supplied builder. On overflow it returns a TooLarge note naming both
 * numbers; otherwise it builds the diagram through Create. None carries neither source nor note,
 * so it has no diagram and no explanation.
 */
namespace Gallerel.Agent.NonEvents.Helpers.Mermaid;

/// <summary>
/// A Mermaid diagram source, or the reason one is absent — the small abstraction every
/// Mermaid producer in the agent returns.
/// </summary>
/// <remarks>
/// <para>
/// <b>Why the producers return this, not a string.</b> A string cannot say "absent on
/// purpose, and here is why" — so a too-large set still returns a result carrying a bounded
/// note instead of an empty string.
/// </para>
/// <para>
/// <b>Why the agent caps itself.</b> Mermaid-js chokes on a few hundred nodes.
/// <see cref="CreateCapped"/> bounds the server rather than trusting the client.
/// </para>
/// </remarks>
public sealed record MermaidDiagram
{
    /// <summary>The largest item count the agent will draw — above it, no graph source crosses the wire.</summary>
    public const int DefaultMaxItems = 40;

    /// <summary>The Mermaid source — null when <see cref="Note"/> explains an absence.</summary>
    public string? Source { get; private init; }

    /// <summary>
    /// Why <see cref="Source"/> is absent — a structural note ("too large to draw — see the
    /// table"), bounded because built by the overflow branch's own contract.
    /// </summary>
    public string? Note { get; private init; }

    /// <summary>True when <see cref="Source"/> holds a diagram worth rendering.</summary>
    public bool HasDiagram => Source is not null;

    /// <summary>The do-not-render marker — neither source nor note — for a producer that could not draw and has no honest alternative.</summary>
    public static MermaidDiagram None { get; } = new();

    /// <summary>A renderable diagram.</summary>
    public static MermaidDiagram Create(string source)
    {
        // Source is set only here, so HasDiagram is true only for non-blank text; a null, empty or
        // whitespace-only source throws.
        ArgumentException.ThrowIfNullOrWhiteSpace(source);

        return new MermaidDiagram { Source = source };
    }

    /// <summary>The honest absence for a set too large to draw — a span-only swimlane is a wall of overlapping boxes.</summary>
    public static MermaidDiagram TooLarge(int itemCount, int maxItems = DefaultMaxItems) =>
        new()
        {
            Note = string.Format(
                System.Globalization.CultureInfo.InvariantCulture,
                "Too large to draw ({0} items, the limit is {1}); see the table.",
                itemCount,
                maxItems),
        };

    /// <summary>
    /// True when an item count overflows — the guard a non-event-specific composer checks
    /// <i>before</i> it builds anything, so the overflow branch never allocates.
    /// </summary>
    public static bool IsTooLarge(int itemCount, int maxItems = DefaultMaxItems) =>
        itemCount > maxItems;

    /// <summary>
    /// Renders when the set fits, otherwise returns the honest absence — deciding overflow
    /// BEFORE building, so a thousand-item set never allocates a thousand-node graph.
    /// </summary>
    public static MermaidDiagram CreateCapped(
        int itemCount,
        Func<string> createSource,
        int maxItems = DefaultMaxItems)
    {
        // The builder must be non-null even when the count overflows and the builder would never
        // run.
        ArgumentNullException.ThrowIfNull(createSource);

        // The limit is inclusive. With the default of 40, a count of 40 is drawn, while 41 returns
        // "Too large to draw (41 items, the limit is 40); see the table." without calling
        // createSource. A blank string from the builder throws in Create.
        return IsTooLarge(itemCount, maxItems)
            ? TooLarge(itemCount, maxItems)
            : Create(createSource());
    }
}
