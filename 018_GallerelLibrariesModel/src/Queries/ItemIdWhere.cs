/*
 * Filter descriptor that selects items of one type, optionally by a single id, and serves as the
 * base for the title and name filters.
 */
using Gallerel.Libraries.Model.Queries.Interfaces;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Queries
{
    public class ItemIdWhere : IQueryWhere
    {
		public ItemIdWhere()
		{
		}

		public ItemIdWhere(Config.Types.ConfigItemTypes type)
        {
			this.Type = type;
        }

        public ItemIdWhere(Config.Types.ConfigItemTypes type, int id):this(type)
        {
			this.Id = id;
        }

		/// <summary>
		/// Nullable, so a descriptor built without an id leaves it unset rather than zero.
		/// </summary>
		public int? Id { get; set; }
		public Config.Types.ConfigItemTypes Type { get; set; }

		public List<IQueryWhere> Joins { get; set; } = null;
    }
}
