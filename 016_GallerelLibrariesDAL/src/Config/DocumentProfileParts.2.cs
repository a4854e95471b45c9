using Dapper;

using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.DAL.Config;

/// <summary>
/// DataAccess class for DocumentProfileParts.
/// </summary>
public class DocumentProfileParts(string connectionString, string currentUser) : DataAccess(connectionString, currentUser)
{
    /// <summary>
    /// Selects the parts of a document profile, ordered by sort order.
    /// </summary>
    public List<DocumentProfilePart> SelectByProfileId(int documentProfileId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@documentProfileId", documentProfileId);

        using var connection = CreateConnection();
        // The connection is disposed when the method returns. The result is already a List, so no
        // rows are read after that.
        return Query<DocumentProfilePart>(parameters, "cnfg_DocumentProfileParts_SelectByProfileId", connection);
    }

    /// <summary>
    /// Selects a single part of a document profile by id.
    /// </summary>
    /// <param name="documentProfilePartId">The id of the part.</param>
    /// <returns>The document profile part.</returns>
    public DocumentProfilePart? SelectById(int documentProfilePartId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@documentProfilePartId", documentProfilePartId);

        using var connection = CreateConnection();
        return Query<DocumentProfilePart>(parameters, "cnfg_DocumentProfileParts_SelectById", connection).FirstOrDefault();
    }

    /// <summary>
    /// Inserts a part to an existing document profile.
    /// </summary>
    /// <param name="part">The part to insert.</param>
    /// <param name="correlationId">The correlation id of the request.</param>
    /// <returns>The inserted part.</returns>
    public DocumentProfilePart Insert(DocumentProfilePart part, Guid correlationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@documentProfileId", part.DocumentProfileId);
        // Kind is sent as a byte. Update never sends it, so a part's kind is fixed once it is
        // inserted.
        parameters.Add("@kind", (byte)part.Kind);
        parameters.Add("@name", part.Name);
        parameters.Add("@snippetArticleId", part.SnippetArticleId);
        parameters.Add("@sortOrder", part.SortOrder);
        parameters.Add("@isRequired", part.IsRequired);
        parameters.Add("@sectionKey", part.SectionKey);
        // The acting user and the request's correlation id go with every write, so the procedure
        // can attribute the change to a user and a request.
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        using var connection = CreateConnection();
        // The null-forgiving operator only silences the compiler. If the procedure returns no row,
        // callers still receive null.
        return Query<DocumentProfilePart>(parameters, "cnfg_DocumentProfileParts_Insert", connection).FirstOrDefault()!;
    }

    /// <summary>
    /// Updates an existing part of a document profile.
    /// </summary>
    /// <param name="part">The part to update.</param>
    /// <param name="correlationId">The correlation id of the request.</param>
    /// <returns>The updated part.</returns>
    public DocumentProfilePart Update(DocumentProfilePart part, Guid correlationId)
    {
        var parameters = new DynamicParameters();
        // Value throws InvalidOperationException for a part without an id, before any connection
        // is opened.
        parameters.Add("@documentProfilePartId", part.DocumentProfilePartId!.Value);
        parameters.Add("@name", part.Name);
        parameters.Add("@snippetArticleId", part.SnippetArticleId);
        parameters.Add("@sortOrder", part.SortOrder);
        parameters.Add("@isRequired", part.IsRequired);
        parameters.Add("@sectionKey", part.SectionKey);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        using var connection = CreateConnection();
        return Query<DocumentProfilePart>(parameters, "cnfg_DocumentProfileParts_Update", connection).FirstOrDefault()!;
    }

    /// <summary>
    /// Marks a part as the Master Content part of its document profile.
    /// </summary>
    /// <param name="documentProfilePartId">The id of the part to mark as Master Content.</param>
    /// <param name="correlationId">The correlation id of the request.</param>
    /// <returns>The updated part.</returns>
    public DocumentProfilePart SetMasterContentPart(int documentProfilePartId, Guid correlationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@documentProfilePartId", documentProfilePartId);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        using var connection = CreateConnection();
        // The procedure decides how the master flag changes for the profile's parts. Only the row
        // for the given part is returned.
        return Query<DocumentProfilePart>(parameters, "cnfg_DocumentProfileParts_SetMasterContentPart", connection).FirstOrDefault()!;
    }

    /// <summary>
    /// Deletes a part from a document profile.
    /// </summary>
    /// <param name="documentProfilePartId">The id of the part to delete.</param>
    /// <param name="correlationId">The correlation id of the request.</param>
    public void Delete(int documentProfilePartId, Guid correlationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@documentProfilePartId", documentProfilePartId);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        // Unlike the reads and writes above, this opens no connection here. Execute gets only the
        // parameters and the procedure name.
        Execute(parameters, "cnfg_DocumentProfileParts_Delete");
    }
}
