/*
 * Looks up event detail records, either by numeric id or by name, through an EventDetails data
 * context built from the connection string and domain user. Both lookups forward directly, without
 * caching or checks.
 */
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Class EventDetailManager.
    /// </summary>
    public class EventDetailManager
    {
        /// <summary>
        /// The event detail context.
        /// </summary>
        private readonly Gallerel.Libraries.DAL.Config.EventDetails eventDetailContext;

        /// <summary>
        /// Initializes a new instance of EventDetailManager
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="domainUser">Current domain user</param>
        public EventDetailManager(string connectionString, string domainUser)
        {
            // The context is the manager's only state and is created once per manager instance.
            eventDetailContext = new Gallerel.Libraries.DAL.Config.EventDetails(connectionString, domainUser); 
        }

        /// <summary>
        /// Gets EventDetail by id.
        /// </summary>
        /// <param name="eventDetailId">Id of EventDetail</param>
        /// <returns>Config.EventDetail.</returns>
        public Gallerel.Libraries.Model.Config.EventDetail GetById(int eventDetailId)
        {
            return eventDetailContext.SelectById(eventDetailId);
        }

        /// <summary>
        /// Gets EventDetail by name.
        /// </summary>
        /// <param name="name">Name of EventDetail</param>
        /// <returns>Config.EventDetail.</returns>
        public Gallerel.Libraries.Model.Config.EventDetail GetByName(string name)
        {
            // The name goes to SelectByName exactly as given; no trimming or case change is
            // applied here.
            return eventDetailContext.SelectByName(name);
        }
    }
}
