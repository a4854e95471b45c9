/*
 * Declares an ArticleService that has only an empty constructor and holds no state or behaviour.
 */
namespace Gallerel.WebClientCore.Services
{
    public class ArticleService
    {
        public ArticleService()
        {
        }
    }
}
