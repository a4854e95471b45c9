/*
 * Request bodies for restoring an article revision, with an optional part id, and for purging
 * revisions by an id list.
 */
namespace Gallerel.WebApiCore.ApiControllers.Dtos
{
    public class ArticleRevisionRestoreRequestDto
    {
        public int? PartId { get; set; }
    }

    public class PurgeArticleRevisionsRequestDto : IdListRequestDto
    {
        public int? KeepNewest { get; set; }
    }
}
