namespace Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow
{
    /// <summary>
    /// The agent will look back this time span for new or missing Azure Logic Apps runs.
    /// </summary>
    public enum LookBackTimeSpanEnum
    {
        /// <summary>
        /// The 5 minutes look back time span.
        /// </summary>
        P5M = 5,

        /// <summary>
        /// The 15 minutes look back time span.
        /// </summary>
        P15M = 15,

        /// <summary>
        /// The 30 minutes look back time span.
        /// </summary>
        P30M = 30,

        /// <summary>
        /// The 1 hour look back time span.
        /// </summary>
        P1H = 60,

        /// <summary>
        /// The 6 hours look back time span.
        /// </summary>
        P6H = 360,

        /// <summary>
        /// The 12 hours look back time span.
        /// </summary>
        P12H = 720,

        /// <summary>
        /// The 1 day look back time span.
        /// </summary>
        P1D = 1440,

        /// <summary>
        /// The 7 days look back time span.
        /// </summary>
        P7D = 10080,
        /// <summary>
        /// The 28 days look back time span.
        /// </summary>
        P28D = 40320

    }
}
