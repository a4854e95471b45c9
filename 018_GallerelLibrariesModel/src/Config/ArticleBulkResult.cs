/*
 * Reports what a bulk article operation did to one article: a status string taken from the
 * constants here, a message, and the blockers behind a refused hard delete. Succeeded is derived
 * from Status by exact, case-sensitive matching, so Unchanged, NotFound, Refused, Failed, any
 * other text, and null all give false.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Per-item outcome for a bulk Article operation.
/// </summary>
[Serializable]
public class ArticleBulkResult
{
    public const string Deleted = "Deleted";
    public const string Restored = "Restored";
    public const string HardDeleted = "HardDeleted";
    public const string Unchanged = "Unchanged";
    public const string NotFound = "NotFound";
    public const string Refused = "Refused";
    public const string Failed = "Failed";
    public const string RevisionsPurged = "RevisionsPurged";
    public const string ProfileApplied = "ProfileApplied";
    public const string TagsChanged = "TagsChanged";
    public const string Tagged = "Tagged";
    public const string Untagged = "Untagged";

    public int ArticleId { get; set; }

    public string Title { get; set; }

    /// <summary>One of the status constants of this class.</summary>
    public string Status { get; set; }

    public string Message { get; set; }

    /// <summary>
    /// Starts empty, so callers can add blockers without a null check.
    /// </summary>
    public List<ArticleHardDeleteBlocker> Blockers { get; set; } = new();

    /// <summary>
    /// True for mutations that succeeded and false for all other statuses.
    /// </summary>
    public bool Succeeded => Status is Deleted or Restored or HardDeleted or TagsChanged or RevisionsPurged or ProfileApplied;
}
