/*
 * Builds EDI message type names by filling a pattern with UNH header values. Format finds each
 * brace token and resolves its name through VariableName. It replaces each known token with the
 * header value padded to the requested alignment, and leaves any token it cannot resolve exactly
 * as written. A null or empty pattern, or a null header dictionary, gives an empty string.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Gallerel.Service.LoggingServiceCore.Helpers;

public static class EdiMessageTypePattern
{
    // EDIFACT (UNH): MessageReferenceNumber, MessageType, MessageVersionNumber,
    // MessageReleaseNumber, ControllingAgencyCoded, AssociationAssignedCode,
    // CodeListDirectoryVersionNumber, MessageTypeSubFunctionIdentification.
    public static readonly IReadOnlyList<string> Variables =
    [
        "MessageReferenceNumber", "MessageType", "MessageVersionNumber", "MessageReleaseNumber",
        "ControllingAgencyCoded", "AssociationAssignedCode", "CodeListDirectoryVersionNumber",
        "MessageTypeSubFunctionIdentification"
    ];

    // Quick win: AssociatonAssignedCode -> AssociationAssignedCode.
    private static readonly Dictionary<string, string> Aliases = new(StringComparer.Ordinal)
    {
        ["AssociatonAssignedCode"] = "AssociationAssignedCode"
    };

    // {Name} or {Name,align}. Only word-character names ever match, so ordinary text
    // between tokens is left untouched. Compiled once and reused across calls.
    private static readonly Regex Token = new(@"\{(\w+)(?:,\s*(-?[0-9]+))?(?::[^{}]*)?\}",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>Clamp on the alignment width, so a pattern cannot ask for an absurd pad.</summary>
    private const int MaxAlignment = 999_999;

    public static string Format(string pattern, IDictionary<string, string> unh)
    {
        if (string.IsNullOrEmpty(pattern) || unh == null)
        {
            return string.Empty;
        }

        // A format part after a colon is matched but then ignored, so "{MessageType:X}" yields the
        // plain value.
        return Token.Replace(pattern, match =>
        {
            string variable = VariableName(match.Groups[1].Value);

            if (variable == null)
            {
                return match.Value; // Not a known EDI variable - keep as written.
            }

            int align = 0;

            if (match.Groups[2].Success)
            {
                if (!int.TryParse(match.Groups[2].Value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out align)
                    || align > MaxAlignment || align < -MaxAlignment)
                {
                    return match.Value; // Garbage or out-of-range alignment - keep as written.
                }
            }

            // A missing or null header value becomes an empty string that is still padded. For
            // example, "{MessageType}_{MessageVersionNumber,-4}" with ORDERS and D gives "ORDERS_D
            // ", because a negative width pads on the right and a positive one on the left.
            string text = unh.TryGetValue(variable, out var value) && value != null ? value : string.Empty;

            return align >= 0 ? text.PadLeft(align) : text.PadRight(-align);
        });
    }

    private static string VariableName(string token)
    {
        // Aliases are checked first, so the misspelt name resolves to its listed spelling.
        if (Aliases.TryGetValue(token, out string canonical))
        {
            return canonical;
        }

        if (Variables.Contains(token))
        {
            return token;
        }

        // {0}-style positional tokens, mapped onto the list (0 = MessageReferenceNumber, ...).
        if (token.Length == 1 && token[0] >= '0' && token[0] - '0' < Variables.Count)
        {
            return Variables[token[0] - '0'];
        }

        // Reached for unknown names and for numbers past the list such as "{8}" or "{12}", which
        // Format then keeps as written.
        return null;
    }
}
