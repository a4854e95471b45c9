using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Libraries.Agent.Exceptions;

/// <summary>
/// Thrown when more than one Resource matches a predicate that was expected to identify at most one.
/// </summary>
public class DuplicateResourcesException : InvalidOperationException
{
	/// <summary>
	/// All colliding Resources.
	/// </summary>
	public IReadOnlyList<Resource> Matches { get; }

	/// <summary>
	/// The message lists every match, so it grows with the size of the list.
	/// </summary>
	public DuplicateResourcesException(IReadOnlyList<Resource> matches)
		: base($"{matches.Count} Resources match a predicate that should identify one: {string.Join(", ", matches.Select(r => $"'{r.Name}' (Application '{r.Application}', CategoryId {r.CategoryId})"))}.")
	{
		Matches = matches;
	}
}
