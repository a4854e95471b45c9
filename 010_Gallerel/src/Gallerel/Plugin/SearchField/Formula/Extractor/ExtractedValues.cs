namespace Gallerel.Plugin.SearchField.Formula.Extractor;

/// <summary>
/// Values found while evaluating a formula, each with the number of times it was found.
/// </summary>
public class ExtractedValues
{
    public Dictionary<string, int> Values { get; } = new();

    public int Count => Values.Count;

    /// <summary>
    /// Adds occurrences of a value; null and empty values are skipped.
    /// </summary>
    public ExtractedValues AddIfNotEmpty(string value, int occurrences = 1)
    {
        if (!string.IsNullOrEmpty(value))
            Values[value] = Values.GetValueOrDefault(value) + occurrences;

        return this;
    }
}
