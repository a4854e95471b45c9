using Gallerel.Libraries.Common;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.Agent.Azure.Models;
using System;
using System.Runtime.CompilerServices;

namespace Gallerel.Agent.Azure.WorkerItems;

/// <summary>
/// This work item cleans up old resource logs.
/// </summary>
/// <seealso cref="WorkItem" />
public class DatabaseCleanupWorkItem : WorkItem
{
    #region Private Members

    private ExtendedServiceSettings _settings;
    private SourceManager _sourceManager;

    #endregion Private Members

    #region Public Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="DatabaseCleanupWorkItem" /> class.
    /// </summary>
    /// <param name="interval">The interval between consecutive runs.</param>
    /// <param name="currentUser">The current user.</param>
    internal DatabaseCleanupWorkItem(ref SourceManager sourceManager, double interval, string currentUser, ref IServiceSettings settings) :
     base(interval, currentUser, ref settings, null)
    {
        // WorkItemName is set before any run, so log entries from this item carry the name.
        this.WorkItemName = "DatabaseCleanupWorkItem";

        _sourceManager = sourceManager;
        // The cast throws InvalidCastException when the supplied settings are not an
        // ExtendedServiceSettings, so construction fails before any run.
        _settings = (ExtendedServiceSettings)settings;
    }

    #endregion Public Constructors

    #region Protected Methods

    /// <summary>
    /// This method runs when work items are due.
    /// </summary>
    protected override void Run()
    {
        bool lastExecutionFailed = false;

        try
        {
        }
        catch (Exception ex)
        {
            // The message carries the configured DaysToKeepResourceLogs value so a failed run can
            // be matched to its retention setting.
            LogError($"Error during cleanup of database DaysToKeepResourceLogs: {_settings.DaysToKeepResourceLogs}", ex);
        }

        // lastExecutionFailed is set only here and the catch does not change it, so the resume
        // branch is never taken in this method as written.
        if (lastExecutionFailed)
            this.workItemController.ResumeAllExcept(this);
    }

    #endregion Protected Methods

}
