/*
 * Evaluates several expressions in one call: each expression is paired with an int key, and the
 * result maps int keys to value sets. Unlike the single-expression types, context properties here
 * hold object values.
 */
using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Models;
using System.Collections.Generic;
using System.IO;

namespace Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces
{
    public interface ISearchFieldContextBodyMultipleExpressionType : ISearchFieldExpressionTypeBase
    {
        /// <summary>
        ///     Extracts values from the provided expression.
        /// </summary>
        Dictionary<int, HashSet<string>> ExtractValuesFromEvent(List<KeyValuePair<int, string>> expressions, IDictionary<string, object> contextProperties, Stream bodyStream);

        /// <summary>
        /// Updates the expression to latest version.
        /// </summary>
        string UpdateExpression(string expression);
    }
}
