using System.Linq;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Manager for the CustomFieldType object.
    /// </summary>
    /// <seealso cref="BaseManager" />
    public class CustomFieldTypeManager : BaseManager
    {
        /// <summary>
        /// Data-access object built once per manager and reused for every call, so it shares this
        /// manager's connection string and domain user.
        /// </summary>
        private readonly DAL.Config.CustomFieldTypes customFieldTypeContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomFieldTypeManager"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="domainUser">The optional domain user name.</param>
        public CustomFieldTypeManager(string connectionString, string domainUser)
            : base(connectionString, domainUser)
        {
            customFieldTypeContext = new DAL.Config.CustomFieldTypes(connectionString, domainUser);
        }

        /// <summary>
        /// Gets all CustomFieldType based on parameters.
        /// </summary>
        /// <param name="numberOfItems">The number of items.</param>
        /// <param name="page">The page.</param>
        /// <param name="filter">The filter.</param>
        /// <returns>The CustomFieldTypes.</returns>
        public System.Collections.Generic.IList<CustomFieldType> GetAll(int numberOfItems, int page, string filter = "")
        {
            // The true flag is passed where GetAllActive passes false, so this list is the wider
            // of the two and may include inactive or deleted types.
            return customFieldTypeContext.SelectAll(true, numberOfItems, page, filter).ToList();
        }

        /// <summary>
        /// Gets all active CustomFieldType based on parameters.
        /// </summary>
        /// <param name="numberOfItems">The number of items.</param>
        /// <param name="page">The page.</param>
        /// <param name="filter">The filter.</param>
        /// <returns>The CustomFieldTypes.</returns>
        public System.Collections.Generic.IList<CustomFieldType> GetAllActive(int numberOfItems, int page, string filter = "")
        {
            // Same query as GetAll but with the flag set to false, which limits the result to
            // active types.
            return customFieldTypeContext.SelectAll(false, numberOfItems, page, filter).ToList();
        }

        /// <summary>
        /// Count customFieldTypes.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>The count as an Integer.</returns>
        public int CountAll(string filter = "")
        {
            // The flag matches GetAll so that this count lines up with the pages that GetAll
            // returns for the same filter.
            return customFieldTypeContext.CountAll(true, filter);
        }

        /// <summary>
        /// Count active customFieldTypes.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>The count as an Integer.</returns>
        public int CountAllActive(string filter = "")
        {
            // The flag matches GetAllActive so that this count lines up with its pages when
            // computing a page total.
            return customFieldTypeContext.CountAll(false, filter);
        }

        /// <summary>
        /// Gets a CustomFieldType based on the id.
        /// </summary>
        /// <param name="customFieldTypeId">The customFieldType identifier.</param>
        /// <returns>The customFieldType.</returns>
        [System.Obsolete("Use GetById")]
        public CustomFieldType GetByKey(int customFieldTypeId)
        {
            // Forwards to GetById so that both names always return the same object.
            return GetById(customFieldTypeId);
        }

        /// <summary>
        /// Gets a CustomFieldType based on the id.
        /// </summary>
        /// <param name="customFieldTypeId">The customFieldType identifier.</param>
        /// <returns>The customFieldType.</returns>
        public CustomFieldType GetById(int customFieldTypeId)
        {
            return customFieldTypeContext.SelectById(customFieldTypeId);
        }

        /// <summary>
        /// Gets a CustomFieldType based on name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The customFieldType.</returns>
        public CustomFieldType GetByName(string name)
        {
            return customFieldTypeContext.SelectByName(name);
        }

        /// <summary>
        /// Saves the CustomFieldType.
        /// </summary>
        /// <param name="customField">The customFieldType.</param>
        /// <param name="correlationId">The correlationId.</param>
        /// <returns>The customFieldType.</returns>
        public CustomFieldType Save(CustomFieldType customField, System.Guid correlationId)
        {
            // A type with an identifier is treated as existing and updated. One without an
            // identifier is inserted, and the returned object carries the new key.
            if (customField.CustomFieldTypeId.HasValue)
            {
                return customFieldTypeContext.Update(customField, correlationId);
            }
            else
            {
                return customFieldTypeContext.Insert(customField, correlationId);
            }
        }

        /// <summary>
        /// Deletes the specified CustomFieldType.
        /// </summary>
        /// <param name="customField">The customFieldType.</param>
        /// <param name="correlationId">The correlationId.</param>
        public void Delete(CustomFieldType customField, System.Guid correlationId)
        {
            // The correlation id is passed through GetGuid before it reaches the data layer.
            customFieldTypeContext.Delete(customField, GetGuid(correlationId));
        }

        /// <summary>
        /// Restores the CustomFieldType based on the id.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="correlationId">The correlationId.</param>
        /// <returns>The restored customFieldType.</returns>
        public CustomFieldType Restore(int key, System.Guid correlationId)
        {
            // Restore reloads the stored type instead of taking one from the caller, so only the
            // IsDeleted flag changes. It then goes through the update branch of Save, because a
            // loaded type has an identifier.
            CustomFieldType customFieldType = this.GetById(key);
            customFieldType.IsDeleted = false;
            return this.Save(customFieldType, correlationId);
        }
    }
}
