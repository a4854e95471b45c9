using System.Collections.Generic;
using System.Data;
using System.Linq;

using Dapper;

using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.ControlDynamicValues;

namespace Gallerel.Libraries.DAL.Config
{
    /// <summary>
    /// Sql DataAccess for Resource Dynamic Values configuration
    /// </summary>
    public class ResourceDynamicValues : DataAccess
    {
        /// <summary>
        /// The constructor requires a connection string to the Gallerel database.
        /// </summary>
        /// <param name="connectionString">Connection string</param>
        /// <param name="currentUser">Windows User of current application.</param>
        public ResourceDynamicValues(string connectionString, string currentUser) : base(connectionString, currentUser)
        { }

        /// <summary>
        /// Returns one resource dynamic value if found.
        /// </summary>
        /// <param name="resourceDynamicValueId">The reource dynamic value id.</param>
        /// <returns>ResourceDynamicValue object.</returns>
        public ResourceDynamicValue SelectById(int resourceDynamicValueId)
        {
            var p = new DynamicParameters();
            p.Add("@resourceDynamicValueId", resourceDynamicValueId);

            return Query(p, "cnfg_ResourceDynamicValues_SelectById")
                .FirstOrDefault();
        }

        /// <summary>
        /// Help method.
        /// </summary>
        /// <param name="p">DynamicParameters</param>
        /// <param name="procedureName">The name of the Stored Procedure.</param>
        private List<ResourceDynamicValue> Query(DynamicParameters p, string procedureName)
        {
            // The last parent and the last child of each kind seen are tracked, so joined rows
            // fold correctly only when the procedure returns them grouped by parent id.
            ResourceDynamicValue? current = null;
            var resourceDynamicValues = new List<ResourceDynamicValue>();
            ControlDynamicValueResource? currentResource = null;
            ControlDynamicValueCategory? currentCategory = null;
            ControlDynamicValueApplication? currentApplication = null;

            using (var cnn = CreateConnection())
            {
                // Each row is split into four objects at the columns named in splitOn. Dapper
                // gives null for a part whose columns are all null, as with a parent that has no
                // linked resource.
                cnn.Query<ResourceDynamicValue, ControlDynamicValueResource, ControlDynamicValueCategory, ControlDynamicValueApplication, ResourceDynamicValue>
                    (
                        procedureName
                        , (rdv, r, c, a) =>
                        {
                            // A new parent id starts a new object and resets the child trackers.
                            // If the same id appears again after a different one, it is added as a
                            // separate entry.
                            if (current is null || current.ResourceDynamicValueId != rdv.ResourceDynamicValueId)
                            {
                                // The collections are created here so that the Add calls below
                                // never run on a null list.
                                rdv.Resources = [];
                                rdv.Categories = [];
                                rdv.Applications = [];

                                resourceDynamicValues.Add(rdv);
                                current = rdv;
                                currentResource = null;
                                currentCategory = null;
                                currentApplication = null;
                            }

                            // Only a resource that repeats the immediately preceding one is
                            // skipped. For example, the sequence 5, 5, 7, 5 yields 5, 7, 5.
                            if (r is not null && (currentResource is null || currentResource.ResourceId != r.ResourceId))
                            {
                                currentResource = r;
                                current.Resources.Add(currentResource);
                            }

                            // A category already in the list is skipped, wherever it came before.
                            if (c is not null && !current.Categories.Any(x => x.CategoryId == c.CategoryId))
                            {
                                currentCategory = c;
                                current.Categories.Add(currentCategory);
                            }

                            // An application already in the list is skipped, wherever it came
                            // before.
                            if (a is not null && !current.Applications.Any(x => x.ApplicationId == a.ApplicationId))
                            {
                                currentApplication = a;
                                current.Applications.Add(currentApplication);
                            }

                            // The list Dapper returns is discarded; the folded result is collected
                            // in resourceDynamicValues instead.
                            return current;
                        },
                         p
                        , commandType: CommandType.StoredProcedure
                        , splitOn: "ResourceId,CategoryId,ApplicationId"
                    );
            }

            // Returns an empty list when the procedure yields no rows.
            return resourceDynamicValues;
        }
    }
}
