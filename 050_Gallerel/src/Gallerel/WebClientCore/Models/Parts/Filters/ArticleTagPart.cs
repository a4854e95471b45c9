/*
 * Filter part whose constructor passes the fixed key "articleTag" to SelectDirectorPart.
 */
using Gallerel.WebClientCore.Models.Parts.Filters.Base;

namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    public class ArticleTagPart : SelectDirectorPart
    {
        public ArticleTagPart() : base("articleTag")
        {
        }
    }
}
