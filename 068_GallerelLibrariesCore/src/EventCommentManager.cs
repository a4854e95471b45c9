/*
 * Looks up a single event comment record by id through an EventComments data context created from
 * the connection string and domain user; the manager adds no logic of its own.
 */
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Class EventCommentManager.
    /// </summary>
    public class EventCommentManager
    {
        /// <summary>
        /// The event comment context.
        /// </summary>
        private readonly Gallerel.Libraries.DAL.Config.EventComments eventCommentContext;

        /// <summary>
        /// Initializes a new instance of EventCommentManager
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="domainUser">Current domain user</param>
        public EventCommentManager(string connectionString, string domainUser)
        {
            // This class has no base class, so the data context is its only state.
            eventCommentContext = new Gallerel.Libraries.DAL.Config.EventComments(connectionString, domainUser); 
        }

        /// <summary>
        /// Gets EventComment by id.
        /// </summary>
        /// <param name="eventCommentId">Id of EventComment</param>
        /// <returns>Config.EventComment.</returns>
        public Gallerel.Libraries.Model.Config.EventComment GetById(int eventCommentId)
        {
            // The id goes unchanged to SelectById, and its result, including any empty result, is
            // returned as is.
            return eventCommentContext.SelectById(eventCommentId);
        }
    }
}
