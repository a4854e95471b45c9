/*
 * Exception that carries the list of articles whose incoming links stop a permanent delete, with a
 * message naming each of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary> Raised when a permanent delete the user asked for is blocked by incoming links. </summary>
public class HardDeleteBlockedException : Exception
{
    public IReadOnlyList<ArticleHardDeleteBlocker> Blockers { get; }

    /// <summary>
    /// BuildMessage runs before this body, so it handles a null list itself, and Blockers is never
    /// left null.
    /// </summary>
    public HardDeleteBlockedException(IReadOnlyList<ArticleHardDeleteBlocker> blockers)
        : base(BuildMessage(blockers))
    {
        Blockers = blockers ?? Array.Empty<ArticleHardDeleteBlocker>();
    }

    public HardDeleteBlockedException() : this(Array.Empty<ArticleHardDeleteBlocker>()) { }
    /// <summary>
    /// Constructors that take only a message leave Blockers empty.
    /// </summary>
    public HardDeleteBlockedException(string message) : base(message) { Blockers = Array.Empty<ArticleHardDeleteBlocker>(); }
    public HardDeleteBlockedException(string message, Exception innerException) : base(message, innerException) { Blockers = Array.Empty<ArticleHardDeleteBlocker>(); }

    private static string BuildMessage(IReadOnlyList<ArticleHardDeleteBlocker> blockers)
    {
        // Writes each blocker as its title followed by its id in brackets, for example Routing
        // notes (42); an empty list gives empty brackets.
        var names = string.Join(", ", (blockers ?? Array.Empty<ArticleHardDeleteBlocker>()).Select(b => $"{b.Title} ({b.ArticleId})"));
        return $"The item cannot be permanently deleted while other documents depend on it ({names}). Edit these first, or permanently delete them if they are in the recycle bin.";
    }
}
