/*
 * Removes repository entities permanently and previews what such a removal would touch. HardDelete
 * sends the entity type as a byte, the ids as a table-valued parameter, the acting user and a
 * correlation id, and returns the refusal rows the procedure reports. The preview picks a
 * procedure by entity type and reads five result sets into one impact object.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Dapper;

using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.DAL.Config;

public class RepositoryEntities : DataAccess
{
    public RepositoryEntities(string connectionString, string currentUser) 
        : base(connectionString, currentUser)
    { 
    }

    public virtual List<HardDeleteRefusal> HardDelete(
        ArticleLinkEntityType entityType,
        IEnumerable<int> entityIds,
        Guid correlationId)
    {
        DynamicParameters p = new();
        // The enum goes out as its byte value, so the procedure sees a number, not a name.
        p.Add("@entityType", (byte)entityType);
        IdArrayTableType.AddIdTable(p, entityIds, "entityIds");
        p.Add("@domainUser", this.currentUser);
        p.Add("@correlationId", correlationId);

        // The connection is created here, handed to Query, and disposed when the method returns.
        using var conn = this.CreateConnection();
        return this.Query<HardDeleteRefusal>(p, "cnfg_RepositoryEntities_HardDelete", conn);
    }

    public virtual Task<RepositoryHardDeleteImpact> HardDeleteImpactAsync(
        ArticleLinkEntityType entityType,
        IEnumerable<int> entityIds)
    {
        DynamicParameters p = new();

        // Message types and end points have their own procedures, which take differently named id
        // tables and no @entityType. For example, EndPoint sends endPointIds to
        // cnfg_EndPoints_HardDeleteImpact, while any other type sends entityIds plus the type byte
        // to the shared procedure.
        switch (entityType)
        {
            case ArticleLinkEntityType.MessageType:
                IdArrayTableType.AddIdTable(p, entityIds, "messageTypeIds");
                return this.ReadImpactAsync(p, "cnfg_MessageTypes_HardDeleteImpact");

            case ArticleLinkEntityType.EndPoint:
                IdArrayTableType.AddIdTable(p, entityIds, "endPointIds");
                return this.ReadImpactAsync(p, "cnfg_EndPoints_HardDeleteImpact");

            default:
                p.Add("@entityType", (byte)entityType);
                IdArrayTableType.AddIdTable(p, entityIds, "entityIds");
                return this.ReadImpactAsync(p, "cnfg_RepositoryEntities_HardDeleteImpact");
        }
    }

    /// <summary>
    /// Reads the shared impact result sets (items, entities, effects, views, bpms).
    /// </summary>
    private Task<RepositoryHardDeleteImpact> ReadImpactAsync(DynamicParameters p, string procedure)
    {
        // The grid reader consumes result sets in sequence, so the read order here must match the
        // order every impact procedure returns them.
        return this.QueryMultipleAsync(
            p,
            procedure,
            async grid => new RepositoryHardDeleteImpact
            {
                Items = (await grid.ReadAsync<RepositoryHardDeleteItem>()).ToList(),
                Entities = (await grid.ReadAsync<RepositoryHardDeleteEntity>()).ToList(),
                Effects = (await grid.ReadAsync<RepositoryHardDeleteEffect>()).ToList(),
                Views = (await grid.ReadAsync<RepositoryHardDeleteView>()).ToList(),
                Bpms = (await grid.ReadAsync<RepositoryHardDeleteBpm>()).ToList(),
            });
    }
}
