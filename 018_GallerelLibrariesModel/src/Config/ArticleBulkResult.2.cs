using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config
{
    // Per-item result of an admin bulk action on articles. Status is a free-form label
    // (a constants set, not enforced) so the orchestrator can grow new outcomes without
    // schema changes. HardDelete blockers ride along on the Refused entries.
    [System.Serializable]
    public class ArticleBulkResult
    {
        /// <summary>
        /// Status labels. Only those listed in Succeeded count as success.
        /// </summary>
        public const string Deleted = "Deleted";
        public const string Restored = "Restored";
        public const string HardDeleted = "HardDeleted";
        public const string Unchanged = "Unchanged";
        public const string NotFound = "NotFound";
        public const string Refused = "Refused";
        public const string Failed = "Failed";
        public const string RevisionsPurged = "RevisionsPurged";
        public const string ProfileApplied = "ProfileApplied";

        public int ArticleId { get; set; }

        public string Title { get; set; }

        public string Status { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Unchanged, NotFound, Refused, Failed, null and any unlisted label all read false. A new
        /// success label must be added to this switch or it reports as a failure.
        /// </summary>
        public bool Succeeded
        {
            get
            {
                switch (Status)
                {
                    case Deleted:
                    case Restored:
                    case Untagged:
                    case HardDeleted:
                    case Tagged:
                    case RevisionsPurged:
                    case ProfileApplied:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Starts empty so callers can append without a null check. It is filled for Refused
        /// entries.
        /// </summary>
        public List<ArticleHardDeleteBlocker> Blockers { get; set; } = new List<ArticleHardDeleteBlocker>();
    }
}
