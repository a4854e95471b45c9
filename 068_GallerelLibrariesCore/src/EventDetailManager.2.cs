/*
 * Fetches event details by id or by name through a DAL.Config.EventDetails object created once
 * from the connection string and domain user.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

public class EventDetailManager
{
    private readonly Gallerel.Libraries.DAL.Config.EventDetails eventDetailContext;

    public EventDetailManager(string connectionString, string domainUser)
    {
        this.eventDetailContext = new DAL.Config.EventDetails(connectionString, domainUser);
    }

    public EventDetail GetById(int eventDetailId)
    {
        return this.eventDetailContext.SelectById(eventDetailId);
    }

    public EventDetail GetByName(string name)
    {

        return this.eventDetailContext.SelectByName(name);
    }
}
