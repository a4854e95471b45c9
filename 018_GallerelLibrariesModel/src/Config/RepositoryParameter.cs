/*
 * Parameter scoped to a repository: it adds a nullable RepositoryParameterId and reports it, with
 * the RepositoryParameter item type, to the shared config-item contract.
 */
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;

public class RepositoryParameter : Parameter
{
    public int? RepositoryParameterId { get; set; }

    public override int? GetItemId()
    {
        return RepositoryParameterId;
    }

    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.RepositoryParameter;
    }
}
