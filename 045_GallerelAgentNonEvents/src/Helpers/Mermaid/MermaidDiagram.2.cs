using System;
using System.Globalization;

namespace Gallerel.Agent.NonEvents.Helpers.Mermaid;

/// <summary>
/// A Mermaid diagram, or the note that one cannot be drawn.
/// </summary>
/// <remarks>
/// A diagram that has more items than Mermaid can draw is not drawn, since the picture would not be readable. The note says so, and the text version of the
/// same data is shown instead.
/// </remarks>
public sealed record MermaidDiagram
{
	/// <summary>
	/// The most items a diagram is drawn with.
	/// </summary>
	public const int DefaultMaxItems = 40;

	/// <summary>
	/// Gets a diagram to show where there is no data yet.
	/// </summary>
	public static MermaidDiagram None { get; } = new();

	/// <summary>
	/// Gets the Mermaid source, or <see langword="null" /> where there is no diagram.
	/// </summary>
	public string? Source { get; private init; }

	/// <summary>
	/// Gets the note shown instead of a diagram, or <see langword="null" /> where there is one.
	/// </summary>
	public string? Note { get; private init; }

	/// <summary>
	/// Gets a value indicating whether there is a diagram.
	/// </summary>
	public bool HasDiagram => Source is not null;

	/// <summary>
	/// Creates a diagram from its Mermaid source.
	/// </summary>
	/// <remarks>
	/// The source is used as it is. Every text inside it is encoded by <see cref="MermaidText" />, which is what keeps an operator facing text from
	/// becoming part of the diagram itself.
	/// </remarks>
	public static MermaidDiagram Create(string source)
	{
		// A blank source would give an empty diagram, so only a real one is accepted.
		ArgumentException.ThrowIfNullOrWhiteSpace(source);

		return new MermaidDiagram
		{
			Source = source,
		};
	}

	/// <summary>
	/// Creates the note shown instead of a diagram with <paramref name="itemCount" /> items, which is more than Mermaid can draw.
	/// </summary>
	public static MermaidDiagram TooLarge(
		int itemCount,
		int maxItems = DefaultMaxItems) => new()
	{
		Note = string.Format(
			CultureInfo.InvariantCulture,
			"Too large to draw ({0} items, the limit is {1}); see the table.",
			itemCount,
			maxItems),
	};

	/// <summary>
	/// Whether <paramref name="itemCount" /> is more than Mermaid can draw.
	/// </summary>
	/// <remarks>
	/// A diagram is drawn with one item per node, event or interval, so the number that decides whether it can be drawn is known before anything is
	/// encoded, which is what lets the page avoid encoding a huge one at all.
	/// </remarks>
	public static bool IsTooLarge(
		int itemCount,
		int maxItems = DefaultMaxItems) => itemCount > maxItems;

	/// <summary>
	/// Creates the note shown instead of a diagram where <c>itemCount</c> is more than Mermaid can draw, and <c>createSource</c>
	/// otherwise.
	/// </summary>
	/// <remarks>
	/// The limit is checked before the diagram is encoded, so a diagram too large to draw is never encoded at all.
	/// </remarks>
	public static MermaidDiagram CreateCapped(
		int itemCount,
		Func<string> createSource,
		int maxItems = DefaultMaxItems)
	{
		// Checked even where the diagram turns out too large and the function is never called.
		ArgumentNullException.ThrowIfNull(createSource);

		// The limit is inclusive: with 40, an item count of 40 is drawn and 41 gets the note.
		return IsTooLarge(itemCount, maxItems)
			? TooLarge(itemCount, maxItems)
			: Create(createSource());
	}
}
