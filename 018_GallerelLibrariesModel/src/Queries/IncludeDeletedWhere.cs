/*
 * Filter descriptor that carries an item type and a flag saying whether deleted items should be
 * included.
 */
using Gallerel.Libraries.Model.Queries.Interfaces;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Queries
{
	public class IncludeDeletedWhere: IQueryWhere
	{
        public IncludeDeletedWhere()
        {

        }

		public IncludeDeletedWhere(Config.Types.ConfigItemTypes type, bool? includeDeleted)
		{
			Type = type;
			// A null or false argument both give false, so only an explicit true turns inclusion
			// on.
			Value = (includeDeleted.HasValue && includeDeleted.Value);
		}

		public bool Value { get; set; }

		public Config.Types.ConfigItemTypes Type { get; set; }

		public List<IQueryWhere> Joins { get; set; } = null;
	}
}
