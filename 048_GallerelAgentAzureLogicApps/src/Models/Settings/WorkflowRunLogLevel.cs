namespace Gallerel.Agent.AzureLogicApps.Models.Settings
{
    /// <summary>
    /// Enum WorkflowRunLogLevel
    /// </summary>
    /// <remarks>We use bitwise for these values so that they can be combined into a single value</remarks>
    [System.Flags]
    public enum WorkflowRunLogLevel
    {

        /// <summary>
        /// The none
        /// </summary>
        None = -1,
        /// <summary>
        /// The global
        /// </summary>
        Global = 0,

        /// <summary>
        /// The include body
        /// </summary>
        Base_IncludeBody = 1,
        /// <summary>
        /// The Base Reserved
        /// </summary>
        Base_Reserved = 2,
        /// <summary>
        /// The run
        /// </summary>
        Base_Run = 4,
        /// <summary>
        /// The trigger
        /// </summary>
        Base_Trigger = 8,
        /// <summary>
        /// The actions
        /// </summary>
        Base_Actions = 16,
        /// <summary>
        /// The repetitions
        /// </summary>
        Base_Repetitions1stLevel = 32,
        /// <summary>
        /// The Base_Repetitions2ndLevel
        /// </summary>
        Base_Repetitions2ndLevel = 64,
        /// <summary>
        /// The Base_AllRepetitions
        /// </summary>
        Base_AllRepetitions = 128,

        /// <summary>
        /// The Tracked_Property
        /// </summary>
        Tracked_Property = 256,

        /// <summary>
        /// The run
        /// </summary>
        Run = Base_IncludeBody + Base_Run,
        /// <summary>
        /// The run
        /// </summary>
        RunTrigger = Base_IncludeBody + Base_Run + Base_Trigger,
        /// <summary>
        /// The run
        /// </summary>
        RunTriggerActions = Base_IncludeBody + Base_Run + Base_Trigger + Base_Actions,
        /// <summary>
        /// The run
        /// </summary>
        RunTriggerActionsRepetitions1stLevel = Base_IncludeBody + Base_Run + Base_Trigger + Base_Actions + Base_Repetitions1stLevel,
        /// <summary>
        /// The run
        /// </summary>
        RunTriggerActionsRepetitions2ndLevel = Base_IncludeBody + Base_Run + Base_Trigger + Base_Actions + Base_Repetitions2ndLevel,

        /// <summary>
        /// The full
        /// </summary>
        Full = Base_IncludeBody + Base_Reserved + Base_Run + Base_Trigger + Base_Actions + Base_AllRepetitions
    }
}
