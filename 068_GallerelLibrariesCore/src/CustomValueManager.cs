using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Manager for the CustomValue object. Value is stored in the UItemCustomMetaData.
    /// </summary>
    public class CustomValueManager
    {
        #region Variables
        /// <summary>
        /// This manager has no base class. It builds its data-access object directly from the
        /// connection string and domain user.
        /// </summary>
        private readonly DAL.Config.CustomValues customValueContext;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomValueManager"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="domainUser">The domain user name.</param>
        public CustomValueManager(string connectionString, string domainUser)
        {
            this.customValueContext = new DAL.Config.CustomValues(connectionString, domainUser);
        }

        /// <summary>
        /// Gets a CustomValue based on the id.
        /// </summary>
        /// <param name="customValueId">The customValue identifier.</param>
        /// <returns>The customValue.</returns>
        public CustomValue GetCustomValueById(int customValueId)
        {
            // Decompression also sets ContentType from the value and the decompressed bytes.
            return this.customValueContext.Select(customValueId).DecompressFile();
        }

        /// <summary>
        /// Count CustomValues by customField.
        /// </summary>
        /// <param name="customFieldId">The customFieldId identifier.</param>
        /// <returns>The count as an Integer.</returns>
        public int CountByCustomFieldId(int customFieldId)
        {
            return this.customValueContext.CountByCustomFieldId(customFieldId);
        }

        /// <summary>
        /// Count CustomValues by customField.
        /// </summary>
        /// <param name="customFieldId">The custom field identifier.</param>
        /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
        /// <param name="filter">The filter.</param>
        /// <returns>The count as an Integer.</returns>
        public int CountByCustomFieldId(int customFieldId, bool includeDeleted, string filter)
        {
            // The filter and includeDeleted arguments should match those of the paged
            // GetByCustomFieldId, so the count agrees with the pages.
            return this.customValueContext.CountByCustomFieldId(customFieldId, includeDeleted, filter);
        }

        /// <summary>
        /// Gets the CustomValues based on CustomField id.
        /// </summary>
        /// <param name="customFieldId">The customField identifier.</param>
        /// <returns>The collection of CustomValues.</returns>
        public List<CustomValue> GetByCustomFieldId(int customFieldId)
        {
            // Each value is decompressed in place before it is returned.
            return DecompressCustomValues(this.customValueContext.SelectByCustomFieldId(customFieldId));
        }


        /// <summary>
        /// Gets the CustomValues based on CustomFieldId.
        /// </summary>
        /// <param name="customFieldId">The CustomField id.</param>
        /// <param name="numberOfItems">The number of items.</param>
        /// <param name="page">The page.</param>
        /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
        /// <param name="filter">The filter.</param>
        /// <param name="basicModel">if set to <c>true</c> [basicModel].</param>
        /// <returns>The collection of CustomValues.</returns>
        public List<CustomValue> GetByCustomFieldId(int customFieldId, int numberOfItems, int page, bool includeDeleted = false, string filter = "", bool basicModel = false)
        {
            return DecompressCustomValues(this.customValueContext.SelectByCustomFieldId(customFieldId, numberOfItems, page, includeDeleted, filter, basicModel));
        }

        /// <summary>
        /// Count CustomValues by CustomMetaData.
        /// </summary>
        /// <param name="customMetaDataId">The customMetaDataId identifier.</param>
        /// <returns>The count as an Integer.</returns>
        public int CountByCustomMetaDataId(int customMetaDataId)
        {
            return this.customValueContext.CountByCustomMetaDataId(customMetaDataId);
        }

        /// <summary>
        /// Count CustomValues by CustomMetaData.
        /// </summary>
        /// <param name="customMetaDataId">The custom metadata identifier.</param>
        /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
        /// <param name="filter">The filter.</param>
        /// <param name="matchNameOnly">if set to <c>true</c> [match name only].</param>
        /// <returns>The count as an Integer.</returns>
        public int CountByCustomMetaDataId(int customMetaDataId, bool includeDeleted, string filter, bool matchNameOnly = false)
        {
            // matchNameOnly narrows how the filter is matched. Use the same setting as the paged
            // read so that count and pages agree.
            return this.customValueContext.CountByCustomMetaDataId(customMetaDataId, includeDeleted, filter, matchNameOnly);
        }

        /// <summary>
        /// Gets the CustomValues based on CustomMetaData id.
        /// </summary>
        /// <param name="customMetaDataId">The customMetaData identifier.</param>
        /// <returns>The collection of CustomValues.</returns>
        public List<CustomValue> GetByCustomMetaDataId(int customMetaDataId)
        {
            // Returned as read, without the decompression that the custom-field reads apply.
            return this.customValueContext.SelectByCustomMetaDataId(customMetaDataId);
        }

        /// <summary>
        /// Gets the CustomValues based on CustomMetaData id.
        /// </summary>
        /// <param name="customMetaDataId">The custom metadata identifier.</param>
        /// <param name="numberOfItems">The number of items.</param>
        /// <param name="page">The page.</param>
        /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
        /// <param name="filter">The filter.</param>
        /// <param name="basicModel">if set to <c>true</c> [basicModel].</param>
        /// <param name="matchNameOnly">if set to <c>true</c> [match name only].</param>
        /// <returns>The collection of CustomValues.</returns>
        public List<CustomValue> GetByCustomMetaDataId(int customMetaDataId, int numberOfItems, int page, bool includeDeleted = false, string filter = "", bool basicModel = false, bool matchNameOnly = false)
        {
            return this.customValueContext.SelectByCustomMetaDataId(customMetaDataId, numberOfItems, page, includeDeleted, filter, basicModel, matchNameOnly);
        }

        /// <summary>
        /// Gets the default table value by CustomMetaData id.
        /// </summary>
        /// <param name="customMetaDataId">The customMetaDataId identifier.</param>
        /// <returns>A result.</returns>
        public List<CustomValue> GetDefaultTableValueByCustomMetaDataId(int customMetaDataId)
        {
            return this.customValueContext.SelectDefaultTableValueByCustomMetaDataId(customMetaDataId);
        }

        /// <summary>
        /// Gets the image field option custom metadata values.
        /// </summary>
        /// <param name="customMetaDataId">The custom metadata identifier.</param>
        /// <returns>A list with values.</returns>
        public List<CustomValue> GetImageFieldOptionsByCustomMetaDataId(int customMetaDataId)
        {
            // Picks the value whose Description equals "Image field options", ignoring case.
            // Take(1) makes the result hold one entry, or none when there is no match.
            return this.customValueContext.SelectByCustomMetaDataId(customMetaDataId)
                            .Where(cv => string.Compare(cv.Description, "Image field options", true) == 0)
                            .Take(1).ToList();
        }

        #region Private Methods

        /// <summary>
        /// Decompress CustomValues.
        /// </summary>
        /// <param name="customValues">The CustomValues.</param>
        /// <returns>The decompressed CustomValues.</returns>
        private List<CustomValue> DecompressCustomValues(List<CustomValue> customValues)
        {
            // A null or empty list is returned as is. Otherwise each value is decompressed in
            // place.
            if (customValues != null && customValues.Count > 0)
            {
                customValues.ForEach(cv => { cv.DecompressFile(); });
            }

            return customValues;
        }

        #endregion
    }
}
