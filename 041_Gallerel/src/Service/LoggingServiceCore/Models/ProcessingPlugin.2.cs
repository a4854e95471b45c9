/*
 * Pairs a search field expression type with its plugin instance, reporting it loaded once an
 * instance is assigned.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces;

namespace Gallerel.Service.LoggingServiceCore.Models;

public class ProcessingPlugin
{
    public bool Loaded
    {
        get
        {
            return Plugin != null;
        }
    }

    public SearchFieldExpressionType SearchFieldExpressionType { get; set; }

    /// <summary>
    /// Starts as null despite default!, so Loaded stays false until a plugin is set.
    /// </summary>
    public ISearchFieldExpressionTypeBase Plugin { get; set; } = default!;
}
