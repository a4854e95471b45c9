namespace Gallerel.Libraries.Agent.Models;

using System.Collections.Immutable;

using Gallerel.Libraries.Agent.Exceptions;

public sealed class ResourceCollection : IReadOnlyCollection<Resource>
{
    // Serializes writers (Add / AddOrReplace / Remove / RemoveAll / Update) through this lock; readers stay lock-free.
    private readonly Lock _writeLock = new();
    /// <summary>
    /// Each write swaps in a whole new immutable list; volatile makes the new reference visible to
    /// lock-free readers.
    /// </summary>
    private volatile ImmutableList<Resource> _resources = ImmutableList<Resource>.Empty;

    public int Count => _resources.Count;

    /// <summary>
    /// The returned list never changes afterwards, so callers can enumerate it while writers keep
    /// working.
    /// </summary>
    public IReadOnlyList<Resource> Snapshot() => _resources;

    public void Add(Resource resource)
    {
        ArgumentNullException.ThrowIfNull(resource);
        using (_writeLock.EnterScope())
        {
            _resources = _resources.Add(resource);
        }
    }

    public void AddOrReplace(Resource resource, Predicate<Resource> match)
    {
        ArgumentNullException.ThrowIfNull(resource);
        ArgumentNullException.ThrowIfNull(match);
        using (_writeLock.EnterScope())
        {
            // Only the first match is replaced; with no match the resource is appended at the end.
            var index = _resources.FindIndex(match);
            _resources = index < 0 ? _resources.Add(resource) : _resources.SetItem(index, resource);
        }
    }

    // Locates the first resource matching `match` and replaces it with `update(copy)`, where the
    // copy is a shallow clone so the writer can't mutate the stored instance.
    // Returns true if a match was found and updated; false otherwise. Throws if `update` returns null.
    public bool Update(Predicate<Resource> match, Func<Resource, Resource> update)
    {
        ArgumentNullException.ThrowIfNull(match);
        ArgumentNullException.ThrowIfNull(update);
        using (_writeLock.EnterScope())
        {
            var index = _resources.FindIndex(match);
            if (index < 0)
            {
                return false;
            }

            // The callback gets a copy, so changes made to it stay unseen until the replacement is
            // stored; StatusCode is shared, not copied.
            var replacement = update(Copy(_resources[index]));
            if (replacement == null)
            {
                throw new InvalidOperationException(
                    "The update returned null instead of a replacement Resource.");
            }

            _resources = _resources.SetItem(index, replacement);
            return true;
        }
    }

    private static Resource Copy(Resource source) => new()
    {
        Name = source.Name,
        Description = source.Description,
        CategoryId = source.CategoryId,
        ApplicationId = source.ApplicationId,
        Application = source.Application,
        ApplicationDescription = source.ApplicationDescription,
        StatusCode = source.StatusCode,
        LogText = source.LogText,
        ErrorCode = source.ErrorCode,
        DeleteAfter = source.DeleteAfter
    };

    // Removes the first occurrence of the given Resource; returns true when the list shrank.
    public bool Remove(Resource resource)
    {
        using (_writeLock.EnterScope())
        {
            // Removal uses the list's default equality, which for this class is reference equality
            // unless Resource overrides Equals.
            var replaced = _resources.Remove(resource);
            // An immutable Remove with no hit yields an equal-length list, so comparing counts
            // tells whether anything went.
            var removed = replaced.Count != _resources.Count;
            _resources = replaced;
            return removed;
        }
    }

    public int RemoveAll(Predicate<Resource> match)
    {
        using (_writeLock.EnterScope())
        {
            // Count difference gives the number removed, e.g. 5 before and 3 after returns 2.
            var replaced = _resources.RemoveAll(match);
            var removed = _resources.Count - replaced.Count;
            _resources = replaced;
            return removed;
        }
    }

    // Atomically (one lock acquisition) removes every existing resource matching `match` and inserts
    // the supplied replacements where the first matching removed resource was located (end of the list
    // when nothing matched). Returns the number of removed resources. Concurrent snapshots see either
    // the entirely-old or the entirely-new list, never a partial one.
    public int ReplaceAll(Predicate<Resource> match, IEnumerable<Resource> replacements)
    {
        ArgumentNullException.ThrowIfNull(match);
        ArgumentNullException.ThrowIfNull(replacements);
        // Materialised before taking the lock so a lazy or slow sequence is not enumerated while
        // writers wait.
        var replacementArray = replacements.ToImmutableArray();
        if (replacementArray.Any(r => r is null))
        {
            throw new ArgumentException("The replacements contain a null Resource.", nameof(replacements));
        }

        using (_writeLock.EnterScope())
        {
            var current = _resources;

            // Single pass: copy non-matching resources into the new list, count matching ones, and
            // remember the first matching index as the insertion point for the replacements.
            var newList = ImmutableList.CreateBuilder<Resource>();
            var firstMatchIndex = -1;
            foreach (var existing in current)
            {
                if (!match(existing))
                {
                    newList.Add(existing);
                    continue;
                }

                if (firstMatchIndex < 0)
                {
                    // Index in the new list, not the old one, so earlier matches already dropped
                    // don't shift the insertion point.
                    firstMatchIndex = newList.Count;
                }
            }

            var removedCount = current.Count - newList.Count;
            var insertionPoint = firstMatchIndex < 0 ? newList.Count : firstMatchIndex;
            newList.InsertRange(insertionPoint, replacementArray);

            _resources = newList.ToImmutable();
            return removedCount;
        }
    }

    // Removes the resource matching `match` only if exactly one exists; returns false when none matches.
    // Throws DuplicateResourcesException when more than one match is found.
    public bool TryRemoveSingle(Predicate<Resource> match, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out Resource? removed)
    {
        ArgumentNullException.ThrowIfNull(match);
        using (_writeLock.EnterScope())
        {
            var index = _resources.FindIndex(match);
            if (index < 0)
            {
                removed = null;
                return false;
            }

            // Searches only after the first hit, so a second match means duplicates and nothing is
            // removed.
            var next = _resources.FindIndex(index + 1, match);
            if (next >= 0)
            {
                throw new DuplicateResourcesException(_resources.FindAll(match));
            }

            removed = _resources[index];
            _resources = _resources.RemoveAt(index);
            return true;
        }
    }

    /// <summary>
    /// Enumerates the list current at the call; later writes do not affect a running loop.
    /// </summary>
    public IEnumerator<Resource> GetEnumerator() => _resources.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}
