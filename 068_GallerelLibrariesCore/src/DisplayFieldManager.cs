/*
 * Gives callers one object for reading display fields, forwarding every call unchanged to a
 * DisplayFields DAL instance built in the constructor. Lookups cover a single field by id or by
 * field id and type, the fields tied to a message view, log view or configuration, and paged and
 * counted lists. Nothing here filters, caches or changes results, so each method behaves exactly
 * as its DAL counterpart does.
 */
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    public class DisplayFieldManager
    {
        private readonly DisplayFields displayFieldContext;

        public DisplayFieldManager(
            string connectionString, string domainUser)
        {
            this.displayFieldContext = new DisplayFields(connectionString, domainUser);
        }

        public DisplayField GetById(int displayFieldId)
        {
            return this.displayFieldContext.SelectById(displayFieldId);
        }

        public DisplayField GetByFieldIdAndType(int fieldId, DisplayFieldType displayFieldType)
        {
            return this.displayFieldContext.SelectByFieldIdAndType(fieldId, displayFieldType);
        }

        public List<DisplayField> GetByMessageViewId(int logviewId)
        {
            return this.displayFieldContext.SelectForMessageView(logviewId);
        }

        public List<DisplayField> GetLogViewAvailableDisplayFields(int logviewId)
        {
            return this.displayFieldContext.SelectFieldsForLogView(logviewId);
        }

        public List<DisplayField> GetLogViewGroupBy(int logviewId)
        {
            return this.displayFieldContext.SelectLogViewGroupBy(logviewId);
        }

        public List<DisplayField> GetByDisplayFieldConfigurationId(int displayFieldConfigurationId)
        {
            return this.displayFieldContext.SelectForDisplayFieldConfiguration(displayFieldConfigurationId);
        }

        /// <summary>
        /// orderBy defaults to null here, whereas GetAllActive requires it. The true and false
        /// first argument of SelectAll separates GetAll from GetAllActive, and CountAll from
        /// CountAllActive, in the same way.
        /// </summary>
        public List<DisplayField> GetAll(int numberOfItems, int page, string filter, List<DisplayFieldType> displayFieldTypes, string orderBy = null)
        {
            return this.displayFieldContext.SelectAll(true, numberOfItems, page, filter, displayFieldTypes, orderBy);
        }

        public List<DisplayField> GetAllActive(int numberOfItems, int page, string filter, List<DisplayFieldType> displayFieldTypes, string orderBy)
        {
            return this.displayFieldContext.SelectAll(false, numberOfItems, page, filter, displayFieldTypes, orderBy);
        }

        public int CountAll(string filter, List<DisplayFieldType> displayFieldTypes)
        {
            return this.displayFieldContext.CountAll(true, filter, displayFieldTypes);
        }

        public int CountAllActive(string filter, List<DisplayFieldType> displayFieldTypes)
        {
            return this.displayFieldContext.CountAll(false, filter, displayFieldTypes);
        }

        /// <summary>
        /// Every option and both out values pass straight through. totalCount and unfilteredCount
        /// are whatever SelectByLogViewIdPaged assigns, so callers read them after this call
        /// returns.
        /// </summary>
        public List<DisplayField> GetByLogViewIdPaged(int? logViewId, bool includeDeleted, int? displayFieldType,
            string filter, bool isAdmin, int? numberOfItems, int? page, bool includeGroupBy,
            bool includeColumnConfiguration, bool includeRestrictions, bool forGroupBy, bool matchOnDisplayName,
            out int totalCount, out int unfilteredCount)
        {
            return this.displayFieldContext.SelectByLogViewIdPaged(logViewId, includeDeleted, displayFieldType,
                filter, isAdmin, numberOfItems, page, includeGroupBy, includeColumnConfiguration,
                includeRestrictions, forGroupBy, matchOnDisplayName, out totalCount, out unfilteredCount);
        }

        /// <summary>
        /// Either displayFieldId or fieldId may be null; which combination finds a field, and what
        /// comes back when none matches, are decided entirely by SelectSingleByLogViewId.
        /// </summary>
        public DisplayField GetSingleByLogViewId(int? logViewId, bool includeDeleted, int? displayFieldId, int? fieldId,
            int? displayFieldType, bool includeGroupBy, bool includeColumnConfiguration, bool includeRestrictions)
        {
            return this.displayFieldContext.SelectSingleByLogViewId(logViewId, includeDeleted, displayFieldId,
                fieldId, displayFieldType, includeGroupBy, includeColumnConfiguration, includeRestrictions);
        }
    }
}
