using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Dapper;
using global::Gallerel.Libraries.DAL.Base;
using global::Gallerel.Libraries.DAL.TableTypes;
using global::Gallerel.Libraries.Model.Config;
using global::Gallerel.Libraries.Model.Config.Interfaces;
using global::Gallerel.Libraries.Model.Config.Permissions;
using global::Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.DAL.Base
{
    public class MessageViews : DataAccess
    {
        #pragma warning disable AV1115
        /// <summary>
        /// Initializes a new instance of the <see cref="MessageViews"/> class.
        /// </summary>
        /// <param name="connectionString">
        /// The connection String.
        /// </param>
        /// <param name="currentUser"></param>
        public MessageViews(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        {
            // Does nothing
        }
        #pragma warning restore AV1115

        

        /// <summary>
        /// Inserts the integrations in message view.
        /// </summary>
        /// <param name="messageViewId">The message view id.</param>
        /// <param name="integrations">The integrations.</param>
        /// <param name="correlationId">Optional correlation ID to link all operations in the same batch/transaction.</param>
        protected void InsertIntegrationsInMessageView(int? messageViewId, List<Integration> integrations, Guid correlationId)
        {
            // A null id or an empty list means nothing to link, so nothing is inserted.
            if (!messageViewId.HasValue || integrations == null || integrations.Count == 0)
            {
                return;
            }

            // Each integration is inserted with its own call. A failure partway leaves the earlier
            // rows in place unless the caller wraps the loop in a transaction.
            foreach (var integration in integrations)
            {
                var parameters = new DynamicParameters();

                parameters.Add("@integrationId", integration.IntegrationId);
                parameters.Add("@messageViewId", messageViewId);
                // The integration's own ArtifactRenaming value is passed through, unlike the
                // per-view insert below, which passes null.
                parameters.Add("@artifactRenaming", integration.ArtifactRenaming);
                parameters.Add("@domainUser", this.currentUser);
                parameters.Add("@correlationId", correlationId);

                // Execute StoredProcedure with parameters. No result is returned.
                this.Execute(parameters, "cnfg_IntegrationsInMessageViews_Insert");
            }
        }

        /// <summary>
        /// Inserts the message views in integration.
        /// </summary>
        /// <param name="integrationId">The integration id.</param>
        /// <param name="messageViewIds">The message view ids.</param>
        /// <param name="oldMessageViewIds">The old message view ids.</param>
        /// <param name="correlationId">Optional correlation ID to link all operations in the same batch/transaction.</param>
        protected void InsertMessageViewsInIntegration(int? integrationId, List<int> messageViewIds, List<int> oldMessageViewIds, Guid correlationId)
        {
            // Only ids in messageViewIds but not in oldMessageViewIds are inserted, and nothing is
            // deleted here. For example, new {1,2,3} and old {2} inserts 1 and 3. Both lists must
            // be non-null, because Except throws on null.
            var newViewIds = messageViewIds.Except(oldMessageViewIds);

            foreach (var newViewId in newViewIds)
            {
                var parameters = new DynamicParameters();

                // integrationId.Value throws when it is null. The wrapper below returns early in
                // that case.
                parameters.Add("@integrationId", integrationId.Value);
                parameters.Add("@messageViewId", newViewId);
                parameters.Add("@artifactRenaming", null); // Artifacts must be new with New messageViews.
                parameters.Add("@domainUser", this.currentUser);
                parameters.Add("@correlationId", correlationId);

                // Execute StoredProcedure with parameters. No result is returned.
                this.Execute(parameters, "cnfg_IntegrationsInMessageViews_Insert");
            }
        }
        
        /// <summary>
        /// Without transactions insert integration message views.
        /// </summary>
        /// <param name="integrationId">The integration id.</param>
        /// <param name="views">The views.</param>
        /// <param name="oldViews">The old views.</param>
        /// <param name="correlationId">Optional correlation ID to link all operations in the same batch/transaction.</param>
        internal void WithoutTransaction_InsertMessageViewsInIntegration<T>(int? integrationId, List<T> views, List<T> oldViews, Guid correlationId) where T : MessageView
        {
            // An empty or null views list returns before anything runs. Removed links are
            // therefore not deleted here.
            if (!integrationId.HasValue || views == null || views.Count() == 0)
            {
                return;
            }

            if (oldViews == null)
            {
                oldViews = new List<T>();
            }

            // Views without an id are skipped on both sides, so only views already stored can be
            // linked.
            this.InsertMessageViewsInIntegration(integrationId, views.Where(v => v.MessageViewId.HasValue).Select(v => v.MessageViewId.Value).ToList(), oldViews.Where(v => v.MessageViewId.HasValue).Select(v => v.MessageViewId.Value).ToList(), correlationId);
        }

        /// <summary>
        /// Without transaction delete integrations in message views by integration id.
        /// </summary>
        /// <param name="integrationId">The integration id.</param>
        /// <param name="except">The except.</param>
        /// <param name="correlationId">Optional correlation ID to link all operations in the same batch/transaction.</param>
        internal void WithoutTransaction_DeleteIntegrationsInMessageViewsByIntegrationId(int? integrationId, List<int> except, Guid correlationId)
        {
            // A null integration id is a no-op rather than a delete of every link.
            if (!integrationId.HasValue)
            {
                return;
            }

            var parameters = new DynamicParameters();

            parameters.Add("@integrationId", integrationId.Value);
            // The ids in except are passed as a table parameter. Links to those message views are
            // expected to survive the delete.
            parameters.AddIntTable(except, "except");
            parameters.Add("@domainUser", this.currentUser);
            parameters.Add("@correlationId", correlationId);
            this.Execute(parameters, "cnfg_IntegrationsInMessageViews_DeleteByIntegrationId");
        }

        /// <summary>
        /// Selects the roles.
        /// </summary>
        /// <param name="messageView">The message view.</param>
        /// <param name="rolesContext">The roles context.</param>
        /// <param name="permissionsContext">The permissions context.</param>
        /// <returns>List&lt;Role&gt;.</returns>
        internal static List<Role> SelectRoles(MessageView messageView, Config.Roles rolesContext, Config.Permissions permissionsContext)
        {
            // This is resolved before any query runs, so an unsupported view type throws before
            // anything is read.
            var permissionObjecType = GetPermissionViewType(messageView);

            // MessageViewId.Value throws for a view that has not been saved yet.
            var roles = rolesContext.SelectByMessageViewId(messageView.MessageViewId.Value, true);
            var permissions = permissionsContext.SelectByObject(permissionObjecType, messageView.MessageViewId.Value);

            foreach (var r in roles)
            {
                // Each role receives only the permissions with its own RoleId. A role with no
                // match gets an empty list.
                r.Permissions = permissions.Where(
                    op => op.RoleId == r.RoleId)
                    .ToList();
            }

            return roles;
        }

        /// <summary>
        /// Inserts the or update roles.
        /// </summary>
        /// <param name="messageView">The message view.</param>
        /// <param name="oldRoles">The old roles.</param>
        /// <param name="rolesContext">The roles context.</param>
        /// <param name="permissionsContext">The permissions context.</param>
        /// <param name="correlationId">Optional correlation ID to link all operations in the same batch/transaction.</param>
        internal static void InsertOrUpdateRolesAndPermissions(MessageView messageView, List<Role> oldRoles, Config.Roles rolesContext, Config.Permissions permissionsContext, Guid correlationId)
        {
            // This throws for an unsupported view type before any role row is written.
            var permissionObjecType = GetPermissionViewType(messageView);

            // Roles are written before permissions. The permissions call receives the same new and
            // old role lists.
            rolesContext.WithoutTransaction_InsertOrUpdateRolesInMessageView(messageView.MessageViewId.Value, messageView.Roles, oldRoles, correlationId);
            permissionsContext.WithoutTransaction_InsertOrUpdateInRolesInObject(permissionObjecType, messageView.MessageViewId.Value, messageView.Roles, oldRoles, correlationId);
        }

        /// <summary>
        /// Deletes the roles and permissions.
        /// </summary>
        /// <param name="messageView">The message view.</param>
        /// <param name="oldRoles">The old roles.</param>
        /// <param name="rolesContext">The roles context.</param>
        /// <param name="permissionsContext">The permissions context.</param>
        /// <param name="correlationId">Optional correlation ID to link all operations in the same batch/transaction.</param>
        internal static void DeleteRolesAndPermissions(MessageView messageView, List<Role> oldRoles, Config.Roles rolesContext, Config.Permissions permissionsContext, Guid correlationId)
        {
            rolesContext.WithoutTransaction_DeleteRolesInMessageView(messageView.MessageViewId.Value, messageView.Roles, oldRoles, correlationId);
            // Permissions are removed by role lists only, with no object type, unlike the insert
            // path.
            permissionsContext.WithoutTransaction_DeleteInRolesInObject(messageView.Roles, oldRoles, correlationId);
        }

        #region Helpers
        /// <summary>
        /// Gets the type of the message view.
        /// </summary>
        /// <param name="messageView">The message view.</param>
        /// <returns>PermissionObjecType.</returns>
        /// <exception cref="Exception">Unexpected MessageViewType</exception>
        private static PermissionObjectTypes GetPermissionViewType(MessageView messageView)
        {
            PermissionObjectTypes permissionObjecType;

            // Only the PerformanceView and PerformanceViewIntegration config types map to a
            // permission object type. Any other type throws.
            if (messageView.GetConfigItemType() == ConfigItemTypes.MonitorView)
            {
                permissionObjecType = PermissionObjectTypes.MessageViewFilteredOnApplication;
            }
            else if (messageView.GetConfigItemType() == ConfigItemTypes.LogView)
            {
                permissionObjecType = PermissionObjectTypes.MessageViewFilteredOnIntegration;
            }
            else
            {
                throw new Exception(String.Format(CultureInfo.InvariantCulture, "Unexpected Message View Type: {0}", messageView.GetConfigItemType()));
            }

            return permissionObjecType;
        }
        #endregion

        /// <summary>
        /// Executes a stored procedure expecting flat result rows containing optional tag columns.
        /// Uses Dapper's multi-mapping to correctly associate ArticleTagId with its parent MessageView.
        /// </summary>
        /// <typeparam name="T">Concrete MessageView type (LogView or PerformanceView).</typeparam>
        /// <param name="p">The Dapper dynamic parameters.</param>
        /// <param name="procedureName">The stored procedure name.</param>
        /// <returns>List of distinct MessageView instances with their tags populated.</returns>
        internal List<T> QueryLightWithTags<T>(DynamicParameters p, string procedureName)
            where T : MessageView
        {
            // The mapping closure captures and updates this, so it tracks the view being built
            // across rows.
            T currentView = null;
            List<T> messageViews = new List<T>();

            using (IDbConnection sqlConnection = this.CreateConnection())
            {
                // Splitting on "ArticleTagId" means every column from ArticleTagId onward maps to
                // the ArticleTag. The view columns must therefore come before it in the result
                // set. The returned sequence repeats views once per row and is discarded;
                // messageViews holds the distinct list.
                _ = sqlConnection.Query<T, ArticleTag, T>(
                    procedureName,
                    (mv, at) =>
                    {
                        // Rows must arrive ordered by MessageViewId. A new view is started
                        // whenever the id changes, so rows for one view split by another view's
                        // rows would give two instances of the same view.
                        if (currentView == null || currentView.MessageViewId != mv.MessageViewId)
                        {
                            currentView = mv;
                            currentView.Tags = new List<Tag>();
                            messageViews.Add(currentView);
                        }

                        // A view with no tags yields one row whose tag columns are null, so at is
                        // null and the view keeps an empty Tags list. The Any check drops a tag
                        // repeated across rows of the same view.
                        if (at != null && !currentView.Tags.Any(a => a.TagId == at.ArticleTagId))
                        {
                            currentView.Tags.Add(Config.ArticleTags.AsTag(at));
                        }

                        return currentView;
                    },
                    p,
                    null,
                    true,
                    "ArticleTagId",
                    null,
                    CommandType.StoredProcedure);
            }

            return messageViews;
        }
    }
}
