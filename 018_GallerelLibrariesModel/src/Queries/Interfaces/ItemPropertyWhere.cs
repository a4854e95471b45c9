/*
 * Abstract base for property-value filters that holds the property name, item type and joins,
 * while each subclass adds a typed Value.
 */
using Gallerel.Libraries.Model.Config.Types;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Queries.Interfaces
{
    public abstract class ItemPropertyWhere: IQueryWhere
    {
        public string PropertyName { get; set; }
        public ConfigItemTypes Type { get; set; }
        public List<IQueryWhere> Joins { get; set; } = null;
    }
}
