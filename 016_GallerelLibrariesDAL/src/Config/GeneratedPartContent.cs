using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.DAL.Config;

/// <summary>
/// A generated section of a document with its content, as read by cnfg_Articles_SelectGeneratedParts.
/// </summary>
public class GeneratedPartContent
{
    public int ArticleId { get; set; }

    public string Title { get; set; }

    public string Slug { get; set; }

    public ArticleDocumentType DocumentType { get; set; }

    public string PartTitle { get; set; }

    public string SectionKey { get; set; }

    public string GenerationSource { get; set; }

    public string Content { get; set; }

    public DateTime Changed { get; set; }

    public DateTime Created { get; set; }
}
