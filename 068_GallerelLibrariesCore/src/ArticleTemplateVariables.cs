using System.Text.RegularExpressions;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Template variables — single <c>{{ Name }}</c> placeholders documents and
/// snippets carry for their adopter to fill in per deployment (NG-31149).
/// Distinct from runtime macros (<see cref="DocumentMacroRegistry"/>), which
/// the product expands itself: a name in that registry is always a macro —
/// never offered as a variable and never substituted away.
/// </summary>
public static class ArticleTemplateVariables
{
    /// <summary>
    /// The name group allows letters, digits, "_", "." and "-", with optional spaces inside the
    /// braces, so "{{ a.b }}" and "{{a.b}}" name the same variable.
    /// </summary>
    static readonly Regex VariableRegex = new(@"\{\{\s*([A-Za-z0-9_.-]+)\s*\}\}", RegexOptions.Compiled);

    /// <summary>
    /// Whether the name is a runtime macro rather than a variable. Delegates to
    /// <see cref="DocumentMacroRegistry"/> — the macro list lives there, once.
    /// </summary>
    public static bool IsRuntimeVariable(string? name)
        => DocumentMacroRegistry.IsAllowed((name ?? string.Empty).Trim());

    /// <summary>
    /// Distinct variable names the content references, first-appearance order
    /// — runtime macros excluded (they belong to no form).
    /// </summary>
    public static IReadOnlyList<string> FindUnresolved(string? content)
    {
        List<string> Names = new();

        if (string.IsNullOrEmpty(content))
            return Names;

        HashSet<string> Seen = new(StringComparer.OrdinalIgnoreCase);

        foreach (Match Match in VariableRegex.Matches(content))
        {
            string Name = Match.Groups[1].Value.Trim();

            // Seen compares case-insensitively, so "Host" and "host" are listed once, in the
            // spelling first seen.
            if (Name.Length > 0 && !IsRuntimeVariable(Name) && Seen.Add(Name))
                Names.Add(Name);
        }

        return Names;
    }

    /// <summary>
    /// Replaces each non-macro <c>{{ Name }}</c> token with its supplied value
    /// (a null value becomes empty); tokens naming a macro or absent from the
    /// dictionary are left unchanged.
    /// </summary>
    public static string Resolve(string? content, IReadOnlyDictionary<string, string?>? values)
    {
        if (string.IsNullOrEmpty(content) || values == null || values.Count == 0)
            return content ?? string.Empty;

        Dictionary<string, string?> Lookup = new(StringComparer.OrdinalIgnoreCase);

        foreach (KeyValuePair<string, string?> Pair in values)
            Lookup[Pair.Key.Trim()] = Pair.Value;

        return VariableRegex.Replace(content, match =>
        {
            string Name = match.Groups[1].Value.Trim();

            // A runtime macro stays unchanged even when a value is supplied for its name.
            if (IsRuntimeVariable(Name) || !Lookup.TryGetValue(Name, out string? Value))
                return match.Value;

            return Value ?? string.Empty;
        });
    }
}
