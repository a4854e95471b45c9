/*
 * Reads and writes system parameter rows. Single-key reads are cached for 15 seconds in the
 * inherited cache, and Save evicts the cached entry for the key it writes.
 */
using LazyCache;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Core.Helpers;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary>
/// A plain Key and DisplayValue pair with no behavior of its own.
/// </summary>
public class SystemParameterProtectedContextValuesObject
{
    public string Key { get; set; }
    public string DisplayValue { get; set; }
}

public class SystemParameterManager : BaseManager
{
    private readonly SystemParameters systemParametersContext;

    public SystemParameterManager(string connectionString, string domainUser) : base(connectionString, domainUser)
    {
        this.systemParametersContext = new SystemParameters(connectionString, domainUser);
    }

    /// <summary>
    /// Not cached: every call goes to the context.
    /// </summary>
    public virtual IList<SystemParameter> GetAll()
    {
        return this.systemParametersContext.SelectAll();
    }

    public virtual SystemParameter GetByKey(string key)
    {
        // For key "AllowExport" the cache key is "SystemParameterKeys_GetByKey_AllowExport"; a
        // null key yields "SystemParameterKeys_GetByKey_".
        string cacheKey = nameof(SystemParameterKeys) + "_" + nameof(GetByKey) + "_" + key;
        // The factory runs only when no entry exists for the key, and an added entry expires 15
        // seconds after it is added.
        return this._cache.GetOrAdd
            (cacheKey, () =>
            {
                return this.systemParametersContext.SelectByKey(key);
            },
            DateTimeOffset.Now.AddSeconds(15)
        );
    }

    public SystemParameter Save(Model.Config.SystemParameter systemParameter, Guid correlationId)
    {
        SystemParameter result = systemParameter.SystemParameterId.HasValue ?
            this.systemParametersContext.Update(systemParameter, GetGuid(correlationId))
            : this.systemParametersContext.Insert(systemParameter, GetGuid(correlationId));

        // Evicts by the saved object's Key. If an update renamed the key, the entry under the old
        // key is not removed and lives until its 15 seconds run out.
        this._cache.Remove(nameof(SystemParameterKeys) + "_" + nameof(GetByKey) + "_" + systemParameter.Key);

        return result;
    }
}
