/*
 * Manages external instances by forwarding reads, inserts, updates and deletes to a single
 * DAL.Config.ExternalInstances object. List and count methods come in pairs, where the plain
 * variant passes true and the Active variant passes false. Correlation ids go to the DAL
 * unchanged, and Restore and Save both write through Update.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

public class ExternalInstanceManager
{
    private readonly Gallerel.Libraries.DAL.Config.ExternalInstances externalInstanceContext;

    public ExternalInstanceManager(string connectionString, string domainUser)
    {
        this.externalInstanceContext = new DAL.Config.ExternalInstances(connectionString, domainUser);
    }

    /// <summary>
    /// The non-paged reads return the DAL result itself, while the paged overloads call ToList on
    /// it.
    /// </summary>
    public IList<ExternalInstance> GetAll()
    {
        return this.externalInstanceContext.SelectAll(true);
    }

    public IList<ExternalInstance> GetAllActive()
    {
        return this.externalInstanceContext.SelectAll(false);
    }

    public IList<ExternalInstance> GetAll(int numberOfItems, int page, string filter = "", string orderBy = "")
    {
        return this.externalInstanceContext.SelectAll(true, numberOfItems, page, filter, orderBy).ToList();
    }
    public IList<ExternalInstance> GetAllActive (int numberOfItems, int page, string filter = "", string orderBy = "")
    {
        return this.externalInstanceContext.SelectAll(false, numberOfItems, page, filter, orderBy).ToList();
    }
    public int CountAll(string filter = "") 
    {
        return this.externalInstanceContext.CountAll(true, filter);
    }
    public int CountAllActive(string filter = "")
    {
        return this.externalInstanceContext.CountAll(false, filter);
    }

    [Obsolete("Use GetById")]
    public ExternalInstance GetByKey(int externalInstanceId)
    {
        return GetById(externalInstanceId);
    }

    public ExternalInstance GetById(int externalInstanceId)
    {
        return this.externalInstanceContext.SelectById(externalInstanceId);
    }

    public ExternalInstance GetByName(string name)
    {
        return this.externalInstanceContext.SelectByName(name);
    }

    public ExternalInstance Insert(ExternalInstance externalInstance, Guid correlationId)
    {
        return this.externalInstanceContext.Insert(externalInstance, correlationId);
    }

    public void Delete(ExternalInstance externalInstance, Guid correlationId)
    {
        this.externalInstanceContext.Delete(externalInstance, correlationId);
    }

    /// <summary>
    /// Loads the row, clears IsDeleted and saves it with Update, returning the updated object. If
    /// GetById yields null, the assignment throws NullReferenceException.
    /// </summary>
    public ExternalInstance Restore(int externalInstanceId, Guid correlationId)
    {
        var externalInstance = this.GetById(externalInstanceId);
        externalInstance.IsDeleted = false;
        return this.externalInstanceContext.Update(externalInstance, correlationId);
    }

    /// <summary>
    /// An ExternalInstanceId with a value routes to Update and a null id routes to Insert; the
    /// method is virtual, so a subclass can replace this choice.
    /// </summary>
    public virtual ExternalInstance Save(ExternalInstance externalInstance, Guid correlationId)
    {
        if (externalInstance.ExternalInstanceId.HasValue)
        {
            return this.externalInstanceContext.Update(externalInstance, correlationId);
        }
        else
        {
            return this.externalInstanceContext.Insert(externalInstance, correlationId);
        }
    }

    /// <summary>
    /// A name counts as available only when SelectByName finds nothing: a null result returns true
    /// and any returned object returns false.
    /// </summary>
    public bool IsNameAvailable(string externalInstanceName)
    {
        var exist = this.externalInstanceContext.SelectByName(externalInstanceName);
        if (exist != null)
            return false;

        return true;
    }
}
