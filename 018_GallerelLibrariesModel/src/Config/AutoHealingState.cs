namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    ///     The AutoHealing States
    /// </summary>
    /// <since version="1.0" />
    public enum AutoHealingState
    {
        /// <summary>
        /// IDLE is 0, so it is the default state.
        /// </summary>
        IDLE = 0,
        PENDING = 1,
        SUCCESFUL = 2,
        ERROR = 3,
        Executing = 4,
        Pending = PENDING
    }
}
