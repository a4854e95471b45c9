using LazyCache;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.Contracts.MonitoringAgent;
using Gallerel.MonitoringAgent.DellBoomi.App.Helpers;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.ApiResult;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Services
{
    /// <summary>
    /// Interface IBoomiService
    /// </summary>
    public interface IBoomiService
    {
        /// <summary>
        /// Gets the account identifier.
        /// </summary>
        /// <returns>System.String.</returns>
        string GetAccountId();

        /// <summary>
        /// Gets or sets the atoms.
        /// </summary>
        /// <value>The atoms.</value>
        List<Atom> Atoms { get; set; }

        /// <summary>
        /// Gets or sets the atoms in environments.
        /// </summary>
        /// <value>The atoms in environments.</value>
        List<EnvironmentAtomAttachment> AtomsInEnvironments { get; set; }

        /// <summary>
        /// Gets or sets the environments.
        /// </summary>
        /// <value>The environments.</value>
        List<BoomiEnvironment> Environments { get; set; }

        /// <summary>
        /// Gets or sets the processes.
        /// </summary>
        /// <value>The processes.</value>
        List<Process> Processes { get; set; }

        /// <summary>
        /// Gets or sets the process schedules.
        /// </summary>
        /// <value>The process schedules.</value>
        List<ProcessSchedule> ProcessSchedules { get; set; }

        /// <summary>
        /// Gets or sets the process schedule statuses.
        /// </summary>
        /// <value>The process schedule statuses.</value>
        List<ProcessScheduleStatus> ProcessScheduleStatuses { get; set; }

        /// <summary>
        /// Gets or sets the failed execution records.
        /// </summary>
        /// <value>The failed execution records.</value>
        List<ExecutionRecord> FailedExecutionRecords { get; set; }

        /// <summary>
        /// Gets or sets the component metadata.
        /// </summary>
        /// <value>The component metadata.</value>
        List<ComponentMetadata> ComponentMetadata { get; set; }

        /// <summary>
        /// Gets or sets the folders.
        /// </summary>
        /// <value>The folders.</value>
        List<Folder> Folders { get; set; }

        /// <summary>
        /// Gets or sets the account.
        /// </summary>
        /// <value>The account.</value>
        Account account { get; set; }

        /// <summary>
        /// Replaces the API helper.
        /// </summary>
        /// <param name="boomiApiHelper">The boomi API helper.</param>
        public void ReplaceApiHelper(BoomiApiHelper boomiApiHelper);

        /// <summary>
        /// Updates the account.
        /// </summary>
        /// <returns>Task.</returns>
        System.Threading.Tasks.Task UpdateAccount();

        /// <summary>
        /// Updates the atoms and environments.
        /// </summary>
        /// <returns>Task.</returns>
        System.Threading.Tasks.Task UpdateAtomsAndEnvironments();

        /// <summary>
        /// Updates the processes.
        /// </summary>
        /// <returns>Task.</returns>
        System.Threading.Tasks.Task UpdateProcesses();

        /// <summary>
        /// Updates the process status.
        /// </summary>
        /// <returns>Task.</returns>
        System.Threading.Tasks.Task UpdateProcessStatus();

        /// <summary>
        /// Updates the cluster status.
        /// </summary>
        /// <returns>System.Threading.Tasks.Task.</returns>
        System.Threading.Tasks.Task UpdateClusterStatus();

        /// <summary>
        /// Starts the process.
        /// </summary>
        /// <param name="processId">The process identifier.</param>
        /// <param name="atomId">The atom identifier.</param>
        /// <returns>Task&lt;ProcessScheduleStatus&gt;.</returns>
        public Task<ProcessScheduleStatus> StartProcessAsync(Guid processId, Guid atomId);

        /// <summary>
        /// Stops the process.
        /// </summary>
        /// <param name="processId">The process identifier.</param>
        /// <param name="atomId">The atom identifier.</param>
        /// <returns>Task&lt;ProcessScheduleStatus&gt;.</returns>
        public Task<ProcessScheduleStatus> StopProcessAsync(Guid processId, Guid atomId);

        /// <summary>
        /// Gets the process by name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>Process.</returns>
        public Process GetProcessByName(string name);

        /// <summary>
        /// Gets the atom by name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="atomType">The atom type.</param>
        /// <returns>Atom.</returns>
        public Atom GetAtomByName(string name, string atomType = "");

        /// <summary>
        /// Gets the environment by atom.
        /// </summary>
        /// <param name="atom">The atom.</param>
        /// <returns>BoomiEnvironment.</returns>
        public BoomiEnvironment GetEnvironmentByAtom(Atom atom);

        /// <summary>
        /// Gets the process schedule.
        /// </summary>
        /// <param name="processId">The process identifier.</param>
        /// <param name="atomId">The atom identifier.</param>
        /// <returns>ProcessSchedule.</returns>
        public ProcessSchedule GetProcessSchedule(Guid processId, Guid atomId);

        /// <summary>
        /// Gets the number of API calls.
        /// </summary>
        /// <returns>System.Int32.</returns>
        int GetNumberOfApiCalls();

        /// <summary>
        /// Validates the account.
        /// </summary>
        /// <returns><c>true</c> if the account is valid, <c>false</c> otherwise.</returns>
        public bool ValidateAccount();
    }
}
