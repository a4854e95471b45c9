using System.Text;

namespace Gallerel.Libraries.Common.EDI;

/// <summary>
/// Reads the UNH (message header) segment of an EDIFACT interchange, with the separators of its UNA
/// service string advice, or the EDIFACT defaults when there is none.
/// </summary>
public class EDIParser
{
    private readonly char _componentSeparator = ':';
    private readonly char _elementSeparator = '+';
    private readonly char _releaseCharacter = '?';
    private readonly char _segmentTerminator = '\'';

    /// <summary>
    /// UNA header, e.g. "UNA:+.? '"; an empty or short header keeps the defaults.
    /// </summary>
    public EDIParser(string unaHeader)
    {
        if (unaHeader?.Length >= 9 && unaHeader.StartsWith("UNA", StringComparison.Ordinal))
        {
            _componentSeparator = unaHeader[3];
            _elementSeparator = unaHeader[4];
            _releaseCharacter = unaHeader[6];
            _segmentTerminator = unaHeader[8];
        }
    }

    /// <summary>
    /// The message reference number and the S009 message identifier of the first UNH segment, or
    /// null when the message has no UNH segment.
    /// </summary>
    public IDictionary<string, string> ParseEdifactUNHHeader(string message)
    {
        var segment = Split(message, _segmentTerminator)
            .Select(s => s.TrimStart('\r', '\n', ' '))
            .FirstOrDefault(s => s.StartsWith("UNH" + _elementSeparator, StringComparison.Ordinal));

        if (segment == null)
        {
            return null;
        }

        var elements = Split(segment, _elementSeparator);
        var identifier = elements.Count > 2 ? Split(elements[2], _componentSeparator) : [];

        string[] names = ["MessageType", "MessageVersionNumber", "MessageReleaseNumber", "ControllingAgencyCoded",
            "AssociationAssignedCode", "CodeListDirectoryVersionNumber", "MessageTypeSubFunctionIdentification"];

        var result = new Dictionary<string, string> { ["MessageReferenceNumber"] = Unescape(elements.Count > 1 ? elements[1] : string.Empty) };

        for (int i = 0; i < names.Length; i++)
        {
            result[names[i]] = Unescape(i < identifier.Count ? identifier[i] : string.Empty);
        }

        return result;
    }

    // Splits on the separator, except where the release character escapes it.
    private List<string> Split(string text, char separator)
    {
        var parts = new List<string>();
        int start = 0;

        for (int i = 0; i < text.Length; i++)
        {
            if (text[i] == _releaseCharacter)
            {
                i++;
            }
            else if (text[i] == separator)
            {
                parts.Add(text[start..i]);
                start = i + 1;
            }
        }

        parts.Add(text[start..]);
        return parts;
    }

    private string Unescape(string value)
    {
        var sb = new StringBuilder(value.Length);

        for (int i = 0; i < value.Length; i++)
        {
            if (value[i] == _releaseCharacter && i + 1 < value.Length)
            {
                i++;
            }

            sb.Append(value[i]);
        }

        return sb.ToString();
    }
}
