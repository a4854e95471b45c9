/*
 * Wraps the DAL Ports context for one connection and user. It pages and counts ports, with and
 * without deleted ones, and inserts or updates a port depending on its id. Soft delete and restore
 * load a port, flip IsDeleted and write it back through Save.
 */
using Gallerel.Libraries.Model.Config;
using System.Collections.Generic;

namespace Gallerel.Libraries.Core
{
	public class PortManager
	{
		/// <summary>
		/// Created once in the constructor; every method goes through this one context.
		/// </summary>
		private readonly Gallerel.Libraries.DAL.Config.Ports _portsContext;

		/// <summary>
		/// Initializes a new instance of the <see cref="PortManager" /> class.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="domainUser">The domain user.</param>
		public PortManager(string connectionString, string domainUser)
		{
			_portsContext = new Gallerel.Libraries.DAL.Config.Ports(connectionString, domainUser);
		}

		/// <summary>
		/// Retrieves not deleted items.
		/// </summary>
		/// <param name="numberOfItems">The number of items on each page.</param>
		/// <param name="page">The page to fetched.</param>
		/// <param name="filter">The filter to use.</param>
		/// <param name="includeProcessed">include contest where <value>true</value> and don't include context where value is <value>false</value>.</param>
		/// <param name="orderBy">order the result by sort order</param>
		/// <returns></returns>
		public IEnumerable<Port> GetAllActive(int numberOfItems, int page, string filter, bool includeProcessed, string orderBy = "")
		{
			// Differs from GetAll only by passing false as the first SelectAll argument; the other
			// arguments are forwarded unchanged, and orderBy defaults to an empty string.
			return _portsContext.SelectAll(false, numberOfItems, page, includeProcessed, filter, orderBy);
		}

		/// <summary>
		/// Retrieves active and not active items.
		/// </summary>
		/// <param name="numberOfItems">The number of items on each page.</param>
		/// <param name="page">The page to fetched.</param>
		/// <param name="filter">The filter to use.</param>
		/// <param name="includeProcessed">include contest where <value>true</value> and don't include context where value is <value>false</value>.</param>
		/// <param name="orderBy">order the result by sort order</param>
		/// <returns></returns>
		public IEnumerable<Port> GetAll(int numberOfItems, int page, string filter, bool includeProcessed, string orderBy = "")
		{
			return _portsContext.SelectAll(true, numberOfItems, page, includeProcessed, filter, orderBy);
		}

		/// <summary>
		/// Get amount of active items.
		/// </summary>
		/// <param name="filter">The filter to use.</param>
		/// <param name="includeProcessed">include contest where <value>true</value> and don't include context where value is <value>false</value>.</param>
		/// <returns></returns>
		public virtual int CountAllActive(string filter, bool includeProcessed)
		{
			// Pairs with GetAllActive: it passes the same false flag and filter, so for the same
			// filter and includeProcessed the count matches the rows GetAllActive pages through.
			return _portsContext.CountAll(false, includeProcessed, filter);
		}

		/// <summary>
		/// Get count of active and not active items.
		/// </summary>
		/// <param name="filter">The filter to use.</param>
		/// <param name="includeProcessed">include contest where <value>true</value> and don't include context where value is <value>false</value>.</param>
		/// <returns></returns>
		public virtual int CountAll(string filter, bool includeProcessed)
		{
			return _portsContext.CountAll(true, includeProcessed, filter);
		}

		/// <summary>
		/// Insert or Update port in database
		/// </summary>
		/// <param name="port">The port to save.</param>
		/// <returns></returns>
		public virtual Port Save(Port port)
		{
			if (port == null)
				throw new System.ArgumentNullException(nameof(port));

			// PortId decides the operation: a port with PortId 7 is updated, and one with no
			// PortId is inserted. The object the context returns replaces the argument, so callers
			// should use the return value.
			if (port.PortId.HasValue)
				port = _portsContext.Update(port);
			else
				port = _portsContext.Insert(port);

			return port;
		}

		/// <summary>
		/// Delete a specific Port
		/// </summary>
		/// <param name="key">id to delete</param>
		/// <returns></returns>
		public Port Delete(int key)
		{
			// Soft delete: the stored port is loaded fresh, so edits a caller holds on another
			// copy are not written. If GetById returns null, the IsDeleted assignment throws a
			// NullReferenceException.
			var port = GetById(key);
			port.IsDeleted = true;
			return Save(port);
		}

		/// <summary>
		/// Restore a specific Port
		/// </summary>
		/// <param name="key">id to restore</param>
		/// <returns></returns>            
		public Port Restore(int key)
		{
			// Mirror of Delete with IsDeleted set back to false; the same null behaviour applies.
			var port = GetById(key);
			port.IsDeleted = false;
			return Save(port);
		}

		/// <summary>
		/// Kept only as a forwarder to GetById; the attribute makes any caller get a build warning.
		/// </summary>
		[System.Obsolete("Use GetById")]
		public Port GetByKey(int portId)
		{
			return GetById(portId);
		}

		/// <summary>
		/// Get a specific Port by Id (portId column in database)
		/// </summary>
		/// <param name="portId"></param>
		/// <returns></returns>
		public Port GetById(int portId)
		{
			return _portsContext.SelectById(portId);
		}
	}
}
