namespace Gallerel.Agent.AzureLogicApps.Models.Settings.Interfaces
{
    /// <summary>
    /// Interface IWorkflowRunLogLevel
    /// </summary>
    public interface IWorkflowRunLogLevel
    {
        /// <summary>
        /// Gets or sets the log level.
        /// </summary>
        /// <value>The log level.</value>
        WorkflowRunLogLevel LogLevel { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [run].
        /// </summary>
        /// <value><c>true</c> if [run]; otherwise, <c>false</c>.</value>
        bool Run { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [trigger].
        /// </summary>
        /// <value><c>true</c> if [trigger]; otherwise, <c>false</c>.</value>
        bool Trigger { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [actions].
        /// </summary>
        /// <value><c>true</c> if [actions]; otherwise, <c>false</c>.</value>
        bool Actions { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [repetitions1st level].
        /// </summary>
        /// <value><c>true</c> if [repetitions1st level]; otherwise, <c>false</c>.</value>
        bool Repetitions1stLevel { get; set; }
    }
}
