namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Types of configuration.
    /// </summary>
    public enum CustomizedColumsConfigurationType : byte
    {
        /// <summary>
        /// Default configuration, cannot be updated.
        /// </summary>
        Default = 0,

        /// <summary>
        /// Advanced configuration. Can be updated.
        /// </summary>
        Advanced = 1,

        /// <summary>
        /// Third kind of configuration, stored as the byte 2.
        /// </summary>
        DisplayFieldConfiguration = 2
    }
}
