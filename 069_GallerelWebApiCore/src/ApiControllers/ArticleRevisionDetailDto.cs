/*
 * Holds two ArticleRevision values, a requested one and the current one, with no checks between
 * them.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebApiCore.ApiControllers
{
    public class ArticleRevisionDetailDto
    {
        public ArticleRevision Revision { get; set; }

        public ArticleRevision Current { get; set; }
    }
}
