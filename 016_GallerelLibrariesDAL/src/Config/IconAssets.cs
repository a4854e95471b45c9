/*
 * Reads and writes icon asset rows through Dapper, calling one named stored procedure per
 * operation. Each method builds its DynamicParameters, opens a connection from the base class's
 * CreateConnection, runs the procedure and disposes the connection in a finally block, so the
 * connection is released even when the call throws. Insert, update and delete also send the base
 * class's currentUser as @domainUser and the caller's correlationId alongside the row data.
 * Nothing is kept between calls apart from what the constructor hands to the base class.
 */
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Gallerel.Libraries.DAL.Config;

// DAL class for cnfg_IconAssets table.
// All methods use cnfg_IconAssets_* stored procedures (no inline SQL).
public class IconAssets : DataAccess
{
    public IconAssets(string connectionString, string currentUser) : base(connectionString, currentUser) { }

    // Returns all icon assets in the library.
    public virtual async Task<List<IconAssetModel>> SelectAllAsync()
    {
        var db = CreateConnection();
        try
        {
            // Rows are mapped to IconAssetModel by column name and copied into a list; an empty
            // result gives an empty list, not null.
            return (await db.QueryAsync<IconAssetModel>(
                    sql: "cnfg_IconAssets_SelectAll",
                    commandType: CommandType.StoredProcedure))
                .ToList();
        }
        finally
        {
            db?.Dispose();
        }
    }

    // Returns a single icon asset by ID, or null if not found.
    public virtual async Task<IconAssetModel> SelectByIdAsync(int iconAssetId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@iconAssetId", iconAssetId);

        var db = CreateConnection();
        try
        {
            var results = await db.QueryAsync<IconAssetModel>(
                sql: "cnfg_IconAssets_SelectById",
                param: parameters,
                commandType: CommandType.StoredProcedure);

            // Only the first mapped row is kept if the procedure returns several; no rows gives
            // null.
            return results.FirstOrDefault();
        }
        finally
        {
            db?.Dispose();
        }
    }

    // Returns the newly inserted iconAssetId.
    public virtual async Task<int> InsertAsync(IconAssetModel model, Guid correlationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@name", model.Name);
        parameters.Add("@category", model.Category);
        parameters.Add("@svgContent", model.SvgContent);
        parameters.Add("@fileName", model.FileName);
        parameters.Add("@contentType", model.ContentType);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        var db = CreateConnection();
        try
        {
            // QuerySingleAsync needs exactly one row back and reads its first column as the new
            // id; zero or several rows throw instead of returning a default.
            var result = await db.QuerySingleAsync<int>(
                sql: "cnfg_IconAssets_Insert",
                param: parameters,
                commandType: CommandType.StoredProcedure);

            return result;
        }
        finally
        {
            db?.Dispose();
        }
    }

    // Returns the updated icon asset, or null if not found.
    public virtual async Task<IconAssetModel> UpdateAsync(IconAssetModel model, Guid correlationId)
    {
        var parameters = new DynamicParameters();
        // Unlike InsertAsync, the key comes from the model, so the model must already carry the id
        // of an existing row.
        parameters.Add("@iconAssetId", model.IconAssetId);
        parameters.Add("@name", model.Name);
        parameters.Add("@category", model.Category);
        parameters.Add("@svgContent", model.SvgContent);
        parameters.Add("@fileName", model.FileName);
        parameters.Add("@contentType", model.ContentType);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        var db = CreateConnection();
        try
        {
            var results = await db.QueryAsync<IconAssetModel>(
                sql: "cnfg_IconAssets_Update",
                param: parameters,
                commandType: CommandType.StoredProcedure);

            // The first row the procedure returns is handed back; an empty result gives null
            // rather than an exception.
            return results.FirstOrDefault();
        }
        finally
        {
            db?.Dispose();
        }
    }

    // domainUser passed explicitly for audit trail.
    public virtual async Task DeleteAsync(int iconAssetId, Guid correlationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@iconAssetId", iconAssetId);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        var db = CreateConnection();
        try
        {
            // ExecuteAsync discards rows and the affected count, so this method reports nothing
            // about whether a row was removed.
            await db.ExecuteAsync(
                sql: "cnfg_IconAssets_Delete",
                param: parameters,
                commandType: CommandType.StoredProcedure);
        }
        finally
        {
            db?.Dispose();
        }
    }
}
