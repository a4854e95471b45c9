using System;
using Gallerel.Plugin.SearchField.Formula.FormulaParser.AST;
using VALRITO.Libraries.Common.Generic;
using System.Collections.Generic;

namespace Gallerel.Plugin.SearchField.Formula.Extractor
{
    /// <summary>
    /// Stateless helpers. Every result is an ExtractedValues that holds the single value "true" for
    /// a true outcome, or is empty for false. Callers test Count == 1.
    /// </summary>
    public class LogicalOperations
    {
        private const string TRUE = "true";

        /// <summary>
        /// Extracted values meaning that Operation Evaluate is True! Can be used as return values.
        /// </summary>
        /// <returns></returns>
        public static ExtractedValues ReturnTrue()
        {
            // Goes through ReturnExtractedValue so every true result is built the same way.
            return ReturnExtractedValue(TRUE);
        }
        /// <summary>
        /// Evaluates the result with compare extractedValues
        /// </summary>
        /// <param name="operationType"></param>
        /// <param name="logicalValue"></param>
        /// <param name="compareValues"></param>
        /// <param name="lastParameter"></param>
        /// <returns></returns>
        public static ExtractedValues Evaluate(FormulaOperationType operationType, string logicalValue, List<ExtractedValues> compareValues, ASTNode lastParameter = null)
        {
            // Can have multiple reverted operations.
            Boolean hasReverted = false;

            // The optional last parameter switches matching from "any value matches" to "every
            // value must match". Only a boolean node whose value is exactly "true" turns this on.
            // Anything else, including null, keeps the default.
            if (lastParameter != null)
            {
                if (lastParameter.Kind == ASTNodeKind.BooleanValue)
                {
                    // The Kind check above makes this cast match the node's declared boolean kind.
                    FormulaScalarValue booleanValue = (FormulaScalarValue)lastParameter;
                    if (booleanValue != null)
                    {
                        if (booleanValue.Value == TRUE)
                            hasReverted = true;
                    }
                }
            }

            // Stays false when compareValues is empty, so an empty list evaluates to false.
            Boolean evaluationIsTrue = false;

            // Loop through all extractedvalues. Should match.
            foreach (var compareValue in compareValues)
            {
                // A compareValue with no Values leaves this false, which makes the whole
                // evaluation false.
                Boolean compareValueTrueFound = false;
                foreach (KeyValuePair<string, int> value in compareValue.Values)
                {
                    // Only true if one match was found.
                    if (operationType == FormulaOperationType.Equal && Equal(logicalValue, value.Key).Count == 1)
                    {
                        compareValueTrueFound = true;
                        if (hasReverted)
                        {
                            // In reverted mode a match does not end the scan. The remaining values
                            // must also match, so the scan goes on.
                            continue;
                        }

                        // In normal mode one matching value is enough for this compareValue.
                        break;
                    }

                    if (operationType == FormulaOperationType.NotEqual && NotEqual(logicalValue, value.Key).Count == 1)
                    {
                        compareValueTrueFound = true;
                        if (hasReverted)
                        {
                            continue;
                        }

                        break;
                    }

                    // The helpers take (logicalValue, value.Key), so this asks whether the
                    // extracted value ends with logicalValue, not the other way round.
                    if (operationType == FormulaOperationType.EndsWith && EndsWith(logicalValue, value.Key).Count == 1)
                    {
                        compareValueTrueFound = true;
                        if (hasReverted)
                        {
                            continue;
                        }

                        break;
                    }

                    if (operationType == FormulaOperationType.StartsWith && StartsWith(logicalValue, value.Key).Count == 1)
                    {
                        compareValueTrueFound = true;
                        if (hasReverted)
                        {
                            continue;
                        }

                        break;

                    }

                    // If logicalValue is not true. Break this search of one value vs others in the array of values.
                    // No need to compare more values from the source extracted values. We already know that this logical value is not found.
                    if (hasReverted)
                    {
                        // Reached only when no operation matched this value. In reverted mode one
                        // miss makes this compareValue fail, even if earlier values matched.
                        compareValueTrueFound = false;

                        break;
                    }
                }

                // Every compareValue must succeed. For example, with two lists where only the
                // first contains a match, the result is false.
                if (compareValueTrueFound)
                {
                    // True found and continue loop of rest of values.
                    evaluationIsTrue = true;
                }
                else
                {
                    // No match and nothing more to break loop with.
                    evaluationIsTrue = false;
                    // The first failing compareValue decides the result, so later lists are not
                    // examined.
                    break;
                }
            }

            // Return True?
            if (evaluationIsTrue)
            {
                return ReturnTrue();
            }

            // False..
            return new ExtractedValues();
        }

        /// <summary>
        /// Extracted values meaning that strings are equal! Can be used as return values.
        /// </summary>
        /// <param name="firstString"></param>
        /// <param name="secondString"></param>
        /// <returns></returns>
        public static ExtractedValues Equal(string firstString, string secondString)
        {         
            // True becomes a one-element set and false becomes an empty one, which keeps the shape
            // used by the other operations.
            if (Strings.Compare(firstString, secondString, false))
            {
                return ReturnExtractedValue(TRUE);
            }
            return new ExtractedValues();
        }
        /// <summary>
        /// Evaluates the logical value with extracted values using operation Not Equal
        /// </summary>
        /// <param name="logicalValue"></param>
        /// <param name="compareValues"></param>
        /// <returns></returns>
        public static ExtractedValues NotEqual(string logicalValue, ExtractedValues compareValues)
        {
            // The result is true if at least one value differs from logicalValue. With values "a"
            // and "b" and logicalValue "a", the result is true because of "b".
            Boolean found = false;
            foreach (KeyValuePair<string, int> value in compareValues.Values)
            {
                // Only one match is enough!
                if (NotEqual(logicalValue, value.Key).Count == 1)
                {
                    found = true;
                    break;
                }
            }

            if (found)
            {
                return ReturnTrue();
            }

            // False
            return new ExtractedValues();
        }
        /// <summary>
        /// Extracted values meaning that strings are NOT equal! Can be used as return values.
        /// </summary>
        /// <param name="firstString"></param>
        /// <param name="secondString"></param>
        /// <returns></returns>
        public static ExtractedValues NotEqual(string firstString, string secondString)
        {
            if (!Strings.Compare(firstString, secondString, false))
            {
                return ReturnExtractedValue(TRUE);
            }
            return new ExtractedValues();
        }
        /// <summary>
        /// Evaluates the logical value with extracted values using operation Starts With
        /// </summary>
        /// <param name="logicalValue"></param>
        /// <param name="compareValues"></param>
        /// <returns></returns>
        public static ExtractedValues StartsWith(string logicalValue, ExtractedValues compareValues)
        {
            // The result is true if any value starts with logicalValue. Order and duplicates do
            // not affect it.
            Boolean found = false;
            foreach (KeyValuePair<string, int> value in compareValues.Values)
            {
                // Only one match is enough!
                if (StartsWith(logicalValue, value.Key).Count == 1)
                {
                    found = true;
                    break;
                }
            }

            if (found)
            {
                return ReturnTrue();
            }

            // False
            return new ExtractedValues();
        }
        /// <summary>
        /// Extracted values meaning the content starts with!
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static ExtractedValues StartsWith(string expression, string content)
        {
            // The content is tested against the expression as a prefix. Callers pass the extracted
            // value as content and the logical value as expression.
            if (content.StartsWith(expression))
            {
                return ReturnExtractedValue(TRUE);
            }
            return new ExtractedValues();
        }
        /// <summary>
        /// Evaluates the logical value with extracted values using operation Ends With
        /// </summary>
        /// <param name="logicalValue"></param>
        /// <param name="compareValues"></param>
        /// <returns></returns>
        public static ExtractedValues EndsWith(string logicalValue, ExtractedValues compareValues)
        {
            // The result is true if any value ends with logicalValue. An empty compareValues gives
            // false.
            Boolean found = false;
            foreach (KeyValuePair<string, int> value in compareValues.Values)
            {
                // Only one match is enough!
                if (EndsWith(logicalValue, value.Key).Count == 1)
                {
                    found = true;
                    break;
                }
            }

            if (found)
            {
                return ReturnTrue();
            }

            // False
            return new ExtractedValues();
        }
        /// <summary>
        /// Extracted values meaning that the content ends with!
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static ExtractedValues EndsWith(string expression, string content)
        {
            // The content is tested against the expression as a suffix. The argument order is the
            // same as in StartsWith.
            if (content.EndsWith(expression))
            {
                return ReturnExtractedValue(TRUE);
            }
            return new ExtractedValues();
        }
        /// <summary>
        /// Extracted values with the GallerelExtractedValue from provided extractedValue.
        /// </summary>
        /// <param name="extractedValue"></param>
        /// <returns></returns>
        private static ExtractedValues ReturnExtractedValue(string extractedValue)
        {
            // A null, empty or whitespace value gives an empty set, which reads as false. This
            // means only a real value can produce a true result.
            if (!string.IsNullOrWhiteSpace(extractedValue))
            {
                return new ExtractedValues().AddIfNotEmpty(extractedValue);
            }
            return new ExtractedValues();
        }
    }
}
