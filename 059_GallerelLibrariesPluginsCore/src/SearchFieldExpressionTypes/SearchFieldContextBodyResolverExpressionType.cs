/*
 * Extends the context-and-body expression base with the IExpressionResolver contract, adding one
 * abstract method for subclasses.
 */
using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces;
using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Models;
using System.Collections.Generic;

namespace Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes
{
    public abstract class SearchFieldContextBodyResolverExpressionType : SearchFieldContextBodyExpressionType, IExpressionResolver
    {
        /// <summary>
        /// Receives the body stream and context properties, a selection in each, and a chosen
        /// context key; returns a set, so repeated strings collapse.
        /// </summary>
        public abstract HashSet<string> ResolveExpressions(IDictionary<string, string> contextProperties, System.IO.Stream bodyStream, InputSelection bodyInputSelection, string contextKeySelected, InputSelection contextInputSelection);
    }
}
