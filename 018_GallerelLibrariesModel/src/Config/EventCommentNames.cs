namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Names of event comment attributes.
    /// </summary>
    public static class EventCommentNames
    {
        /// <summary>
        /// Specify what kind of type attribute is.
        /// </summary>
        public const string CreatedBy = "CreatedBy";

        /// <summary>
        ///     Created
        ///     Specify what kind of type attribute is.
        /// </summary>
        public const string Created = "Created";

        /// <summary>
        ///     Text
        ///     Specify what kind of type attribute is.
        /// </summary>
        public const string Text = "Text";

        /// <summary>
        ///      Specify what kind of type attribute is.
        ///     TextLatest
        /// </summary>
        public const string TextLatest = "TextLatest";
    }
}
