/*
 * Gives read-only access to endpoint types by forwarding each query and count to a
 * DAL.Config.EndPointTypes instance. The WithEndPoints methods pass true and the
 * WithActiveEndPoints methods pass false as the first argument. Each paged list method has a count
 * method that takes the same filter.
 */
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

public class EndPointTypeManager : BaseManager
{
    private readonly Gallerel.Libraries.DAL.Config.EndPointTypes endPointTypesContext;
    private readonly SystemParameterManager systemParameterManager;
    public EndPointTypeManager(string connectionString, string currentUser) 
        : base(connectionString, currentUser)
    {
        this.endPointTypesContext = new DAL.Config.EndPointTypes(connectionString, currentUser);
        this.systemParameterManager = new SystemParameterManager(connectionString, currentUser);
    }

    public EndPointType GetById(int endPointTypeId)
    {
        return this.endPointTypesContext.SelectById(endPointTypeId);
    }

    public IList<EndPointType> GetAll()
    {
        return this.endPointTypesContext.SelectAll().ToList();
    }

    public IList<EndPointType> GetAll(int numberOfItems, int page, string filter = "")
    {
        return this.endPointTypesContext.SelectAll(numberOfItems, page, filter).ToList();
    }

    /// <summary>
    /// Passes false where GetAllWithEndPoints passes true; page size, page and filter go to the DAL
    /// unchanged.
    /// </summary>
    public IList<EndPointType> GetAllWithActiveEndPoints(int numberOfItems, int page, string filter = "")
    {
        return this.endPointTypesContext.SelectAllWithEndPoints(false, numberOfItems, page, filter).ToList();
    }

    public IList<EndPointType> GetAllWithEndPoints(int numberOfItems, int page, string filter = "")
    {
        return this.endPointTypesContext.SelectAllWithEndPoints(true, numberOfItems, page, filter).ToList();
    }

    public int CountAll(string filter = "") 
    {
        return this.endPointTypesContext.CountAll(filter);
    }
    public int CountAllWithActiveEndPoints(string filter = "")
    {
        return this.endPointTypesContext.CountAllWithEndPoints(false, filter);
    }

    public int CountAllWithEndPoints(string filter = "")
    {
        return this.endPointTypesContext.CountAllWithEndPoints(true, filter);
    }

    /// <summary>
    /// Unlike the other list methods, this one does not call ToList on the DAL result; id is passed
    /// as the log view key, and the -1 and null defaults pass through as given.
    /// </summary>
    public List<EndPointType> GetAllByEndPointsInLogView(int id, int numberOfItems = -1, int page = -1, string filter = null)
    {
        return this.endPointTypesContext.SelectAllByEndPointsInLogView(id, numberOfItems, page, filter);
    }
}
