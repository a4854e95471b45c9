using System.Globalization;

namespace Gallerel.Plugin.SearchField.Formula.Extractor.Helper;

public static class MathOperations
{
    /// <summary>
    /// Unique counts distinct values; otherwise occurrences are summed. Values "5"x2 and "7"x1 give
    /// 2 unique, 3 in all.
    /// </summary>
    internal static int Count(ExtractedValues extractedValues, bool? unique)
    {
        // count the values in the extracted values
        unique ??= true;
        var result = 0;
        result = unique.Value ? extractedValues.Count : extractedValues.Values.Sum(kv => kv.Value);
        return result;
    }

    internal static decimal Sum(ExtractedValues extractedValues, bool? unique)
    {
        // sum the values in the extracted values
        unique ??= false;
        decimal result = 0;
        foreach (var pair in extractedValues.Values)
            if (Extractor.ExtractDecimal(pair.Key, out var extractedDecimal))
                if (!unique.Value)
                    result += extractedDecimal * pair.Value;
                else
                    // sum the unique values
                    result += extractedDecimal;

        return result;
    }

    internal static ExtractedValues Length(ExtractedValues extractedValues, bool? unique)
    {
        // return the length of the values in the extracted values
        unique ??= true;
        var result = new ExtractedValues();
        foreach (var pair in extractedValues.Values)
            if (unique.Value)
                result.AddIfNotEmpty(GetStringLength(pair.Key));
            else
                result.AddIfNotEmpty(GetStringLength(pair.Key), pair.Value);

        return result;
    }

    internal static ExtractedValues Avg(ExtractedValues extractedValues, bool? unique)
    {
        // returns the average of the mathematical values in extractedValues  
        var result = new ExtractedValues();
        unique ??= false;
        var decimalList = new List<decimal>();
        foreach (var pair in extractedValues.Values)
            if (Extractor.ExtractDecimal(pair.Key, out var extractedDecimal))
            {
                var extractDecimalTimesValue = extractedDecimal;
                // Each value is repeated by its count so the mean is weighted: "2"x3 and "6"x1
                // average to 3.
                if (!unique.Value) decimalList.AddRange(Enumerable.Repeat(extractDecimalTimesValue, pair.Value));
                else decimalList.Add(extractDecimalTimesValue);
            }

        if (decimalList.Count > 0)
        {
            // Result is printed with the invariant culture so a point is always the decimal
            // separator.
            var average = decimalList.Average();
            result.AddIfNotEmpty(average.ToString(NumberFormatInfo.InvariantInfo));
        }

        return result;
    }

    private static string GetStringLength(string str)
    {
        // Returns the length of the string
        if (string.IsNullOrEmpty(str)) return null;
        return $"{str.Trim().Length}";
    }

    /// <summary>
    ///     Retrieves the minimum value from a collection of extracted numeric values.
    /// </summary>
    /// <param name="extractedValues">The collection of extracted values to evaluate.</param>
    /// <param name="unique">If true, collapses repeated values into a single entry with count = 1;
    /// if false, preserves the occurrence count of matched values.</param>
    /// <returns>An <see cref="ExtractedValues"/> containing the minimum numeric value found, or an empty
    /// collection if no valid numeric values exist.</returns>
    internal static ExtractedValues Min(ExtractedValues extractedValues, bool? unique)
    {
        unique ??= true;

        // decimal.MaxValue itself can never be the result, since only values strictly below the
        // start are taken.
        decimal
            min = decimal.MaxValue; // Start with the minimum value which is the largest possible decimal value

        var count = 0;
        var result = new ExtractedValues();
        foreach (var pair in extractedValues.Values)
            if (Extractor.ExtractDecimal(pair.Key, out var extractedDecimal) && extractedDecimal < min)
            {
                min = extractedDecimal;
                // Only the count of the first key holding the smallest value is kept, since equal
                // later values do not pass the strict test.
                count = pair.Value;
            }

        // Since min starts at MaxValue, any actual minimum must be less than it
        if (min < decimal.MaxValue)
            if (unique.Value)
                result.AddIfNotEmpty(min.ToString(NumberFormatInfo.InvariantInfo));
            else
                result.AddIfNotEmpty(min.ToString(NumberFormatInfo.InvariantInfo), count);

        return result;
    }

    /// <summary>
    ///     Retrieves the maximum value from a collection of extracted numeric values.
    /// </summary>
    /// <param name="extractedValues">The collection of extracted values to evaluate.</param>
    /// <param name="unique">Indicates whether to return only unique maximum values.</param>
    /// <returns>An <see cref="ExtractedValues" /> containing the maximum numeric value found.</returns>
    internal static ExtractedValues Max(ExtractedValues extractedValues, bool? unique)
    {
        unique ??= true;

        // decimal.MinValue itself can never be returned as the maximum.
        decimal
            max = decimal.MinValue; // Start with the minimum value which is the lowest possible decimal value

        var count = 0;
        var result = new ExtractedValues();
        foreach (var pair in extractedValues.Values)
            if (Extractor.ExtractDecimal(pair.Key, out var extractedDecimal) && extractedDecimal > max)
            {
                max = extractedDecimal;
                count = pair.Value;
            }

        // Check if max was updated by the decimals found
        if (max > decimal.MinValue)
            if (unique.Value)
                result.AddIfNotEmpty(max.ToString(NumberFormatInfo.InvariantInfo));
            else
                result.AddIfNotEmpty(max.ToString(NumberFormatInfo.InvariantInfo), count);

        return result;
    }
}
