using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Gallerel.Libraries.DAL.Config;

/// <summary>
/// Handles all data access related to cnfg.ArticleRevisions (the Documentation per-Article revision history).
/// </summary>
/// <seealso cref="Base.DataAccess" />
public partial class ArticleRevisions : DataAccess
{
    public ArticleRevisions(string connectionString, string currentUser) : base(connectionString, currentUser)
    { }

    /// <summary>
    /// Inserts a new snapshot row. Returns the entity populated with the assigned ArticleRevisionId and RevisionNumber.
    /// </summary>
    public virtual ArticleRevision Insert(ArticleRevision revision, System.Guid correlationId)
    {
        System.ArgumentNullException.ThrowIfNull(revision, nameof(revision));

        DynamicParameters parameters = new();
        parameters.Add("@articleId", revision.ArticleId);
        // The enums go out as single bytes, so their values must fit in 0 to 255.
        parameters.Add("@reason", (byte)revision.Reason, DbType.Byte);
        parameters.Add("@title", revision.Title);
        parameters.Add("@contentType", (byte)revision.ContentType, DbType.Byte);
        parameters.Add("@documentProfileId", revision.DocumentProfileId);
        parameters.Add("@composedContent", revision.ComposedContent);
        parameters.Add("@partsSnapshot", revision.PartsSnapshot);
        parameters.Add("@generationKey", revision.GenerationKey);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        using IDbConnection conn = this.CreateConnection();
        // Single throws unless the procedure returns exactly one row, so a failed insert shows up
        // as an exception and not as a missing id.
        ArticleRevision result = this.Query<ArticleRevision>(parameters, "cnfg_ArticleRevisions_Insert", conn).Single();

        // The caller's object is filled in and returned; only the id, revision number and
        // correlation id are taken from the database.
        revision.ArticleRevisionId = result.ArticleRevisionId;
        revision.RevisionNumber = result.RevisionNumber;
        revision.CorrelationId = correlationId;
        return revision;
    }

    /// <summary>
    /// Selects all revisions of an article.
    /// </summary>
    public virtual List<ArticleRevision> SelectByArticleId(int articleId)
    {
        DynamicParameters parameters = new();
        parameters.Add("@articleId", articleId);

        using IDbConnection conn = this.CreateConnection();
        return this.Query<ArticleRevision>(parameters, "cnfg_ArticleRevisions_SelectByArticleId", conn);
    }

    /// <summary>
    /// Selects a single revision by id, scoped to the given article.
    /// </summary>
    public virtual ArticleRevision SelectById(int articleId, int articleRevisionId)
    {
        DynamicParameters parameters = new();
        parameters.Add("@articleId", articleId);
        parameters.Add("@articleRevisionId", articleRevisionId);

        using IDbConnection conn = this.CreateConnection();
        // The article id is checked as well, so a revision id belonging to another article gives
        // null.
        return this.Query<ArticleRevision>(parameters, "cnfg_ArticleRevisions_SelectById", conn).FirstOrDefault();
    }

    /// <summary>
    /// Keeps the newest <paramref name="keepNewest"/> revisions and removes the rest.
    /// Returns the number of rows removed.
    /// </summary>
    public virtual int Purge(int articleId, int? keepNewest, System.Guid correlationId)
    {
        DynamicParameters parameters = new();
        parameters.Add("@articleId", articleId);
        // A null keepNewest is sent as a database null; what that keeps is up to the procedure.
        parameters.Add("@keepNewest", keepNewest);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        using IDbConnection conn = this.CreateConnection();
        // The procedure must return the removed count as one row with one column; anything else
        // makes Single throw.
        return this.Query<int>(parameters, "cnfg_ArticleRevisions_Purge", conn).Single();
    }

    /// <summary>
    /// Deletes a single revision row. Returns true when a row was deleted, false otherwise.
    /// </summary>
    public virtual bool Delete(int articleId, int articleRevisionId, System.Guid correlationId)
    {
        DynamicParameters parameters = new();
        parameters.Add("@articleId", articleId);
        parameters.Add("@articleRevisionId", articleRevisionId);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        using IDbConnection conn = this.CreateConnection();
        // Any positive count means true; with zero or a negative count the result is false.
        return this.Query<int>(parameters, "cnfg_ArticleRevisions_Delete", conn).Single() > 0;
    }

    /// <summary>
    /// Returns the snapshot count per requested article.
    /// </summary>
    public virtual List<ArticleRevisionCount> CountByArticleIds(IEnumerable<int> articleIds)
    {
        DynamicParameters parameters = new();
        // Articles with no revisions may be missing from the result rather than listed with zero,
        // depending on the procedure.
        parameters.AddIdTable(articleIds, "articleIds");

        using IDbConnection conn = this.CreateConnection();
        return this.Query<ArticleRevisionCount>(parameters, "cnfg_ArticleRevisions_CountByArticleIds", conn);
    }
}
