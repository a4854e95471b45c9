/*
 * Loads dynamic values through one stored procedure whose flat result rows each carry a value, a
 * resource, a category and an application. Dapper splits each row into these four objects. The
 * mapping callback folds consecutive rows back into a tree of values, each holding lists of its
 * children. This depends on the procedure returning rows grouped by value id.
 */
using System.Data;
using System.Data.Common;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.ControlDynamicValues;

namespace Gallerel.Libraries.DAL.Config;

public class ResourceDynamicValues(string connectionString, string currentUser) : DataAccess(connectionString, currentUser)
{
    public ResourceDynamicValue? SelectById(int resourceDynamicValueId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@resourceDynamicValueId", resourceDynamicValueId);

        return Query(parameters, "cnfg_ResourceDynamicValues_SelectById").FirstOrDefault();
    }

    private List<ResourceDynamicValue> Query(DynamicParameters p, string procedureName)
    {
        // The cursor variables remember the last value and the last child of each kind, so
        // consecutive repeats can be recognised.
        ResourceDynamicValue? current = null;
        var result = new List<ResourceDynamicValue>();
        ControlDynamicValueResource? currentResource = null;
        ControlDynamicValueCategory? currentCategory = null;
        ControlDynamicValueApplication? currentApplication = null;

        using (var connection = CreateConnection())
        {
            // The mapped sequence Dapper returns is ignored; the tree is built in result as a side
            // effect of the callback, which runs for every row during this call.
            connection.Query<
                ResourceDynamicValue,
                ControlDynamicValueResource,
                ControlDynamicValueCategory,
                ControlDynamicValueApplication,
                ResourceDynamicValue
                >(
                procedureName,
                (rdv, r, c, a) =>
                {
                    // A new value starts only when its id differs from the previous row's. Rows
                    // for value 7, 7, 9 yield two entries, so rows for one value must be adjacent.
                    if (current is null || current.ResourceDynamicValueId != rdv.ResourceDynamicValueId)
                    {
                        rdv.Resources = [];
                        rdv.Categories = [];
                        rdv.Applications = [];

                        result.Add(rdv);

                        current = rdv;

                        // The child cursors are reset so that a first child whose id equals the
                        // previous value's last child is still added to the new value.
                        currentResource = null;
                        currentCategory = null;
                        currentApplication = null;
                    }

                    // Null children are skipped, so a value with no resources ends up with an
                    // empty list rather than a list holding null.
                    if (r is not null)
                    {
                        // Only a child whose id differs from the immediately preceding one is
                        // added. Resource ids 1, 1, 2 give [1, 2], but 1, 2, 1 give [1, 2, 1].
                        if (currentResource is null || currentResource.ResourceId != r.ResourceId)
                        {
                            currentResource = r;
                            current?.Resources.Add(currentResource);
                        }
                    }

                    if (c is not null)
                    {
                        if (current is not null && !current.Categories.Any(x => x.CategoryId == c.CategoryId))
                        {
                            currentCategory = c;
                            current?.Categories.Add(currentCategory);
                        }
                    }

                    if (a is not null)
                    {
                        if (current is not null && !current.Applications.Any(x => x.ApplicationId == a.ApplicationId))
                        {
                            currentApplication = a;
                            current?.Applications.Add(currentApplication);
                        }
                    }

                    // current is never null here, because the first branch sets it on the first
                    // row.
                    return current!;
                },
                p,
                splitOn: "ResourceId,CategoryId,ApplicationId",
                commandType: CommandType.StoredProcedure
            );
        }

        return result;
    }
}
