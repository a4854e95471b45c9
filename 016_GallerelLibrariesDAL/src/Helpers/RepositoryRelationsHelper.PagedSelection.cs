/*
 * Turns one page of relation-graph nodes into SQL that fetches their display details, yielding one
 * SELECT per requested component type. Each SELECT joins the type's own table to the paged-nodes
 * table on both type number and id, so a node is only matched against the table of its own type.
 * The method is an iterator: no SQL is built until the caller enumerates it, and an empty type
 * list yields nothing.
 */
using Dapper;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.DAL.Log.Helpers;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Model.Log;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Gallerel.Libraries.DAL.Helpers // RepositoryRelationsHelper.cs
{
	/// <summary>
	/// Helper class for managing and querying repository relation data.
	/// Inherits from <see cref="FlowSearchHelper"/> to reuse configuration cache logic.
	/// </summary>
	public partial class RepositoryRelationsHelper : FlowSearchHelper
	{
		/// <summary>
		/// Defines how dependency traversal should be performed when building the relation graph.
		/// </summary>
		private enum TraversalDirection
		{
			/// <summary>
			/// No traversal.
			/// </summary>
			None = 0,

			/// <summary>
			/// Traverse only forward via outbound relations.
			/// </summary>
			Forward = 1,

			/// <summary>
			/// Traverse only backward via inbound relations.
			/// </summary>
			Backward = 2
		}

		/// <summary>
		/// Indicates which metadata field a search term applies to.
		/// </summary>
		private sealed partial record MetadataSource(string FromSql, string ValueColumn, string ComparedColumn, KnownSearchFieldDataTypes DataType);

		/// <summary>
		/// Builds the SQL statements which enrich paged nodes with display metadata.
		/// Each select aliases all enrichment columns uniformly for predictable mapping.
		/// </summary>
		/// <param name="selectedTypes">The component types that must be queried.</param>
		/// <returns>A list of executable SQL statements.</returns>
		private IEnumerable<string> BuildPagedSelectionQueries(List<MapType> selectedTypes)
		{
			// Build one SELECT per selected component type. Each SELECT uses an explicit alias
			// for every projected column so the readers can deterministically locate values.
			foreach (var type in selectedTypes)
			{
				// The lookup is keyed by table name, not by type. Tables without the column
				// project a constant 0, so every result set still has an IsDeleted column.
				var isDeletedProjection = HasIsDeletedColumn.ContainsKey(TableNames[type])
					? Aliases[type] + ".[IsDeleted] AS [IsDeleted]"
					: "0 AS [IsDeleted]";

				// Extend the projection with icon columns. Types with their own icon columns
				// project IconSource/IconReference from the type tables, others resolve them via a join.
				var iconProjection = string.Empty;
				// Empty strings add no icon columns and no join, so a type in neither icon set
				// returns no IconSource or IconReference columns at all.
				var iconJoin = string.Empty;

				// A type's own icon columns take priority: if it is also in the component-type
				// set, no join is added.
				if (HasComponentTypeIcon.Contains(type))
				{
					// Alias names are the same for all types so downstream
					// mapping code can read columns without knowing the component type.
					iconProjection = $",\n{Aliases[type]}.[IconSource] AS [IconSource],\n{Aliases[type]}.[IconReference] AS [IconReference]";
				}
				else if (HasComponentTypeColumn.Contains(type))
				{
					// Types with a component type column resolve their icon through C4ComponentTypes.
					var iconAlias = Aliases[type] + "CT";
					iconProjection = $",\n{iconAlias}.[IconSource] AS [IconSource],\n{iconAlias}.[IconReference] AS [IconReference]";
					// LEFT JOIN keeps nodes whose component type has no matching row; their icon
					// columns come back null.
					iconJoin = $"\nLEFT JOIN [C4ComponentTypes] {iconAlias} WITH (NOLOCK) ON {iconAlias}.[C4ComponentTypeId] = {Aliases[type]}.[ComponentTypeId]";
				}

				// Only schema rows carry DocumentType, so result sets differ in column count by
				// type.
				var documentTypeProjection = type == MapType.Schema
					? $",\n{Aliases[type]}.[DocumentType] AS [DocumentType]"
					: string.Empty;

				// The numeric type value is both emitted as the Type column and used to filter the
				// paged nodes. Rows are ordered by depth, then name, then id, so ties in name
				// still sort stably.
				yield return $"SELECT\r\n{Aliases[type]}.{ColumnNames[type]} AS [Id],\r\nPagedNode.[Name] AS [Name],\r\n{(int)type} AS [Type],\r\nPagedNode.[VisibleDepth] AS [Depth],\r\n{isDeletedProjection}{iconProjection}{documentTypeProjection}\r\nFROM {TableNames[type]} {Aliases[type]} WITH (NOLOCK)\r\nINNER JOIN {PagedNodesTableName} PagedNode ON PagedNode.[Type] = {(int)type} AND PagedNode.[Id] = {Aliases[type]}.{ColumnNames[type]}{iconJoin}\r\nORDER BY PagedNode.[VisibleDepth], PagedNode.[Name], {Aliases[type]}.{ColumnNames[type]};";
			}
		}
	}
}
