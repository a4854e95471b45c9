using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Entry point to the Gallerel.Libraries.Core. This manager handles the entity: <see cref="RepositoryParameter"/>.
/// </summary>
public class RepositoryParameterManager : BaseManager
{
    private readonly RepositoryParameters repositoryParametersContext;

    /// <summary>
    /// Initializes a new instance of the <see cref="RepositoryParameterManager"/> class.
    /// </summary>
    /// <param name="connectionString">The connection string.</param>
    public RepositoryParameterManager(string connectionString, string domainUser) : base(connectionString, domainUser)
    {
        repositoryParametersContext = new RepositoryParameters(connectionString, domainUser);
    }

    /// <summary>
    /// Gets <see cref="RepositoryParameter"/>.
    /// </summary>
    public IList<RepositoryParameter> GetAll()
    {
        return repositoryParametersContext.SelectAll();
    }

    /// <summary>
    /// Gets the <see cref="RepositoryParameter"/> by Id.
    /// </summary>
    public RepositoryParameter GetById(int id)
    {
        return repositoryParametersContext.SelectById(id);
    }

    /// <summary>
    /// Gets the <see cref="RepositoryParameter"/> by [Key] (Name).
    /// </summary>
    public RepositoryParameter GetByKey(string key)
    {
        // Stays null only if an exception is thrown; otherwise it holds whatever the cached
        // factory returned.
        RepositoryParameter item = null;

        try
        {
            // The cache key includes the parameter key, so each key is cached on its own. A null
            // result from SelectByKey may be cached as well.
            item = _cache.GetOrAdd(
                $"RepositoryParameterManager_{key}",
                () =>
                {
                    return repositoryParametersContext.SelectByKey(key);
                },
                DateTimeOffset.Now.AddMinutes(1)); // keep cache for (1) minute
        }
        catch (SqlException ex)
        {
            // SQL errors are passed through without the cache wrapper message added below.
            throw ex;
        }
        catch (Exception ex)
        {
            // Any other failure is wrapped, with the key in the message.
            throw new Exception($"An exception was raised retrieving the key='{key}' from the cache.", ex);
        }

        return item;
    }

    public RepositoryParameter Save(RepositoryParameter repositoryParameter, Guid correlationId)
    {
        // A non-null id means update, otherwise insert. Both calls receive GetGuid(correlationId).
        if (repositoryParameter.RepositoryParameterId != null)
        {
            // Update repository parameter
            return repositoryParametersContext.Update(repositoryParameter, GetGuid(correlationId));
        }

        // Insert repository parameter
        return repositoryParametersContext.Insert(repositoryParameter, GetGuid(correlationId));
    }

    public void Delete(RepositoryParameter repositoryParameter)
    {
        // Deletes go straight to the context and are not removed from the cache, so GetByKey can
        // return the old value for up to a minute.
        repositoryParametersContext.Delete(repositoryParameter);
    }
}
