#nullable disable

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents SearchField Type
    /// </summary>
    public enum FilterType
    {
        /// <summary>
        /// 🔘 Indicates that this is an EventDetail filter, e.g. a built-in or a user-defined filter
        /// </summary>
        EventDetail = 1,

        /// <summary>
        /// 🔘 Indicates if filtering against Context properties
        /// </summary>
        SearchField = 3,

        /// <summary>
        /// 🔘 Indicates if filtering against Comments added by operators
        /// </summary>
        EventComment = 4,

        /// <summary>
        /// 🔘 Indicates if filtering against Resource metadata items
        /// </summary>
        ResourceDetail = 10,

        /// <summary>
        /// 🔘 Indicates if filtering against Mapify metadata items
        /// </summary>
        MapifyField = 20,
        CustomMetaData = 21,
        MapifyFilter = MapifyField,
        ResourceIsSameAsResourceAndResourceDetailId = 22,
        Comment = EventComment,
        Event = EventDetail
    }
}
