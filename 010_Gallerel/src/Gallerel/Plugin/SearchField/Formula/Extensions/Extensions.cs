namespace Gallerel.Plugin.SearchField.Formula.Extensions;

/// <summary>
/// Extensions.
/// </summary>
public static class Extensions
{
    /// <summary>
    /// Calculates the Standard Deviation for a Collection of doubles.
    /// </summary>
    /// <param name="values"></param>
    /// <returns></returns>
    public static double StdDev(this IEnumerable<double> values)
    {
        // Returns the sample standard deviation, dividing by count minus one. A null comparer
        // leaves equality to the default.
        var avg = 0d;
        var count = values.Count();

        // With zero or one value there is no spread, so 0 is returned instead of dividing by zero.
        // For example, values 2 and 4 give average 3 and sqrt((1+1)/1) ≈ 1.414.
        if (count > 1)
        {
            avg = values.Average();
            return Math.Sqrt(values.Sum(d => (d - avg) * (d - avg)) / (count - 1));
        }

        return avg;
    }

	/// <summary>
	/// Adds the specified item to a HashSet.
	/// </summary>
	/// <param name="extractedValues"></param>
	/// <param name="value"></param>
	/// <returns>A HashSet</returns>
	public static HashSet<string> AddIfNotEmpty(this HashSet<string> extractedValues, string value)
    {
        // Blank and whitespace-only values are skipped, and duplicates are ignored by the set.
        if (!String.IsNullOrWhiteSpace(value)) extractedValues.Add(value);

        return extractedValues;
    }
}
