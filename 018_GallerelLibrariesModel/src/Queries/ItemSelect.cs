/*
 * Tree that names an item type to select and the related types to include, built by chaining
 * Include calls.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Queries
{
	public class ItemSelect
	{
		public ItemSelect()
        {
			
        }

		public ItemSelect(Config.Types.ConfigItemTypes type)
        {
			this.Type = type;
        }

		public Config.Types.ConfigItemTypes Type { get; set; }

		public List<ItemSelect> Included { get; set; }

		public ItemSelect Include(Config.Types.ConfigItemTypes type)
		{
			// The list is created lazily, so Included stays null until the first Include call.
			if(this.Included == null)
				this.Included = new List<ItemSelect>();
			this.Included.Add(new ItemSelect(type));
			// Returns this parent, not the new child, so chained calls add siblings:
			// Include(A).Include(B) gives two children of the same node.
			return this;
		}

		public ItemSelect Include(ItemSelect itemSelect)
		{
			if (this.Included == null)
				this.Included = new List<ItemSelect>();
			this.Included.Add(itemSelect);
			return this;
		}
	}
}
