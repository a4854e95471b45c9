using System.Collections.Generic;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using RepositoryContext = Gallerel.Libraries.DAL.Config.RepositoryContext;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Entry point to the Gallerel.Libraries.Core. This manager handles the entity: <see cref="Repository"/>.
/// </summary>
public class RepositoryManager : BaseManager
{
    /// <summary>
    /// Holds two contexts: Repositories for lookups by id and name, and RepositoryContext for
    /// searching.
    /// </summary>
    private readonly Repositories _repositoryContext;
    private readonly RepositoryContext _repositoryContext2;
    private readonly MapManager _mapManager;

    /// <summary>
    /// Initializes a new instance of the <see cref="RepositoryManager"/> class.
    /// </summary>
    /// <param name="connectionString">The connection string.</param>
    public RepositoryManager(string connectionString, string domainUser) : base(connectionString, domainUser)
    {
        _repositoryContext = new Repositories(connectionString, domainUser);
        _repositoryContext2 = new RepositoryContext(connectionString, domainUser);
        // MapManager is built from the same connection and user.
        _mapManager = new MapManager(connectionString, domainUser);
    }

    /// <summary>
    /// Gets the <see cref="Repository"/> by Id.
    /// </summary>
    public Repository GetById(int repositoryId)
    {
        return _repositoryContext.SelectById(repositoryId);
    }

    /// <summary>
    /// Gets the <see cref="Repository"/> by Key (Name).
    /// </summary>
    public Repository GetByName(string name)
    {
        return _repositoryContext.SelectByName(name);
    }


    public List<GallerelSearchResult> GallerelSearch(string filter, List<int>? permittedConfigTypes = null, List<int>? roleIds = null, int numberOfItems = -1, int page = -1)
    {
        // The -1 defaults for numberOfItems and page are passed straight to the context.
        return _repositoryContext2.GallerelSearch(filter, permittedConfigTypes, roleIds, numberOfItems, page);
    }
}
