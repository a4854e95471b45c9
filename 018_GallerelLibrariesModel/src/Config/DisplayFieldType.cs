namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Types of Display fields.
    /// </summary>
    public enum DisplayFieldType
    {
        /// <summary>
        /// Represents a Model property from the <see cref="Event"/>
        /// </summary>
        EventDetail = 1,
        /// <summary>
        /// Represents built in repository and build in repository meta data.
        /// </summary>
        Repository,        
        /// <summary>
        /// Represents a SearchField.
        /// </summary>
        SearchField,
        /// <summary>
        /// Represents a Comment.
        /// </summary>
        EventComment,
        /// <summary>
        /// Resource kinds start at 10, leaving room after EventComment (4). MapifyField is 20.
        /// </summary>
        ResourceDetail = 10,
        ResourceDynamicValue = 11,
        MapifyField = 20, CustomMetaData = 21,
        MapCustomMetaData = 22,
        MapMetaData = 23,
        Source = 24,
        Address = 25,
        Destination = 26,
        RawMessageHeaders = 27,
        Attachment = 28,
        MessageViewBodyField = 29,
        Resource = 30,
        DynamicValue = ResourceDynamicValue,
        EventComments = EventComment,
        Event = EventDetail,
        ConfigItem = Repository,
        EventProperty = SearchField,
        Comment = EventComment,
        EventMetadataType = EventDetail,
        SearchDimensionType = SearchField,
        EventCommentType = EventComment,
        StandardField = EventDetail,
        System = SearchField
    }
}
