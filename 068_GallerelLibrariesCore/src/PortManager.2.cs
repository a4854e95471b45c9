/*
 * Wraps a Ports data context, created from the connection string and domain user, and forwards
 * each call to it. The read and count methods come in pairs that differ only in the first boolean
 * passed to the context: the "Active" variants pass false and the others pass true. Delete and
 * Restore load a port, flip its IsDeleted flag and write it back through Save.
 */
using System;
using System.Collections.Generic;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

public class PortManager
{
    private readonly Ports _portsContext;

    /// <summary>
    /// Initializes a new instance of the <see cref="PortManager"/> class.
    /// </summary>
    /// <param name="connectionString">The connection string.</param>
    public PortManager(string connectionString, string domainUser)
    {
        _portsContext = new Ports(connectionString, domainUser);
    }

    /// <summary>
    /// Gets all active <see cref="Port"/>.
    /// </summary>
    public IEnumerable<Port> GetAllActive(int numberOfItems, int page, string filter, bool includeProcessed, string orderBy = "")
    {
        // Identical to GetAll except that false is passed where GetAll passes true.
        return _portsContext.SelectAll(false, numberOfItems, page, includeProcessed, filter, orderBy);
    }

    /// <summary>
    /// Gets all <see cref="Port"/>.
    /// </summary>
    public IEnumerable<Port> GetAll(int numberOfItems, int page, string filter, bool includeProcessed, string orderBy = "")
    {
        return _portsContext.SelectAll(true, numberOfItems, page, includeProcessed, filter, orderBy);
    }

    #region Native QueryForReact Overloads

    public virtual int CountAllActive(string filter, bool includeProcessed)
    {
        return _portsContext.CountAll(false, includeProcessed, filter);
    }

    public virtual int CountAll(string filter, bool includeProcessed)
    {
        return _portsContext.CountAll(true, includeProcessed, filter);
    }

    #endregion

    #region Save (Create/Update)

    public virtual Port Save(Port port)
    {
        if (port == null)
        {
            throw new ArgumentNullException(nameof(port));
        }

        // A port that already has an id is updated; one without an id is inserted. Callers should
        // use the returned instance, because it replaces the argument.
        if (port.PortId != null)
        {
            //Update
            port = _portsContext.Update(port);
        }
        else
        {
            port = _portsContext.Insert(port);
        }

        return port;
    }

    #endregion

    #region Delete

    /// <summary>
    /// Soft-deletes the item in question.
    /// </summary>
    public Port Delete(int key)
    {
        // If no port comes back and the result is null, the next line throws before anything is
        // saved.
        var port = GetById(key);
        port.IsDeleted = true;
        // The loaded port carries its id, so Save takes the update path rather than inserting a
        // copy.
        return Save(port);
    }

    #endregion

    #region Restore

    /// <summary>
    /// Restores the deleted item.
    /// </summary>
    public Port Restore(int key)
    {
        var port = GetById(key);
        port.IsDeleted = false;
        return Save(port);
    }

    #endregion

    #region Get

    [Obsolete("Use GetById")]
    public Port GetByKey(int portId)
    {
        return GetById(portId);
    }

    public Port GetById(int portId)
    {
        return _portsContext.SelectById(portId);
    }
    #endregion
}
