/*
 * Wraps the stored procedures that keep article revision history. Each public method builds a
 * Dapper parameter set, opens a new connection for that call alone, and runs one named procedure
 * through the inherited Query helper. The methods that change history (insert, purge, delete,
 * copy) also send the constructor's currentUser as @domainUser and a correlation id from the
 * caller, so every change is tied to a user and to a group of related actions. The read methods
 * send only keys. Count results come back as a one-row int read with Single(), which throws when
 * the procedure returns no row or more than one.
 */
using System.Data;
using System.Data.Common;

using Dapper;

using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.DAL.Config;

/// <summary>
/// Data access for ArticleRevisions
/// </summary>
/// <param name="connectionString">A valid Gallerel Database Connection string</param>
/// <param name="currentUser">current logged on user</param>
/// <seealso cref="Base.DataAccess" />
public class ArticleRevisions(string connectionString, string currentUser) : Base.DataAccess(connectionString, currentUser)
{

    /// <summary>
    /// Insert a new revision.
    /// </summary>
    /// <param name="revision">The revision to insert.</param>
    /// <param name="correlationId">The correlation id which ties the snapshot to the revision.</param>
    /// <returns>The inserted ArticleRevision populated with its new ArticleRevisionId and RevisionNumber.</returns>
    public virtual ArticleRevision Insert(ArticleRevision revision, Guid correlationId)
    {
        // Throws before any parameters are built or any connection is opened when revision is
        // null.
        ArgumentNullException.ThrowIfNull(revision);

        DynamicParameters parameters = new();
        parameters.Add("@articleId", revision.ArticleId, null, ParameterDirection.Input);
        // Reason and ContentType are sent as their numeric value cast to byte with DbType.Byte, so
        // the procedure receives a number rather than the enum name.
        parameters.Add("@reason", (byte)revision.Reason, DbType.Byte, ParameterDirection.Input);
        parameters.Add("@title", revision.Title, null, ParameterDirection.Input);
        parameters.Add("@contentType", (byte)revision.ContentType, DbType.Byte, ParameterDirection.Input);
        parameters.Add("@documentProfileId", revision.DocumentProfileId, null, ParameterDirection.Input);
        parameters.Add("@composedContent", revision.ComposedContent, null, ParameterDirection.Input);
        parameters.Add("@partsSnapshot", revision.PartsSnapshot, null, ParameterDirection.Input);
        parameters.Add("@generationKey", revision.GenerationKey, null, ParameterDirection.Input);
        // The acting user comes from the constructor, not from the revision, so one instance
        // always records the same user.
        parameters.Add("@domainUser", currentUser, null, ParameterDirection.Input);
        parameters.Add("@correlationId", correlationId, null, ParameterDirection.Input);

        using var connection = CreateConnection();

        // Single() requires exactly one returned row; no row or several rows throw
        // InvalidOperationException and leave the caller's revision unchanged.
        ArticleRevision insertedRevision = Query<ArticleRevision>(parameters, "cnfg_ArticleRevisions_Insert", connection).Single();

        // Only the new id and revision number are copied from the returned row onto the caller's
        // object, and that same object is returned. For example, a returned row with id 42 and
        // number 7 sets those two values on the passed revision, while its other fields keep the
        // caller's values.
        revision.ArticleRevisionId = insertedRevision.ArticleRevisionId;
        revision.RevisionNumber = insertedRevision.RevisionNumber;
        // The correlation id is set locally from the argument, not read back from the database.
        revision.CorrelationId = correlationId;

        return revision;
    }

    /// <summary>
    /// Select all revisions for an Article.
    /// </summary>
    /// <param name="articleId">The Article identity key.</param>
    /// <returns>The list of revisions.</returns>
    public virtual List<ArticleRevision> SelectByArticleId(int articleId)
    {
        DynamicParameters parameters = new();
        parameters.Add("@articleId", articleId, null, ParameterDirection.Input);

        // The using declaration disposes the connection when the method exits, after Query has
        // built the list.
        using var connection = CreateConnection();

        // The list order is whatever order the procedure returns.
        return Query<ArticleRevision>(parameters, "cnfg_ArticleRevisions_SelectByArticleId", connection);
    }

    /// <summary>
    /// Select a single revision by Article and revision identity keys.
    /// </summary>
    /// <param name="articleId">The Article identity key.</param>
    /// <param name="articleRevisionId">The ArticleRevision identity key.</param>
    /// <returns>The revision or null if it does not exist.</returns>
    public virtual ArticleRevision SelectById(int articleId, int articleRevisionId)
    {
        DynamicParameters parameters = new();
        parameters.Add("@articleId", articleId, null, ParameterDirection.Input);
        parameters.Add("@articleRevisionId", articleRevisionId, null, ParameterDirection.Input);

        using var connection = CreateConnection();

        // FirstOrDefault gives null when the procedure returns no row and takes the first row when
        // it returns several, so callers must check for null.
        return Query<ArticleRevision>(parameters, "cnfg_ArticleRevisions_SelectById", connection).FirstOrDefault();
    }

    /// <summary>
    /// Purge revision history for an Article.
    /// </summary>
    /// <param name="articleId">The Article identity key.</param>
    /// <param name="keepNewest">Number of newest revisions to keep.</param>
    /// <param name="correlationId">The purge correlation id.</param>
    /// <returns>The number of rows deleted.</returns>
    public virtual int Purge(int articleId, int? keepNewest, Guid correlationId)
    {
        DynamicParameters parameters = new();
        parameters.Add("@articleId", articleId, null, ParameterDirection.Input);
        // A null keepNewest is passed on unchanged as a database null and is not turned into zero.
        parameters.Add("@keepNewest", keepNewest, null, ParameterDirection.Input);
        parameters.Add("@domainUser", currentUser, null, ParameterDirection.Input);
        parameters.Add("@correlationId", correlationId, null, ParameterDirection.Input);

        using var connection = CreateConnection();

        // The deleted-row count is the single value of the procedure's single result row.
        return Query<int>(parameters, "cnfg_ArticleRevisions_Purge", connection).Single();
    }

    /// <summary>
    /// Delete a single revision from history.
    /// </summary>
    /// <param name="articleId">The Article identity key.</param>
    /// <param name="articleRevisionId">The ArticleRevision identity key.</param>
    /// <param name="correlationId">The correlation id.</param>
    /// <returns>True if the revision existed.</returns>
    public virtual bool Delete(int articleId, int articleRevisionId, Guid correlationId)
    {
        DynamicParameters parameters = new();
        parameters.Add("@articleId", articleId, null, ParameterDirection.Input);
        parameters.Add("@articleRevisionId", articleRevisionId, null, ParameterDirection.Input);
        parameters.Add("@domainUser", currentUser, null, ParameterDirection.Input);
        parameters.Add("@correlationId", correlationId, null, ParameterDirection.Input);

        using var connection = CreateConnection();

        // Any positive count means the revision existed. A result of 1 gives true, and 0 gives
        // false.
        return Query<int>(parameters, "cnfg_ArticleRevisions_Delete", connection).Single() > 0;
    }

    /// <summary>
    /// Copy revisions from a source Article into a target Article.
    /// </summary>
    /// <param name="sourceArticleId">The source Article identity key.</param>
    /// <param name="targetArticleId">The target Article identity key.</param>
    /// <param name="upToRevisionNumber">Only revisions with a number at or below this value are copied.</param>
    /// <param name="correlationId">The correlation id tying the copies to the central action.</param>
    /// <returns>The number of revisions copied.</returns>
    public virtual int CopyToArticle(int sourceArticleId, int targetArticleId, int upToRevisionNumber, Guid correlationId)
    {
        DynamicParameters parameters = new();
        parameters.Add("@sourceArticleId", sourceArticleId, null, ParameterDirection.Input);
        parameters.Add("@targetArticleId", targetArticleId, null, ParameterDirection.Input);
        // The limit is passed as given, and the procedure does the selection of which revisions to
        // copy.
        parameters.Add("@upToRevisionNumber", upToRevisionNumber, null, ParameterDirection.Input);
        parameters.Add("@domainUser", currentUser, null, ParameterDirection.Input);
        parameters.Add("@correlationId", correlationId, null, ParameterDirection.Input);

        using var connection = CreateConnection();

        // The copied count is read the same way as in Purge, so a missing result row throws
        // instead of giving zero.
        return Query<int>(parameters, "cnfg_ArticleRevisions_CopyToArticle", connection).Single();
    }

    /// <summary>
    /// Count the Revisions for a set of Articles in one round trip.
    /// </summary>
    /// <param name="articleIds">The Article identity keys.</param>
    /// <returns>The per-Article revision counts.</returns>
    public virtual List<ArticleRevisionCount> CountByArticleIds(IEnumerable<int> articleIds)
    {
        DynamicParameters parameters = new();
        // AddIdTable puts the whole id set into one parameter named articleIds, so a single
        // procedure call serves any number of ids.
        parameters.AddIdTable(articleIds, "articleIds");

        using DbConnection connection = CreateConnection();

        // The per-article counts are returned as the list the procedure produces, with no
        // filtering or reordering here.
        return Query<ArticleRevisionCount>(parameters, "cnfg_ArticleRevisions_CountByArticleIds", connection);
    }
}
