/*
 * Reads ResourceDynamicValue records by id through the ResourceDynamicValues DAL context, which is
 * created once per manager from the given connection string and user.
 */
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
	public class ResourceDynamicValueManager
	{
        private readonly ResourceDynamicValues resourceDynamicValueContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceDynamicValueManager" /> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="domainUser">The domain user.</param>
        public ResourceDynamicValueManager(string connectionString, string domainUser)
		{
            resourceDynamicValueContext = new ResourceDynamicValues(connectionString, domainUser);
        }

        public ResourceDynamicValue GetById(int resourceDynamicValueId)
        {
	        // Returns whatever SelectById yields for the id; the manager adds no caching or checks
	        // of its own.
	        return resourceDynamicValueContext.SelectById(resourceDynamicValueId);
        }
    }
}
