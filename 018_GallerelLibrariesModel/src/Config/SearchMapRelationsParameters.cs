using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config
{
	/// <summary>
	/// Search Map Relations Parameters
	/// </summary>
	[Serializable]
	public class SearchMapRelationsParameters : ISearchMapRelationsParameters
	{
		public static readonly int DefaultNumberOfItems = 5000;

		public SearchMapRelationsParameters()
		{
			SelectedMapTypes = new List<MapType>();
			SelectedRelations = new List<(MapType ParentWidgetType, MapType ChildWidgetType)>();
			FilterGroups = new List<FilterGroup>();
			SearchDepth = 1;
		}

		/// <summary>
		/// Number of items to get and display.
		/// </summary>
		public int NumberOfItems { get; set; } = DefaultNumberOfItems;
		
		/// <summary>
		/// The page to display
		/// </summary>
		public int Page { get; set; } = 1;
		
		/// <summary>
		/// Map Types to Include
		/// </summary>
		public List<MapType> SelectedMapTypes { get; set; }

		/// <summary>
		/// Relations to Include
		/// </summary>
		public List<(MapType fromType, MapType toType)> SelectedRelations { get; set; }

		/// <summary>
		/// Filter groups to apply
		/// </summary>
		public List<FilterGroup> FilterGroups { get; set; }
		
		/// <summary>
		/// Include Deleted Artifacts or not.
		/// </summary>
		public bool IncludeDeleted { get;  set; }

		/// <summary>
		/// Include Related Artifacts or not.
		/// </summary>
		public bool IncludeRelated { get; set; }

		/// <summary>
		/// If true only wiew those widgets that have a relation
		/// </summary>
		public bool OnlyWithRelations { get; set; }

		/// <summary>
		/// Search Depth (how many levels to traverse)
		/// </summary>
		public int SearchDepth { get; set; }
		
		/// <summary>
		/// If true allow backwards traversal (from child to parent)
		/// </summary>
		public bool AllowBackwardsTraversal { get; set; }
	}
}
