/*
 * Ties a search field id to an Order position as a StandardItem, reporting its own
 * SearchFieldLinkId as item id and SearchFieldLink as its config type.
 */
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;

namespace Gallerel.Libraries.Model.Config
{
	[Serializable]
	public class SearchFieldLink : StandardItem
	{
		public int? SearchFieldLinkId { get; set; }
		public int SearchFieldId { get; set; }
		public int Order { get; set; }
		public override int? GetItemId()
		{
			return this.SearchFieldLinkId;
		}

		public override ConfigItemTypes GetConfigItemType()
		{
			return ConfigItemTypes.SearchFieldLink;
		}
	}
}
