using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Effective content composite for an article based on its profile.
    /// </summary>
    [Serializable]
    public class DocumentProfileComposite
    {
        public int ArticleId { get; set; }

        public int? DocumentProfileId { get; set; }

        public string DocumentProfileTitle { get; set; }

        /// <summary>
        /// Optional main body content (Articles.Content for the content edit article).
        /// </summary>
        public string MainBodyContent { get; set; }

        /// <summary>
        /// Initialized to empty lists, so a composite with no parts serializes as an empty list
        /// rather than null.
        /// </summary>
        public List<DocumentProfileCompositePart> Parts { get; set; } = new List<DocumentProfileCompositePart>();

        /// <summary>
        /// Holds content whose part no longer exists in the applied profile; it is kept apart so it
        /// is not silently lost.
        /// </summary>
        public List<DocumentProfileDanglingContentPart> DanglingParts { get; set; } = new List<DocumentProfileDanglingContentPart>();
    }

    /// <summary>
    /// Special-format content saved on an article whose part no longer matches the applied profile.
    /// </summary>
    [Serializable]
    public class DocumentProfileDanglingContentPart
    {
        /// <summary>
        /// Identifies the saved content row; a matching DanglingContentPartResolution points back
        /// to it by this id.
        /// </summary>
        public int ContentArticleId { get; set; }

        /// <summary>
        /// The part id can be null, and the name is kept so the content can still be labeled after
        /// its part is gone.
        /// </summary>
        public int? PartId { get; set; }

        public string PartName { get; set; }

        public string Content { get; set; }

        /// <summary>
        /// Content type defaults to Markdown when no type is given.
        /// </summary>
        public ArticleContentType ContentType { get; set; } = ArticleContentType.Markdown;
    }

    /// <summary>
    /// Placement choice for one dangling Special-format content row during Apply.
    /// </summary>
    [Serializable]
    public class DanglingContentPartResolution
    {
        /// <summary>
        /// Must match the ContentArticleId of a dangling part so the chosen action is applied to
        /// the right content.
        /// </summary>
        public int ContentArticleId { get; set; }

        public DanglingContentPartAction Action { get; set; }

        /// <summary>
        /// Target part id on the newly applied profile; required when Action is <see cref="DanglingContentPartAction.BindToPart"/>.
        /// </summary>
        public int? TargetPartId { get; set; }

        /// <summary>
        /// Insert position when Action is BindToPart or AppendAfterMasterSeparator.
        /// Ignored for Drop.
        /// </summary>
        public DanglingContentPartPlacement Placement { get; set; }
    }

    /// <summary>
    /// One resolved part (shared structure or per-article Special content).
    /// </summary>
    [Serializable]
    public class DocumentProfileCompositePart
    {
        /// <summary>
        /// Each part keeps its SortOrder from the profile; when the content is not per-article,
        /// ContentArticleId stays null.
        /// </summary>
        public int DocumentProfilePartId { get; set; }

        public DocumentProfilePartKind Kind { get; set; }

        public string SectionKey { get; set; }

        public string Name { get; set; }

        public int SortOrder { get; set; }

        public bool ReadOnly { get; set; }

        public bool IsMasterContentPart { get; set; }

        public bool IsRequired { get; set; }

        public string Content { get; set; }

        public ArticleContentType ContentType { get; set; } = ArticleContentType.Markdown;

        /// <summary>
        /// Null when there is no per-article content for this part, for example a shared part or a
        /// snippet part.
        /// </summary>
        public int? ContentArticleId { get; set; }

        public DateTime? ContentChanged { get; set; }

        /// <summary>
        /// The snippet fields are filled only for parts that take their content from another
        /// article.
        /// </summary>
        public int? SnippetArticleId { get; set; }

        public string SnippetSlug { get; set; }

        public string SnippetTitle { get; set; }
    }

    /// <summary>
    /// Payload for saving a full composite article edit.
    /// </summary>
    [Serializable]
    public class DocumentProfileCompositeSaveRequest
    {
        /// <summary>
        /// True when the user chose another profile in the save dialog.
        /// </summary>
        public bool ChangeDocumentProfile { get; set; }

        /// <summary>
        /// Profile to persist on the article when <see cref="ChangeDocumentProfile"/> is true.
        /// </summary>
        public int? DocumentProfileId { get; set; }

        /// <summary>
        /// Stores the main body content; it is separate from the per-part content in ContentParts.
        /// </summary>
        public string MainBodyContent { get; set; }

        /// <summary>
        /// Per-part content keyed by PartId; initialized to empty so a request with no parts still
        /// deserializes to a list.
        /// </summary>
        public List<DocumentProfileContentPartSave> ContentParts { get; set; } = new List<DocumentProfileContentPartSave>();

        /// <summary>
        /// Placement for dangling Special-format content when profile changes (required when any dangling rows exist).
        /// </summary>
        public List<DanglingContentPartResolution> Resolutions { get; set; } = new List<DanglingContentPartResolution>();
    }

    /// <summary>
    /// Saves one per-article Special-format content part for the composite editor.
    /// </summary>
    [Serializable]
    public class DocumentProfileContentPartSave
    {
        /// <summary>
        /// Refers to a DocumentProfilePart by its id.
        /// </summary>
        public int PartId { get; set; }

        public string Content { get; set; }

        public ArticleContentType ContentType { get; set; } = ArticleContentType.Markdown;
    }
}
