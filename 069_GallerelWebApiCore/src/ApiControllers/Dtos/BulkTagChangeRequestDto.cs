/*
 * Carries a bulk tag change for a list of ids; Problem returns the first failed check as a
 * message, or null when the tag lists are valid.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.WebApiCore.ApiControllers.Dtos;

public sealed class BulkTagChangeRequestDto : IdListRequestDto
{
	public List<int> AddTagIds { get; set; } = [];
	public List<int> RemoveTagIds { get; set; } = [];

	public string Problem()
	{
		// A null list is treated as empty, so it still reaches the checks below instead of
		// throwing.
		var add = AddTagIds ?? [];
		var remove = RemoveTagIds ?? [];

		if (add.Count == 0 && remove.Count == 0)
			return "No Tags to add or remove were given.";

		if (add.Concat(remove).Any(tagId => tagId <= 0))
			return "Tag ids must be positive.";

		// For example, add [3, 5] with remove [5] fails here because tag 5 is in both lists.
		if (add.Intersect(remove).Any())
			return "A Tag cannot be added and removed in the same request.";

		return null;
	}
}
