/*
 * Wraps the DisplayFieldConfigurations DAL class so callers read, page, count, save, restore and
 * delete display field configurations through one object built from a connection string and domain
 * user. Most methods forward straight to the DAL. Save chooses between insert and update, and
 * Restore and IsNameAvailable are built on top of GetById, Save and GetByName. Every write passes
 * its correlation id through BaseManager.GetGuid before it reaches the DAL.
 */
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    public class DisplayFieldConfigurationManager : BaseManager
    {
        private readonly DisplayFieldConfigurations displayFieldConfigurationContext;

        public DisplayFieldConfigurationManager(
            string connectionString, string domainUser)
            : base(connectionString, domainUser)
        {
            this.displayFieldConfigurationContext = new DisplayFieldConfigurations(connectionString, domainUser);
        }

        public DisplayFieldConfiguration GetById(int displayFieldConfigurationId)
        {
            return this.displayFieldConfigurationContext.SelectById(displayFieldConfigurationId);
        }

        /// <summary>
        /// GetAll and GetAllActive make the same SelectAll call except for the first argument, true
        /// here and false in GetAllActive; CountAll and CountAllActive pair the same way.
        /// </summary>
        public List<DisplayFieldConfiguration> GetAll(int numberOfItems, int page, string filter, DisplayFieldViewType viewType, string orderBy)
        {
            return this.displayFieldConfigurationContext.SelectAll(true, numberOfItems, page, filter, viewType, orderBy);
        }

        public List<DisplayFieldConfiguration> GetAllActive(int numberOfItems, int page, string filter, DisplayFieldViewType viewType, string orderBy)
        {
            return this.displayFieldConfigurationContext.SelectAll(false, numberOfItems, page, filter, viewType, orderBy);
        }

        public int CountAll(string filter, DisplayFieldViewType viewType)
        {
            return this.displayFieldConfigurationContext.CountAll(true, filter, viewType);
        }

        public int CountAllActive(string filter, DisplayFieldViewType viewType)
        {
            return this.displayFieldConfigurationContext.CountAll(false, filter, viewType);
        }

        /// <summary>
        /// A configuration with a DisplayFieldConfigurationId is sent to Update, and one whose id
        /// is null is sent to Insert, so callers never pick the operation themselves.
        /// </summary>
        public DisplayFieldConfiguration Save(DisplayFieldConfiguration displayFieldConfiguration, Guid correlationId)
        {
            if (displayFieldConfiguration.DisplayFieldConfigurationId != null)
            {
                return this.displayFieldConfigurationContext.Update(displayFieldConfiguration, BaseManager.GetGuid(correlationId) );
            }
            else
            {
                return this.displayFieldConfigurationContext.Insert(displayFieldConfiguration, BaseManager.GetGuid(correlationId));
            }
        }

        public DisplayFieldConfiguration GetByName(string name)
        {
            return this.displayFieldConfigurationContext.GetByName(name);
        }

        /// <summary>
        /// Restoring reloads the row, clears IsDeleted and saves it. Because a loaded row carries
        /// its id, Save routes it to Update. An unknown id returns null and writes nothing.
        /// </summary>
        public DisplayFieldConfiguration Restore(int displayFieldConfigurationId, Guid correlationId)
        {

            DisplayFieldConfiguration displayFieldConfiguration = this.GetById(displayFieldConfigurationId);

            if (displayFieldConfiguration != null)
            {
                displayFieldConfiguration.IsDeleted = false;
                
                return this.Save(displayFieldConfiguration, BaseManager.GetGuid(correlationId));
            }
            else
            {
                return null;
            }
        }

        public void Delete(DisplayFieldConfiguration displayFieldConfiguration, Guid correlationId)
        {
            this.displayFieldConfigurationContext.Delete(displayFieldConfiguration, BaseManager.GetGuid( correlationId) );
        }

        public DisplayFieldConfiguration GetByMessageViewId(int logViewId)
        {
            return this.displayFieldConfigurationContext.SelectForMessageView(logViewId);
        }

        /// <summary>
        /// A name counts as available only when GetByName finds no configuration with it, so the
        /// answer depends entirely on how the DAL matches names.
        /// </summary>
        public bool IsNameAvailable(string name)
        {
            return this.displayFieldConfigurationContext.GetByName(name) == null;
        }
    }
}
