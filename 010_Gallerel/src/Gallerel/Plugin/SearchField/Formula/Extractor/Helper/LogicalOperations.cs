using Gallerel.Plugin.SearchField.Formula.FormulaParser.AST;

using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Plugin.SearchField.Formula.Extractor.Helper;

public static class LogicalOperations
{
    private const string TRUE = "true";

    public static ExtractedValues ReturnTrue()
    {
        // return true
        return ReturnExtractedValue(TRUE);
    }

    /// <summary>
    /// Returns "true" only when every entry of compareValues holds a match; an empty compareValues
    /// list returns an empty result.
    /// </summary>
    public static ExtractedValues Evaluate(FormulaOperationType operationType, string logicalValue,
        List<ExtractedValues> compareValues, ASTNode? lastParameter = null)
    {
        // Check if we have to show only if not found
        var showIfNotFound =
            lastParameter is { Kind: ASTNodeKind.BooleanValue } &&
            ((FormulaScalarValue)lastParameter).Value == TRUE;

        // track overall result across compareValues
        var overall = false;

        foreach (var compareValue in compareValues)
        {
            // For this compareValue, determine whether any matching value exists
            var comparedTargetFound = false;
            foreach (var kv in compareValue.Values)
                if (operationType == FormulaOperationType.Equal && Equal(logicalValue, kv.Key).Count == 1)
                {
                    comparedTargetFound = true;
                    // In strict mode keep scanning so a later mismatch can still fail this entry.
                    if (showIfNotFound) continue; // look for other patterns/values
                    break; // no need to continue searching this compareValue
                }
                else if (operationType == FormulaOperationType.NotEqual &&
                         NotEqual(logicalValue, kv.Key).Count == 1)
                {
                    comparedTargetFound = true;
                    if (showIfNotFound) continue;
                    break;
                }
                else if (operationType == FormulaOperationType.EndsWith &&
                         EndsWith(logicalValue, kv.Key).Count == 1)
                {
                    comparedTargetFound = true;
                    if (showIfNotFound) continue;
                    break;
                }
                else if (operationType == FormulaOperationType.StartsWith &&
                         StartsWith(logicalValue, kv.Key).Count == 1)
                {
                    comparedTargetFound = true;
                    if (showIfNotFound) continue;
                    break;
                }
                else if (showIfNotFound)
                {
                    // If showIfNotFound is configured, a single non-match immediately invalidates this compareValue
                    comparedTargetFound = false;
                    break;
                }

            if (comparedTargetFound)
                overall = true;
            else
            {
                // One entry without a match decides the result, so stop early.
                overall = false;
                break;
            }
        }

        if (overall)
            return ReturnTrue();

        return new ExtractedValues();
    }

    /// <summary>
    /// Compares the value keys only; each key is tested once whatever its occurrence count.
    /// </summary>
    public static ExtractedValues Equal(string firstString, string secondString)
    {
        // check if equals
        return Strings.Compare(firstString, secondString, false) ? ReturnExtractedValue(TRUE) : new ExtractedValues();
    }

    public static ExtractedValues NotEqual(string firstString, string secondString)
    {
        // check if not equals
        return !Strings.Compare(firstString, secondString, false) ? ReturnExtractedValue(TRUE) : new ExtractedValues();
    }

    /// <summary>
    /// Argument order matters: the first is the pattern, the second the text searched. Uses the
    /// culture-sensitive string overload.
    /// </summary>
    public static ExtractedValues StartsWith(string expression, string content)
    {
        // check if starts with
        return content.StartsWith(expression) ? ReturnExtractedValue(TRUE) : new ExtractedValues();
    }

    public static ExtractedValues EndsWith(string expression, string content)
    {
        // check if ends with
        return content.EndsWith(expression) ? ReturnExtractedValue(TRUE) : new ExtractedValues();
    }

    private static ExtractedValues ReturnExtractedValue(string extractedValue)
    {
        // add the extracted value to the extracted values and return it
        return !string.IsNullOrWhiteSpace(extractedValue) ? new ExtractedValues().AddIfNotEmpty(extractedValue) : new ExtractedValues();
    }
    
    /// <summary>
    /// Empty means no values at all; a value holding an empty string still counts as present.
    /// </summary>
    public static ExtractedValues IsNull(ExtractedValues left, ExtractedValues right)
    {
        // returns the right value (second argument) if left is null/empty
        return left.Count == 0 ? right : left;
    }
}
