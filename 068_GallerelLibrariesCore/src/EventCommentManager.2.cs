/*
 * Looks up event comments by id or by name, forwarding both calls to a DAL.Config.EventComments
 * object built from the connection string and domain user.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

public class EventCommentManager
{
    private readonly Gallerel.Libraries.DAL.Config.EventComments eventCommentContext;

    public EventCommentManager(string connectionString, string domainUser)
    {
        this.eventCommentContext = new DAL.Config.EventComments(connectionString, domainUser);
    }

    public EventComment GetById(int eventCommentId)
    {
        return this.eventCommentContext.SelectById(eventCommentId);
    }

    public EventComment GetByName(string name)
    {
        return this.eventCommentContext.SelectByName(name);
    }
}
