/*
 * Loads and saves integration landscapes through Dapper stored procedures, attaching to each
 * landscape the integration read from the same result row. Every public method goes through the
 * private Query helper, which maps each row into a landscape and an integration and merges
 * consecutive rows with the same landscape id. Insert and Update share base parameters from
 * CreateDefaultInsertUpdateParameters, with Update adding the key and status flags.
 */
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Gallerel.Libraries.DAL.Config
{
    public class IntegrationLandscapes : DataAccess
    {
        /// <inheritdoc />
        public IntegrationLandscapes(string connectionString, string currentUser) : base(connectionString, currentUser) { }

        /// <summary>
        /// Gets a IntegratinonLandscape model by specified "@integrationLandscapeId"
        /// </summary>
        public IntegrationLandscape SelectById(int integrationLandscapeId)
        {
            var p = new DynamicParameters();
            p.Add("@integrationLandscapeId", integrationLandscapeId);
            // SingleOrDefault gives null when nothing comes back and throws if Query returns two
            // or more landscapes.
            return Query(p, "cnfg_IntegrationLandscapes_SelectById").SingleOrDefault();
        }

        /// <summary>
        /// Gets all IntegrationLandscape models that corresponds to a specified "@integrationId"
        /// </summary>
        public List<IntegrationLandscape> SelectByIntegrationId(int integrationId)
        {
            var p = new DynamicParameters();
            p.Add("@integrationId", integrationId);
            return Query(p, "cnfg_IntegrationLandscapes_SelectByIntegrationId");
        }

        /// <summary>
        /// Gets a specific IntegrationLandscape model by specified "@integrationId" and "@DisplayMode".
        /// </summary>
        public IntegrationLandscape SelectByIntegrationIdAndDisplayMode(int integrationLandscapeId, IntegrationLandscapeDisplayMode displayMode)
        {
            var p = new DynamicParameters();
            // The argument is sent as @integrationId to the same procedure SelectByIntegrationId
            // uses; the display mode is then matched in memory by comparing both enums as
            // integers, and two landscapes with that mode make SingleOrDefault throw.
            p.Add("@integrationId", integrationLandscapeId);
            return Query(p, "cnfg_IntegrationLandscapes_SelectByIntegrationId")
                .SingleOrDefault(il => (int)il.DisplayMode == (int)displayMode);
        }

        public IntegrationLandscape Insert(IntegrationLandscape integrationLandscape, Guid correlationId)
        {
            var p = CreateDefaultInsertUpdateParameters(integrationLandscape, correlationId);
            // Single needs the procedure to return exactly one distinct landscape; none or several
            // throw.
            return Query(p, "cnfg_IntegrationLandscapes_Insert").Single();
        }

        public IntegrationLandscape Update(IntegrationLandscape integrationLandscape, Guid correlationId)
        {
            var p = CreateDefaultInsertUpdateParameters(integrationLandscape, correlationId);
            p.Add("@integrationLandscapeId", integrationLandscape.IntegrationLandscapeId);
            // IsActive and IsDeleted are read through casts to ConfigActiveDeletedItem and
            // ConfigDeletedItem; Insert sends neither flag.
            p.Add("@isActive", ((ConfigActiveDeletedItem)integrationLandscape).IsActive);
            p.Add("@isDeleted", ((ConfigDeletedItem)integrationLandscape).IsDeleted);
            return Query(p, "cnfg_IntegrationLandscapes_Update").Single();
        }

        private DynamicParameters CreateDefaultInsertUpdateParameters(IntegrationLandscape integrationLandscape, Guid correlationId)
        {
            var p = new DynamicParameters();
            // Integration must be set and its nullable IntegrationId must hold a value, otherwise
            // this throws before any database call.
            p.Add("@integrationId", integrationLandscape.Integration.IntegrationId.Value);
            p.Add("@displayMode", (int)integrationLandscape.DisplayMode);
            p.Add("@positions", (string)integrationLandscape.Positions);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);
            return p;
        }

        private List<IntegrationLandscape> Query(DynamicParameters p, string procedureName)
        {
            IntegrationLandscape previous = null;
            var integrationLandscapes = new List<IntegrationLandscape>();
            using (var db = CreateConnection())
            {
                // Dapper splits each row at the IntegrationId column: earlier columns fill the
                // landscape, the rest fill the Integration. Because buffered is true, all rows are
                // read before Query returns, so the list is complete when the connection is
                // disposed; the returned sequence itself goes unused.
                var integrationLandscape = db.Query<IntegrationLandscape, Integration, IntegrationLandscape>(
                                procedureName,
                                (il, i) =>
                                {
                                    // Only adjacent duplicates merge: landscape ids 5, 5, 7 give a
                                    // list of 5 and 7, with 5 keeping the integration from its
                                    // first row, but ids 5, 7, 5 would add 5 twice.
                                    if (previous == null || (previous?.IntegrationLandscapeId != il.IntegrationLandscapeId))
                                    {
                                        il.Integration = i;
                                        integrationLandscapes.Add(il);

                                        previous = il;
                                    }

                                    return previous;
                                },
                                p,
                                null,
                                true,
                                "IntegrationId",
                                null,
                                CommandType.StoredProcedure);
            }

            return integrationLandscapes;
        }
    }
}
