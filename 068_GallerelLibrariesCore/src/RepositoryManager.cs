/*
 * Defines a manager whose constructor builds a RepositoryContext and a MapManager from the same
 * connection string and user it passes to BaseManager, and keeps both in readonly fields.
 */
using Gallerel.Libraries.DAL.Config;

namespace Gallerel.Libraries.Core
{
	public class RepositoryManager : Interfaces.BaseManager
	{
		private readonly Gallerel.Libraries.DAL.Config.RepositoryContext _repositoryContext2;
		private readonly MapManager _mapManager;

		/// <summary>
		/// Initializes a new instance of the <see cref="RepositoryManager" /> class.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="domainUser">The domain user.</param>
		public RepositoryManager(string connectionString, string domainUser) : base(connectionString, domainUser)
		{
			_repositoryContext2 = new Gallerel.Libraries.DAL.Config.RepositoryContext(connectionString, domainUser);
			// Each RepositoryManager gets its own MapManager instance.
			_mapManager = new MapManager(connectionString, domainUser);
		}
	}
}
