/*
 * Maps each document profile part operation to one stored procedure call. Every method builds a
 * DynamicParameters set. Reads and writes that return a row open a connection from
 * CreateConnection and take the rows the procedure returns. Insert, Update, SetMasterContentPart
 * and Delete also pass currentUser and the caller's correlationId, so each change records who made
 * it and which operation it belongs to. Delete calls Execute with no connection of its own,
 * because it expects no row back.
 */
#nullable enable
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace Gallerel.Libraries.DAL.Config
{
    /// <summary>
    /// Class DocumentProfileParts - CRUD operations for the Gallerel database table/entity (cnfg_DocumentProfileParts).
    /// </summary>
    /// <seealso cref="Gallerel.Libraries.DAL.Base.DataAccess" />
    public class DocumentProfileParts : DataAccess
    {
        public DocumentProfileParts(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }

        /// <summary>Selects all Document Profile Parts for a given Document Profile.</summary>
        public List<DocumentProfilePart> SelectByProfileId(int documentProfileId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@documentProfileId", documentProfileId);

            // The using block disposes the connection as soon as Query returns. That is safe
            // because Query hands back a finished List, so no rows are read after the connection
            // closes.
            using (DbConnection conn = CreateConnection())
            {
                return Query<DocumentProfilePart>(parameters, "cnfg_DocumentProfileParts_SelectByProfileId", conn);
            }
        }

        /// <summary>Selects a single Document Profile Part by ID.</summary>
        public DocumentProfilePart? SelectById(int documentProfilePartId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@documentProfilePartId", documentProfilePartId);

            using (DbConnection conn = CreateConnection())
            {
                // FirstOrDefault turns an unknown id into null instead of an exception, so callers
                // must check the result.
                return Query<DocumentProfilePart>(parameters, "cnfg_DocumentProfileParts_SelectById", conn).FirstOrDefault();
            }
        }

        /// <summary>Inserts a new Document Profile Part.</summary>
        public DocumentProfilePart? Insert(DocumentProfilePart part, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@documentProfileId", part.DocumentProfileId);
            // Kind is sent as its numeric value narrowed to a byte. Only Insert passes a kind, so
            // Update cannot change the kind of an existing part.
            parameters.Add("@kind", (byte)part.Kind);
            parameters.Add("@name", part.Name);
            parameters.Add("@snippetArticleId", part.SnippetArticleId);
            parameters.Add("@sortOrder", part.SortOrder);
            parameters.Add("@isRequired", part.IsRequired);
            parameters.Add("@sectionKey", part.SectionKey);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            using (DbConnection conn = CreateConnection())
            {
                // Returns the row the insert procedure sends back, which carries the new id. The
                // result is null if the procedure returns no row.
                return Query<DocumentProfilePart>(parameters, "cnfg_DocumentProfileParts_Insert", conn).FirstOrDefault();
            }
        }

        /// <summary>Updates a Document Profile Part.</summary>
        public DocumentProfilePart? Update(DocumentProfilePart part, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            // The part must already have an id: if DocumentProfilePartId is null, .Value throws
            // InvalidOperationException before any database call is made.
            parameters.Add("@documentProfilePartId", part.DocumentProfilePartId!.Value);
            // DocumentProfileId is not sent here, so Update cannot move a part to a different
            // document profile.
            parameters.Add("@name", part.Name);
            parameters.Add("@snippetArticleId", part.SnippetArticleId);
            parameters.Add("@sortOrder", part.SortOrder);
            parameters.Add("@isRequired", part.IsRequired);
            parameters.Add("@sectionKey", part.SectionKey);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            using (DbConnection conn = CreateConnection())
            {
                return Query<DocumentProfilePart>(parameters, "cnfg_DocumentProfileParts_Update", conn).FirstOrDefault();
            }
        }

        /// <summary>Sets a Document Profile Part as the master content part.</summary>
        public DocumentProfilePart? SetMasterContentPart(int documentProfilePartId, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@documentProfilePartId", documentProfilePartId);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            using (DbConnection conn = CreateConnection())
            {
                // The result is the part row as returned by the procedure after the change, or
                // null when no row comes back.
                return Query<DocumentProfilePart>(parameters, "cnfg_DocumentProfileParts_SetMasterContentPart", conn).FirstOrDefault();
            }
        }

        /// <summary>Deletes a Document Profile Part.</summary>
        public void Delete(int documentProfilePartId, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@documentProfilePartId", documentProfilePartId);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            // Unlike the other methods, Delete returns nothing. The caller gets no row to confirm
            // what was removed.
            Execute(parameters, "cnfg_DocumentProfileParts_Delete");
        }
    }
}
