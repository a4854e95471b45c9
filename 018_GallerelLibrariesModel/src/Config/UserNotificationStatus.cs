namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Describes different states for a user-notification to be used from the system.
    /// </summary>
    [Flags]
    public enum UserNotificationStatus
    {
        /// <summary>
        /// An OK state about the system.
        /// </summary>
        Ok = 0,

        /// <summary>
        /// An information state about the system.
        /// </summary>
        Information = 1,

        /// <summary>
        /// A Warning state about the system.
        /// </summary>
        Warning = 2,

        /// <summary>
        /// An Error state about the system.
        /// </summary>
        Error = 4,

        /// <summary>
        /// A Critical Error state about the Error system. Will display a warning icon in GUI if set.
        /// </summary>
        Critical = 8,

        /// <summary>
        /// A Maintenance state about the system. Will set a flag that the system is temporary disabled from usage.
        /// </summary>
        Maintenance = 16,
        INACTIVE = 32,
        Offline = INACTIVE
    }
}
