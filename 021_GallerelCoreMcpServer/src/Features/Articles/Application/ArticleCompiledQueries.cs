/*
 * Holds four precompiled Entity Framework queries that page through articles as ArticleDto rows,
 * optionally narrowed by document type, by a title substring, or by both. Every query starts from
 * Base, so all of them see the same set of articles. The static constructor compiles each delegate
 * once. Callers then pass their own AppDbContext plus the paging values on each call.
 */
namespace Gallerel.Core.McpServer.Features.Articles.Application;

using System.Linq;

using global::Gallerel.Core.McpServer.Abstractions;
using global::Gallerel.Core.McpServer.Data;
using global::Gallerel.Core.McpServer.Data.Entities.Scaffolded;
using Microsoft.EntityFrameworkCore;

internal static class ArticleCompiledQueries
{
   /// <summary>
   /// Each delegate takes skip and take for paging. For example, skip 20 and take 10 yields the
   /// 21st through 30th matching rows in the query's sort order.
   /// </summary>
   public static readonly Func<AppDbContext, int, int, IEnumerable<ArticleDto>> ListPaged;
   public static readonly Func<AppDbContext, byte, int, int, IEnumerable<ArticleDto>> ListPagedByDocumentType;
   public static readonly Func<AppDbContext, string, int, int, IEnumerable<ArticleDto>> SearchByTitle;
   public static readonly Func<AppDbContext, string, byte, int, int, IEnumerable<ArticleDto>> SearchByTitleAndDocumentType;

   /// <summary>
   /// Restricts the results to top-level articles, meaning those with no ParentId, that are active
   /// and not soft-deleted.
   /// </summary>
   private static IQueryable<Article> Base(IQueryable<Article> source)
      => source.Where(a => a.ParentId == null && a.IsActive && !a.IsDeleted);

   static ArticleCompiledQueries()
   {
      // Plain listing sorts by ArticleId, so pages follow key order.
      ListPaged = EF.CompileQuery(
         (AppDbContext ctx, int skip, int take) => Base(ctx.Articles)
            .OrderBy(a => a.ArticleId)
            .Skip(skip)
            .Take(take)
            .Select(a => new ArticleDto(
               a.ArticleId,
               a.Title,
               a.ContentType,
               a.DocumentType,
               a.StartDate,
               a.EndDate,
               a.ReviewDate,
               a.IsActive,
               a.Created,
               a.Slug,
               a.GenerationSource,
               a.GenerationKey)));

      // Both sides of the document type check are cast to int, so the entity value and the byte
      // argument are compared as numbers.
      ListPagedByDocumentType = EF.CompileQuery(
         (AppDbContext ctx, byte documentType, int skip, int take) => Base(ctx.Articles)
            .Where(a => (int)a.DocumentType == (int)documentType)
            .OrderBy(a => a.ArticleId)
            .Skip(skip)
            .Take(take)
            .Select(a => new ArticleDto(
               a.ArticleId,
               a.Title,
               a.ContentType,
               a.DocumentType,
               a.StartDate,
               a.EndDate,
               a.ReviewDate,
               a.IsActive,
               a.Created,
               a.Slug,
               a.GenerationSource,
               a.GenerationKey)));

      // The term is wrapped in % on both sides, so LIKE matches it anywhere in the title. Results
      // are sorted by Title rather than by id.
      SearchByTitle = EF.CompileQuery(
         (AppDbContext ctx, string term, int skip, int take) => Base(ctx.Articles)
            .Where(a => EF.Functions.Like(a.Title, "%" + term + "%"))
            .OrderBy(a => a.Title)
            .Skip(skip)
            .Take(take)
            .Select(a => new ArticleDto(
               a.ArticleId,
               a.Title,
               a.ContentType,
               a.DocumentType,
               a.StartDate,
               a.EndDate,
               a.ReviewDate,
               a.IsActive,
               a.Created,
               a.Slug,
               a.GenerationSource,
               a.GenerationKey)));

      // This applies the document type filter and then the title LIKE filter, which combines the
      // two narrower queries above. Results are sorted by Title.
      SearchByTitleAndDocumentType = EF.CompileQuery(
         (AppDbContext ctx, string term, byte documentType, int skip, int take) => Base(ctx.Articles)
            .Where(a => (int)a.DocumentType == (int)documentType)
            .Where(a => EF.Functions.Like(a.Title, "%" + term + "%"))
            .OrderBy(a => a.Title)
            .Skip(skip)
            .Take(take)
            .Select(a => new ArticleDto(
               a.ArticleId,
               a.Title,
               a.ContentType,
               a.DocumentType,
               a.StartDate,
               a.EndDate,
               a.ReviewDate,
               a.IsActive,
               a.Created,
               a.Slug,
               a.GenerationSource,
               a.GenerationKey)));
   }
}
