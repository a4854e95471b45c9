using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Exceptions;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Handle MapifyField Manager.
    /// </summary>
    public class MapifyFieldManager
    {
		private readonly DAL.Config.MapifyFields mapifyFieldContext;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="domainUser"></param>
        public MapifyFieldManager(string connectionString, string domainUser)
		{
			mapifyFieldContext = new DAL.Config.MapifyFields(connectionString, domainUser);
		}

        /// <summary>
        /// Get item by MapifyFieldId.
        /// </summary>
        /// <param name="eventCommentId"></param>		
        /// <returns>Fully populated mapifyFields object</returns>
        public MapifyField GetById(int eventCommentId)
		{
			// This read is not cached, and this manager does not derive from BaseManager.
			return this.mapifyFieldContext.SelectById(eventCommentId);
		}

        /// <summary>
        /// Get item by name.
        /// </summary>
        /// <remarks>Public method</remarks>
        /// <param name="name"></param>		
        /// <returns>Fully populated mapifyFields object</returns>
        public MapifyField GetByName(string name)
		{
			// The name goes straight to SelectByName; empty or null names are not checked here.
			return this.mapifyFieldContext.SelectByName(name);
		}
    }
}
