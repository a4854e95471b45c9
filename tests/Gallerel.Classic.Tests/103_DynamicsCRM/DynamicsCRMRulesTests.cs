/*
 * Checks three rating rules directly, with no host running: a workflow run is rated by its status
 * and by how long it has waited, a licence count is rated against used or free limits, and
 * workflows or steps that share a name are told apart by a numbered resource name. Each test
 * builds its models in memory, calls the static helper and asserts the returned status code and
 * the text it puts out. The fixed instant Now is used for all creation times, so every age is
 * exact.
 */
using System;
using System.Collections.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.DynamicsCRM.Helpers;
using Gallerel.MonitoringAgent.DynamicsCRM.Models;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Data;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Database;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Settings;

namespace Gallerel.Classic.Tests.DynamicsCRM
{
    /// <summary>
    /// The rules the agent rates workflows, processing steps and licences with, on values given
    /// here.
    /// </summary>
    public class DynamicsCRMRulesTests
    {
        /// <summary>
        /// Every age below is counted back from this fixed instant, so the warning and error
        /// cutoffs land at known distances from each run.
        /// </summary>
        private static readonly DateTimeOffset Now = new DateTimeOffset(2024, 5, 6, 12, 0, 0, TimeSpan.Zero);

        [Fact]
        public void RunsAreRatedByFailureAndByWaitingTime()
        {
            // The warning cutoff is Now minus 1 hour and the error cutoff is Now minus 2 hours,
            // and both come from this one object. Changing the spans changes both the cutoffs and
            // the expected message text.
            var timing = new SpecificTime { TimeEvaluateReadyWaitingForResources = true, WarningTimeSpan = TimeSpan.FromHours(1), ErrorTimeSpan = TimeSpan.FromHours(2) };
            // Passes both cutoffs and the timing settings together. A run marked completed ends at
            // Now, and one not completed has no end time, which is the state that is timed.
            ResourceStatusCode Rate(WorkflowStatus status, double hoursAgo, bool completed, out string text) =>
                WorkflowHelper.Evaluate(Now.Subtract(timing.WarningTimeSpan), Now.Subtract(timing.ErrorTimeSpan), timing,
                    new DbWorkflowHistory { Status = status, CreatedOn = Now.AddHours(-hoursAgo), CompletedOn = completed ? Now : (DateTimeOffset?)null }, "Workflow", out text);

            // A failed run is an error however recent it is. Here it was created only 6 minutes
            // ago.
            Assert.Equal(ResourceStatusCode.Error, Rate(WorkflowStatus.Failed, 0.1, true, out var text));
            Assert.Equal("Workflow failed", text);
            // A run that succeeded 5 hours ago is still a success, because only runs that have not
            // completed are timed.
            Assert.Equal(ResourceStatusCode.Success, Rate(WorkflowStatus.Succeeded, 5, true, out _));

            // Waiting for resources is timed: past the error span, past the warning span, in time.
            Assert.Equal(ResourceStatusCode.Error, Rate(WorkflowStatus.WaitingForResources, 3, false, out text));
            // The message gives the error span in hours. A 3 hour wait is past the 2 hour cutoff.
            Assert.Equal("Workflow has not completed run within defined time of 2 hours", text);
            // 1.5 hours ago lies between the 1 hour and the 2 hour cutoffs, so the result is a
            // warning rather than an error.
            Assert.Equal(ResourceStatusCode.Warning, Rate(WorkflowStatus.WaitingForResources, 1.5, false, out _));
            Assert.Equal(ResourceStatusCode.Success, Rate(WorkflowStatus.WaitingForResources, 0.5, false, out _));

            // A suspended run is not timed unless its option says so.
            Assert.Equal(ResourceStatusCode.Success, Rate(WorkflowStatus.Waiting, 3, false, out _));
            // The same 3 hour wait that passed above becomes an error once this option is set. The
            // object is shared with Rate, so the change applies to every later call.
            timing.TimeEvaluateSuspendedWaiting = true;
            Assert.Equal(ResourceStatusCode.Error, Rate(WorkflowStatus.Waiting, 3, false, out _));
        }

        [Fact]
        public void LicencesAreRatedByUsedOrFreeLimits()
        {
            // 95 of 100 licences are in use, which leaves 5 free. Every case below rates this same
            // pair.
            var licences = new LicenseInformation { AvailableCount = 100, UsingCount = 95 };

            // 95 used is above the error limit of 90, so the error is reported.
            Assert.Equal(ResourceStatusCode.Error, LicenseInformationHelper.EvaluateStatus(new LicenseUsage { EvaluationType = LicenseEvaluationType.Used, WarningLimit = 80, ErrorLimit = 90 }, licences, out var text));
            Assert.Equal("Error the number of used licenses is above the threshold of 90", text);
            // 95 used is not above an error limit of 95 but is above 90, so the result is
            // Degraded. The test therefore expects a strict "above" on the error limit.
            Assert.Equal(ResourceStatusCode.Degraded, LicenseInformationHelper.EvaluateStatus(new LicenseUsage { EvaluationType = LicenseEvaluationType.Used, WarningLimit = 90, ErrorLimit = 95 }, licences, out _));

            // Five free: below a warning limit of 10, not below an error limit of 5.
            Assert.Equal(ResourceStatusCode.Degraded, LicenseInformationHelper.EvaluateStatus(new LicenseUsage { EvaluationType = LicenseEvaluationType.Free, WarningLimit = 10, ErrorLimit = 5 }, licences, out text));
            Assert.Equal("Warning the number of free licenses is below the threshold of 10", text);
            // With no evaluation type the limits are not checked, and the result is Normal.
            Assert.Equal(ResourceStatusCode.Normal, LicenseInformationHelper.EvaluateStatus(new LicenseUsage { EvaluationType = LicenseEvaluationType.None }, licences, out _));
            // With no usage settings at all the result is Unavailable, not an exception.
            Assert.Equal(ResourceStatusCode.Unavailable, LicenseInformationHelper.EvaluateStatus(null, licences, out _));

            // LicenseType is derived from LicenseTypeId, and this pins one id to its name.
            Assert.Equal("Enterprise", new LicenseInformation { LicenseTypeId = "{cb96bdd5-5f74-4ea5-8323-9d7e20079002}" }.LicenseType);
        }

        [Fact]
        public void WorkflowsOfTheSameNameAreFoundByTheirNumberedResourceName()
        {
            var first = new DbWorkflow { Name = "Approve", WorkflowId = Guid.NewGuid(), CreatedOn = Now.AddDays(-2) };
            var second = new DbWorkflow { Name = "Approve", WorkflowId = Guid.NewGuid(), CreatedOn = Now.AddDays(-1) };
            var other = new DbWorkflow { Name = "Notify", WorkflowId = Guid.NewGuid() };
            // The two "Approve" workflows are listed newest first. The numbering therefore has to
            // follow CreatedOn, not list position.
            var workflows = new List<DbWorkflow> { other, second, first };

            // The oldest of the same-named workflows keeps the plain name.
            Assert.Same(first, WorkflowHelper.GetUniqueFlow("Approve", workflows));
            // The next oldest is reached as "Approve [1]".
            Assert.Same(second, WorkflowHelper.GetUniqueFlow("Approve [1]", workflows));
            Assert.Same(other, WorkflowHelper.GetUniqueFlow("Notify", workflows));
            // With only two "Approve" workflows there is no "[2]", and the lookup returns null
            // rather than throwing.
            Assert.Null(WorkflowHelper.GetUniqueFlow("Approve [2]", workflows));
        }

        [Fact]
        public void AStepNamedLikeAWorkflowIsFoundByItsNumberedResourceName()
        {
            var step = new DbProcessingStep { Name = "approve" };

            // Because one workflow already holds the name "Approve", the step named "approve" is
            // expected under "[1]". The case difference between the two names does not stop the
            // test from expecting them to share one numbering.
            Assert.Same(step, WorkflowHelper.GetUniqueStep("approve [1]", new List<DbProcessingStep> { step }, new List<DbWorkflow> { new DbWorkflow { Name = "Approve" } }));
        }
    }
}
