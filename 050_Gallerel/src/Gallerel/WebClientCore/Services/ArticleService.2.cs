/*
 * Declares ArticleService with only a parameterless constructor that does nothing.
 */
namespace Gallerel.WebClientCore.Services;

public class ArticleService
{
    public ArticleService()
    {
    }
}
