/*
 * Reads repository parameters by key and caches each result for one minute through the base
 * class's cache.
 */
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using System;

namespace Gallerel.Libraries.Core
{
	public class RepositoryParameterManager : BaseManager
	{
		private readonly RepositoryParameters repositoryParametersContext;

		/// <summary>
		/// Initializes a new instance of the <see cref="RepositoryParameterManager" /> class.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="domainUser">The domain user.</param>
		public RepositoryParameterManager(string connectionString, string domainUser) : base(connectionString, domainUser)
		{
			repositoryParametersContext = new RepositoryParameters(connectionString, domainUser);
		}

		/// <summary>
		/// Get data from database or cache.
		/// </summary>
		/// <param name="key">The keyname that should be retrieved, example "UsingLogicAppsForContractPublish"</param>
		/// <returns></returns>                    
		public RepositoryParameter GetByKey(string key)
		{
			RepositoryParameter cachedObject = null;

			try
			{
				// The cache key is the class name plus the key, for example
				// RepositoryParameterManager_AutomappingOperationsOnServices. The expiry is
				// absolute, so a change in the database can take up to a minute to show.
				cachedObject = _cache.GetOrAdd($"{nameof(RepositoryParameterManager)}_{key}", () => repositoryParametersContext.SelectByKey(key), DateTimeOffset.Now.AddMinutes(1));
			}
			catch (SqlException ex)
			{
				// SQL errors pass through unwrapped; any other failure is wrapped, with the key in
				// its message.
				throw ex;
			}
			catch (Exception innerException)
			{
				throw new Exception("An exception was raised retrieving the key='" + key + "' from the cache.", innerException);
			}

			return cachedObject;
		}
	}
}
