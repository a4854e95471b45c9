/*
 * Shared contract for filter descriptors: an item type plus optional nested joins.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Queries.Interfaces
{
    public interface IQueryWhere
    {
        Config.Types.ConfigItemTypes Type { get; set; }
        List<IQueryWhere> Joins { get; set; }

    }
}
