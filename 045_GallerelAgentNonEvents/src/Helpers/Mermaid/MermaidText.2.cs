using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Gallerel.Agent.NonEvents.Helpers.Mermaid;

/// <summary>
/// Text escaping for Mermaid labels and messages.
/// </summary>
/// <remarks>
/// Operator facing texts (endpoint names, method names, URLs) reach the diagrams through messages and log entries, so a Mermaid control character in any of
/// them would otherwise break the syntax. Every such character is spelled out as a Mermaid entity code instead, which renders the original character.
/// </remarks>
public static class MermaidText
{
	/// <summary>
	/// The longest a text should be before it is cut short.
	/// </summary>
	public const int DefaultMaxLabelLength = 80;

	/// <summary>
	/// The ASCII characters that are spelled out as an entity code: the quote, the characters that end or split a statement and the special characters of the
	/// flowchart syntax.
	/// </summary>
	/// <remarks>
	/// The <c>#</c> itself is included, since an entity code starts with a <c>#</c>. Everything else stays as is.
	/// </remarks>
	private const string EncodedAscii = "\"#;%&<>:{}[]()|\\`";

	/// <summary>
	/// The ﬂ ligature and the pilcrow sign, which Mermaid uses internally to mark entity codes.
	/// </summary>
	private const char PlaceholderStart = '\uFB02';
	/// <summary>
	/// Together with the start mark this brackets an entity code inside Mermaid, so MustEncode
	/// spells both out when they appear in a text.
	/// </summary>
	private const char PlaceholderEnd = '\u00B6';

	/// <summary>
	/// The mark that shows a text was cut.
	/// </summary>
	private const string Ellipsis = "…";

	/// <summary>
	/// What an empty label is drawn with: Mermaid draws no box around a text it reads as nothing.
	/// </summary>
	private const string EmptyLabel = "#160;";

	/// <summary>
	/// Gets the node name for the numbered node <paramref name="index" />.
	/// </summary>
	/// <remarks>
	/// A node is drawn with a number rather than with its text, so text only ever appears as an encoded label and can never be read as part of the
	/// diagram.
	/// </remarks>
	/// <exception cref="ArgumentOutOfRangeException">
	/// The index is negative.
	/// </exception>
	public static string Id(int index)
	{
		// A negative index would give a name with a minus sign in it, which is not a plain node
		// name.
		ArgumentOutOfRangeException.ThrowIfNegative(index);

		// The invariant culture keeps the digits ASCII whatever culture the report runs under, so
		// the name is always an "n" and digits.
		return "n" + index.ToString(CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Encodes a text so it can be used as a flowchart label, already wrapped in the quotes the label syntax needs.
	/// </summary>
	public static string FlowchartLabel(
		string text,
		int maxLength = DefaultMaxLabelLength) => "\"" + Encode(text, maxLength) + "\"";

	/// <summary>
	/// Encodes a text so it can be used as a sequence diagram participant or message. A sequence diagram text runs to the end of its line, so nothing else
	/// is needed.
	/// </summary>
	public static string SequenceText(
		string text,
		int maxLength = DefaultMaxLabelLength) => Encode(text, maxLength);

	/// <summary>
	/// Encodes a text so it can be used as a gantt task name. Unlike a flowchart label, a task name that begins with a letter still needs its first
	/// character encoded, since it is read as a keyword.
	/// </summary>
	public static string GanttText(
		string text,
		int maxLength = DefaultMaxLabelLength) => Encode(text, maxLength, encodeLeadingLetter: true);

	/// <summary>
	/// Encodes a text so it can be used as an xychart axis title or label, already wrapped in the quotes the xychart syntax needs.
	/// </summary>
	public static string XyChartLabel(
		string text,
		int maxLength = DefaultMaxLabelLength) => "\"" + Encode(text, maxLength) + "\"";

	/// <summary>
	/// Encodes a text one character at a time and cuts the result to <paramref name="maxLength" />.
	/// </summary>
	/// <remarks>
	/// The text is cut before it is encoded, so a cut never leaves half a code, and the cut mark fits inside the size. Whitespace and control characters
	/// are turned into spaces first, so no escaping is needed elsewhere.
	/// </remarks>
	private static string Encode(
		string text,
		int maxLength,
		bool encodeLeadingLetter = false)
	{
		// A size of at least one leaves room for the cut mark, which takes the last place of a
		// text that is too long.
		ArgumentOutOfRangeException.ThrowIfLessThan(maxLength, 1);

		// Normalizing first means the size below counts characters as written, so the entity codes
		// can make the encoded text far longer than maxLength.
		var runes = Normalize(text, maxLength);

		if (runes.Count == 0)
		{
			//	An empty text is drawn as nothing. A space keeps the shape with its border.

			return EmptyLabel;
		}

		var builder = new StringBuilder();

		for (var i = 0; i < runes.Count; i++)
		{
			var rune = runes[i];

			// Only an ASCII letter is spelled out here, since that is what a keyword can start
			// with; a leading letter from outside ASCII is kept.
			var encodeLetter = (i == 0) && encodeLeadingLetter && rune.IsAscii && Rune.IsLetter(rune);

			if (encodeLetter || MustEncode(rune))
			{
				// The code is the decimal code point, so "#" becomes "#35;" and a character beyond
				// the BMP still gets one code rather than two halves.
				builder
					.Append('#')
					.Append(rune.Value.ToString(CultureInfo.InvariantCulture))
					.Append(';');

				continue;
			}

			builder.Append(rune.ToString());
		}

		return builder.ToString();
	}

	/// <summary>
	/// Whether Mermaid reads the character as a code instead of as a character, and it has to be spelled out.
	/// </summary>
	/// <remarks>
	/// Besides the ASCII characters of the syntax, the ¶ and the ﬂ ligature are spelled out, since Mermaid uses them to mark entity codes.
	/// </remarks>
	private static bool MustEncode(Rune rune)
	{
		if (rune.IsAscii)
		{
			// Only reached for ASCII, so the cast to char cannot lose bits.
			return EncodedAscii.Contains((char)rune.Value);
		}

		return rune.Value is '¶' or 'ﬂ';
	}

	/// <summary>
	/// Turns whitespace and control characters into one space, and cuts a text that is too long.
	/// </summary>
	/// <remarks>
	/// A text inserted into the diagram is read as spaces and not as a line end, since Mermaid does not read a line end in a label. Leading and trailing
	/// whitespace is dropped.
	/// </remarks>
	private static List<Rune> Normalize(
		string text,
		int maxLength)
	{
		var runes = new List<Rune>();

		// A run of whitespace and control characters becomes a single space, and the space is only
		// added before the next visible character, so leading and trailing runs vanish.
		var restart = false;

		foreach (var rune in (text ?? string.Empty).EnumerateRunes())
		{
			if (Rune.IsWhiteSpace(rune) ||
				Rune.IsControl(rune))
			{
				// Set only once something has been kept, so whitespace at the start never turns
				// into a space.
				restart = runes.Count > 0;

				continue;
			}

			if (restart)
			{
				runes.Add(new Rune(' '));
				restart = false;
			}

			runes.Add(rune);
		}

		// A text exactly maxLength long is kept whole; only a longer one gets the cut mark.
		if (runes.Count <= maxLength)
		{
			return runes;
		}

		// Keeps maxLength - 1 runes so the cut mark brings the total to maxLength: with 80, a 100
		// rune text keeps 79 and the mark.
		runes.RemoveRange(maxLength - 1, runes.Count - (maxLength - 1));

		// A space just before the mark would be left hanging, so it is dropped and the result can
		// be one shorter than maxLength.
		if ((runes.Count > 0) &&
			(runes[^1].Value == ' '))
		{
			runes.RemoveAt(runes.Count - 1);
		}

		runes.Add(Rune.GetRuneAt(Ellipsis, 0));

		return runes;
	}
}
