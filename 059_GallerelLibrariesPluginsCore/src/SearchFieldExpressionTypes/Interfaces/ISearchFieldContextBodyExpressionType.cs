/*
 * An expression type that extracts a set of values from an event's string context properties and
 * body stream, so duplicate matches appear once. UpdateExpression takes an expression string and
 * returns one.
 */
using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Models;
using System.Collections.Generic;
using System.IO;

namespace Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces
{
    public interface ISearchFieldContextBodyExpressionType: ISearchFieldExpressionTypeBase
    {
        /// <summary>
        ///     Extracts values from the provided expression.
        /// </summary>
        HashSet<string> ExtractValuesFromEvent(string expression, IDictionary<string, string> contextProperties, Stream bodyStream);

        /// <summary>
        /// Updates the expression to latest version.
        /// </summary>
        string UpdateExpression(string expression);
    }
}
