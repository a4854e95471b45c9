using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config
{
    // Outcome of staging a revert. Non-destructive — the orchestrator loads the
    // revision into the article as a draft and reports which parts could not be
    // restored (a snippet whose revision-time body no longer exists).
    [System.Serializable]
    public class ArticleRevisionRestoreResult
    {
        public int ArticleId { get; set; }

        public int ArticleRevisionId { get; set; }

        public int RevisionNumber { get; set; }

        /// <summary>
        /// Names of parts loaded into the draft. SkippedParts lists those whose snippet body no
        /// longer exists. Both lists start empty.
        /// </summary>
        public List<string> RestoredParts { get; set; } = new List<string>();

        public List<string> SkippedParts { get; set; } = new List<string>();
    }
}
