/*
 * Keeps cached snapshots of a Boomi account's atoms, environments, processes, schedules, execution
 * records, certificates and molecule clusters, fetched through a BoomiApiHelper, and answers
 * lookups from those cached lists. Each Update method replaces one or more lists; when one fails
 * it adds an entry to Errors and does not throw, while the start, stop, execute, log-URL and
 * atom-update actions add an entry and then rethrow. Call order matters: UpdateProcesses fills
 * ComponentMetadata and Folders, which UpdateProcessStatus and GetProcess need for folder paths.
 * UpdateAtomsAndEnvironments fills Atoms, which UpdateClusterStatus filters for molecules. Errors
 * keeps growing across calls until ClearErrorsList empties it.
 */
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Exceptions;
using Gallerel.Libraries.Api.Requests;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.MonitoringAgent.DellBoomi.App.Extensions;
using Gallerel.MonitoringAgent.DellBoomi.App.Helpers;
using Gallerel.MonitoringAgent.DellBoomi.App.Models;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.ApiRequests;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.ApiResult;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.Process;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Services;

public class BoomiService : IBoomiService
{
    /// <summary>
    /// Every API call and the call counter go through this helper; ReplaceApiHelper can swap it
    /// after construction, and later calls then use the new one.
    /// </summary>
    private BoomiApiHelper _boomiApiHelper;

    public List<Atom> Atoms { get; set; }

    public List<MoleculeCluster> MoleculeClusters { get; set; }

    public List<BoomiEnvironment> Environments { get; set; }

    public List<EnvironmentAtomAttachment> AtomsInEnvironments { get; set; }

    public List<Process> Processes { get; set; }

    public List<ProcessSchedule> ProcessSchedules { get; set; }

    public List<ProcessScheduleStatus> ProcessScheduleStatuses { get; set; }

    public List<ExecutionRecord> FailedExecutionRecords { get; set; }
    public List<ExecutionRecord> InProcessExecutionRecords { get; set; }
    /// <summary>
    /// Holds whatever the last status refresh fetched; FailedExecutionRecords and
    /// InProcessExecutionRecords are filtered from it in UpdateProcessStatus.
    /// </summary>
    public List<ExecutionRecord> ExecutionRecords { get; set; }

    public List<ComponentMetadata> ComponentMetadata { get; set; }

    public List<Folder> Folders { get; set; }

    public List<DeployedExpiredCertificate> Certificates { get; set; }

    /// <summary>
    /// Entries pile up from every failed update or action and are removed only by ClearErrorsList.
    /// </summary>
    public List<Error> Errors { get; set; }

    public Account account { get; set; }

    /// <summary>
    /// Every list starts empty, so a lookup made before any update finds nothing and returns null
    /// or an empty result instead of hitting a null list.
    /// </summary>
    public BoomiService(BoomiApiHelper boomiApiHelper)
    {
        this.Atoms = new List<Atom>();
        this.FailedExecutionRecords = new List<ExecutionRecord>();
        this.InProcessExecutionRecords = new List<ExecutionRecord>();
        this.ExecutionRecords = new List<ExecutionRecord>();
        this.AtomsInEnvironments = new List<EnvironmentAtomAttachment>();
        this.Environments = new List<BoomiEnvironment>();
        this.ProcessSchedules = new List<ProcessSchedule>();
        this.ProcessScheduleStatuses = new List<ProcessScheduleStatus>();
        this.Folders = new List<Folder>();
        this.ComponentMetadata = new List<ComponentMetadata>();
        this.Processes = new List<Process>();
        this.Certificates = new List<DeployedExpiredCertificate>();
        this.account = new Account();
        this.MoleculeClusters = new List<MoleculeCluster>();
        this.Errors = new List<Error>();
        ReplaceApiHelper(boomiApiHelper);
        this.Init();
    }

    public string GetAccountId()
    {
        return this._boomiApiHelper.AccountId;
    }

    private void Init()
    {
    }

    public void ReplaceApiHelper(BoomiApiHelper boomiApiHelper)
    {
        this._boomiApiHelper = boomiApiHelper;
    }

    /// <summary>
    /// With no helper set this returns 0 instead of throwing.
    /// </summary>
    public int GetNumberOfApiCalls()
    {
        if (this._boomiApiHelper != null)
        {
            return this._boomiApiHelper.NumberOfApiCallsDone;
        }
        else
        {
            return 0;
        }
    }

    public async Task UpdateAtomsAndEnvironments()
    {
        try
        {
            // All three requests are started before any wait, so they run at the same time.
            var atomsTask = this._boomiApiHelper.GetAtoms();
            var environmentsTask = this._boomiApiHelper.GetEnvironments();
            var atomsInEnvironmentsTask = this._boomiApiHelper.GetEnvironmentAtomAttachments();

            // Task.WaitAll blocks until all three finish and throws an AggregateException if any
            // failed. In that case the assignments below are skipped, the old lists stay, and the
            // error is recorded.
            Task.WaitAll(new Task[] { atomsTask, environmentsTask, atomsInEnvironmentsTask });

            await atomsTask;
            await Task.WhenAll(atomsTask, environmentsTask, atomsInEnvironmentsTask);

            this.Atoms = atomsTask.Result;
            this.Environments = environmentsTask.Result;
            this.AtomsInEnvironments = atomsInEnvironmentsTask.Result;
            // This must come after both Environments and AtomsInEnvironments are assigned, because
            // GetEnvironmentByAtom reads them; an atom with no attachment gets a null Environment.
            this.Atoms.ForEach(a => a.Environment = GetEnvironmentByAtom(a));
        }
        catch (Exception ex)
        {

            var message = "Error occured while trying to Get Environments and Atoms details. Exception:" + ex.ToString();

            var error = new Error()
            {
                Title = "UpdateAtomsAndEnvironments",
                Code = BoomiApiError.SeverApiError,
                Message = message,

            };
            this.Errors.Add(error);

        }


    }
    public async Task UpdateAccount()
    {
        try
        {
            string accountId = GetAccountId();
            // An empty account id skips the request and keeps the previous account object.
            if (!string.IsNullOrEmpty(accountId))
            {
                this.account = await this._boomiApiHelper.GetAccounts(accountId);
            }


        }
        catch (Exception ex)
        {
            var message = "Error occured while trying to Get Account details. Exception:" + ex.ToString();

            var error = new Error()
            {
                Title = "UdateAccount",
                Code = BoomiApiError.SeverApiError,
                Message = message,

            };
            this.Errors.Add(error);

        }


    }
    public async Task UpdateProcesses()
    {
        try
        {
            // Process ids come only from schedules, so only scheduled processes are fetched.
            this.ProcessSchedules = await this._boomiApiHelper.GetProcessSchedules();

            if (ProcessSchedules != null)
            {
                var processList = await this._boomiApiHelper.GetProcesses(this.ProcessSchedules.Select(ps => ps.ProcessId.ToString()).ToList());
                this.Processes = processList;

                if (this.Processes != null)
                {
                    // A process scheduled on several atoms yields the same id more than once. For
                    // example, process P on atoms A1 and A2 gives two ids; if P comes back twice,
                    // grouping on Id and Name keeps the first copy.
                    this.Processes = this.Processes.GroupBy(p => new { p.Id, p.Name }).Select(g => g.First()).ToList();
                }


            }

            // If ProcessSchedules came back null, Processes keeps its previous contents and
            // metadata is still refreshed from them.
            if (this.Processes != null)
            {
                var processIds = this.Processes.Select(p => p.Id.ToString()).ToList();
                this.ComponentMetadata = await this._boomiApiHelper.GetComponentMetadataByProcessIds(processIds);

                if (this.ComponentMetadata != null)
                {
                    // Distinct means a folder shared by many processes is requested only once.
                    var folderIds = this.ComponentMetadata.Select(cm => cm.FolderId).Distinct().ToList();
                    this.Folders = await this._boomiApiHelper.GetFoldersByFolderIds(folderIds.ToList());

                }

            }


        }
        catch (Exception ex)
        {
            var message = "Error occured while trying to Get Processes details. Exception:" + ex.ToString();

            var error = new Error()
            {
                Title = "UpdateProcesses",
                Code = BoomiApiError.SeverApiError,
                Message = message,

            };
            this.Errors.Add(error);
        }

    }

    public async Task UpdateCertificates()
    {
        try
        {
            this.Certificates = await this._boomiApiHelper.GetDeployedExpiredCertificates();
        }
        catch (Exception ex)
        {
            var message = "Error occured while trying to Get Deployed Expired Certificates. Exception:" + ex.ToString();

            var error = new Error()
            {
                Title = "UpdateCertificates",
                Code = BoomiApiError.HighApiError,
                Message = message,

            };
            this.Errors.Add(error);

        }


    }

    public async Task UpdateProcessStatus()
    {
        try
        {
            this.ProcessScheduleStatuses = await this._boomiApiHelper.GetProcessScheduleStatus();

            // Execution records are fetched only when at least one schedule status exists.
            // Otherwise ExecutionRecords keeps its previous contents, but the paths and filters
            // below are still recomputed from it.
            if (ProcessScheduleStatuses != null && this.ProcessScheduleStatuses.Count() > 0)
            {

                var executionRecords = await this._boomiApiHelper.GetExecutionRecords(new List<ExecutionRecordStatus>
                {
                    ExecutionRecordStatus.ERROR,
                    ExecutionRecordStatus.INPROCESS
                });

                this.ExecutionRecords = executionRecords;

            }

            foreach (ExecutionRecord record in ExecutionRecords)
            {
                string fullPath = GetFolderPathForProcess(record.ProcessId);
                // The folder path, for example "Sales/Orders/", is trimmed with GetUntil the same
                // way GetProcess trims it, so both compare folders in the same form.
                record.ExecutionFullFolderPath = fullPath.GetUntil("/", true);
            }



            // Status is matched case-insensitively by lowering both the record status and the enum
            // name.
            this.FailedExecutionRecords = this.ExecutionRecords.Where(er =>
                         er.Status.ToLower()
                         == ExecutionRecordStatus.ERROR.ToString().ToLower())
                .ToList();


            this.InProcessExecutionRecords = this.ExecutionRecords.Where(er =>
                         er.Status.ToLower()
                         == ExecutionRecordStatus.INPROCESS.ToString().ToLower())
                .ToList();



        }
        catch (Exception ex)
        {
            var message = "Error occured while trying to Get Process Status. Exception:" + ex.ToString();

            var error = new Error()
            {
                Title = "UpdateProcessStatus",
                Code = BoomiApiError.HighApiError,
                Message = message,

            };
            this.Errors.Add(error);

        }


    }

    public async Task UpdateClusterStatus()
    {
        try
        {
            // Only atoms whose WelcomeType matches the Molecule name are included, one request per
            // atom id in a single bulk GET; this depends on Atoms already being filled by
            // UpdateAtomsAndEnvironments.
            var requests = this.Atoms.Where(a => a.WelcomeType.Compare(AtomType.Molecule.ToString())).Select(a => new Request { Id = a.Id }).ToList();
            var result = await this._boomiApiHelper.GetMoleculeClusterStatus(new BulkRequest()
            {
                Type = "GET",
                Request = requests
            });
            this.MoleculeClusters = result;

        }
        catch (Exception ex)
        {
            var message = $"Error occured while trying to Get Molecule ClusterStatus. Exception:{ex}";

            var error = new Error()
            {
                Title = "UpdateClusterStatus",
                Code = BoomiApiError.HighApiError,
                Message = message,

            };
            this.Errors.Add(error);

        }

    }

    public async Task<ProcessScheduleStatus> StartProcessAsync(Guid processId, Guid atomId)
    {
        try
        {

            // The lookup uses the cached ProcessScheduleStatuses, so UpdateProcessStatus must have
            // run first; with no match, null is handed to the update object.
            var found = this.ProcessScheduleStatuses.FirstOrDefault(pss => pss.ProcessId == processId && pss.AtomId == atomId);
            ProcessScheduleStatusUpdate schedule = new ProcessScheduleStatusUpdate(found);

            var response = await this._boomiApiHelper.StartProcessSchedule(schedule);
            return response;



        }
        catch (Exception ex)
        {
            var message = "Error occured while trying to Start Process. Exception:" + ex.ToString();

            var error = new Error()
            {
                Title = "Start Process",
                Code = BoomiApiError.HighApiError,
                Message = message,

            };
            this.Errors.Add(error);
            // The error is recorded for monitoring and then rethrown, so the caller still sees the
            // failure.
            throw;

        }


    }

    public async Task<ProcessScheduleStatus> StopProcessAsync(Guid processId, Guid atomId)
    {
        try
        {
            // Same cached lookup as StartProcessAsync; no match passes null on.
            var found = this.ProcessScheduleStatuses.FirstOrDefault(pss => pss.ProcessId == processId && pss.AtomId == atomId);

            ProcessScheduleStatusUpdate schedule = new ProcessScheduleStatusUpdate(found);

            var response = await this._boomiApiHelper.StopProcessSchedule(schedule);
            return response;

        }
        catch (Exception ex)
        {
            var message = "Error occured while trying to Stop Process. Exception:" + ex.ToString();

            var error = new Error()
            {
                Title = "Stop Process",
                Code = BoomiApiError.HighApiError,
                Message = message,

            };
            this.Errors.Add(error);
            throw;

        }


    }

    /// <summary>
    /// Sends an execution request for one process on one atom; each optional property set is copied
    /// only when supplied, otherwise the ExecutionProcess default stays.
    /// </summary>
    public async Task<ExecutionProcessResponse> ExecutionRecordsAsync(Guid processId, Guid atomId, DynamicProcessProperties dynamicProcessProperties = null, ProcessProperties processProperties = null)
    {
        try
        {

            ExecutionProcess process = new ExecutionProcess()
            {
                Type = "ExecutionRequest",
                ProcessId = processId,
                AtomId = atomId,

            };

            if (dynamicProcessProperties != null)
            {
                process.DynamicProcessProperties = dynamicProcessProperties;
            }

            if (processProperties != null)
            {
                process.ProcessProperties = processProperties;
            }
            var response = await this._boomiApiHelper.ExecutionRequest(process);
            return response;



        }
        catch (Exception ex)
        {
            var message = $"Error occured while trying to Excute Process. Exception:{ex}";

            var error = new Error()
            {
                Title = "Excute Process",
                Code = BoomiApiError.HighApiError,
                Message = message,

            };
            this.Errors.Add(error);
            throw;

        }


    }

    public async Task<LogDownloadObject> GetDownloadLogProcessUrlAsync(DownloadLogProcessRequest downloadLogProcessInfo)
    {
        try
        {
            var response = await this._boomiApiHelper.GetDownloadProcessLogUrl(downloadLogProcessInfo);
            return response;



        }
        catch (Exception ex)
        {
            var message = "Error occured while trying to Download Log Process Async Process. Exception:" + ex.ToString();

            var error = new Error()
            {
                Title = "Download Log Process",
                Code = BoomiApiError.HighApiError,
                Message = message,

            };
            this.Errors.Add(error);
            throw;

        }


    }

    /// <summary>
    /// Synchronous and outside any try block. A response that carries an exception becomes an
    /// ApiResponseException for the caller, and nothing is added to Errors.
    /// </summary>
    public string GetLogProcess(string url)
    {

        var response = this._boomiApiHelper.GetLogFileContent(new ApiGetRequest(url));
        if (response.Exception != null)
        {
            throw new ApiResponseException(response);
        }
        return response.Body;
    }

    public async Task<AtomUpdate> UpdateAtomPropertiesAsync(AtomUpdate atomProperties)
    {
        try
        {
            var response = await this._boomiApiHelper.UpdateAtomProperties(atomProperties);
            return response;

        }
        catch (Exception ex)
        {
            var message = "Error occured while trying to Restart Atom. Exception:" + ex.ToString();

            var error = new Error()
            {
                Title = "Excute Process",
                Code = BoomiApiError.HighApiError,
                Message = message,

            };
            this.Errors.Add(error);
            throw;

        }


    }

    /// <summary>
    /// Uses exact == on the name, unlike the atom and environment lookups, which use the Compare
    /// extension.
    /// </summary>
    public Process GetProcessByName(string name)
    {
        return this.Processes.FirstOrDefault(p => p.Name == name);

    }

    public ProcessSchedule GetProcessSchedule(Guid processId, Guid atomId)
    {
        return this.ProcessSchedules.FirstOrDefault(ps => ps.ProcessId == processId && ps.AtomId == atomId);
    }

    /// <summary>
    /// An empty atomType matches by name only; otherwise both name and WelcomeType must match.
    /// </summary>
    public Atom GetAtomByName(string name, string atomType = "")
    {

        if (string.IsNullOrEmpty(atomType))
        {
            return this.Atoms.FirstOrDefault(a => a.Name.Compare(name));
        }

        return this.Atoms.FirstOrDefault(a => a.Name.Compare(name) && a.WelcomeType.Compare(atomType));
    }

    public BoomiEnvironment GetEnvironmentByName(string name)
    {
        return this.Environments.FirstOrDefault(a => a.Name.Compare(name));
    }
    /// <summary>
    /// Blocks until GetAtoms finishes and maps any exception to false without adding to Errors. The
    /// fetched atoms are discarded, so Atoms does not change.
    /// </summary>
    public bool ValidateAccount()
    {
        try
        {
            // This waits for the atom request to finish and reports whether it succeeded.
            this._boomiApiHelper.GetAtoms().GetAwaiter().GetResult();
            return true;

        }
        catch
        {

            return false;
        }
    }

    /// <summary>
    /// A two-step join: the first attachment for the atom id gives an environment id, which is then
    /// looked up in Environments; if there is no attachment or no environment, the result is null.
    /// </summary>
    public BoomiEnvironment GetEnvironmentByAtom(Atom atom)
    {
        var atomInEnvironments = this.AtomsInEnvironments.FirstOrDefault(aie => aie.AtomId == atom.Id);
        if (atomInEnvironments == null)
        {
            return null;
        }
        return this.Environments.FirstOrDefault(e => atomInEnvironments.EnvironmentId == e.Id);
    }

    /// <summary>
    /// Returns null when no process has the name, or when several share it and no applicationName
    /// is given. A single match is returned whatever applicationName holds.
    /// </summary>
    internal Process GetProcess(string processName, string applicationName)
    {
        List<Process> list = this.Processes.Where(p => p.Name.Compare(processName)).ToList();
        Process returnProcess = null;
        if (!string.IsNullOrEmpty(applicationName) && list.Count > 1)
        {
            string folder = string.Empty;
            string[] pathFragment = applicationName.Split("/", StringSplitOptions.None);
            // The folder is the fourth "/"-separated segment of applicationName; for example,
            // "a/b/c/Orders" gives "Orders". With three or fewer segments nothing is matched and
            // the result is null.
            if (pathFragment.Count() > 3)
            {
                folder = pathFragment[3];


                foreach (Process p in list)
                {
                    string path = GetFolderPathForProcess(p.Id);

                    path = path.GetUntil("/", true);
                    // Each candidate's trimmed folder path is compared with that segment; no loop
                    // break, so the last match in list order wins.
                    if (path.Compare(folder))
                    {
                        returnProcess = p;
                    }

                }

            }


        }
        else if (list.Count == 1)
        {
            returnProcess = list.SingleOrDefault();
        }

        return returnProcess;
    }

    /// <summary>
    /// Builds a process's folder path from cached ComponentMetadata and Folders and returns "" when
    /// either lookup misses; UpdateProcesses must have filled both lists.
    /// </summary>
    internal string GetFolderPathForProcess(Guid processId)
    {

        var componentData = this.ComponentMetadata.FirstOrDefault(cm => cm.ComponentId == processId);
        if (componentData != null)
        {
            var folder = this.Folders.FirstOrDefault(f => f.Id == componentData.FolderId);

            var path = "";

            if (folder != null)
            {
                // The first segment of FullPath is dropped and the rest rejoined with a trailing
                // slash. For example, "Root/Sales/Orders" gives "Sales/Orders/", and a one-segment
                // path gives "".
                var pathFragment = folder.FullPath.Split('/').Skip(1);
                if (pathFragment != null)
                {
                    if (pathFragment.Count() > 0)
                    {
                        path = string.Join("/", pathFragment) + "/";
                    }

                }
            }
            return path;
        }
        return "";
    }
    internal void ClearErrorsList()
    {
        if (this.Errors != null && this.Errors.Count > 0)
        {
            this.Errors.Clear();
        }
    }

    /// <summary>
    /// An empty name returns a new empty list; atoms with no resolved Environment are always left
    /// out.
    /// </summary>
    internal List<Atom> GetAtomsByEnvironement(string environmentName)
    {
        if (!string.IsNullOrEmpty(environmentName))
        {
            return this.Atoms.Where(a => a.Environment != null && a.Environment.Name.Compare(environmentName)).ToList();

        }
        return new List<Atom>();
    }

    /// <summary>
    /// Not wrapped in try, so failures reach the caller with no Errors entry; the returned object
    /// replaces the one passed in.
    /// </summary>
    internal async Task<NodeOffBoard> DeleteClusterStatusNode(NodeOffBoard nodeOffBoard)
    {
        // The type field is set on the body before it is sent, and the request name is passed to
        // the helper as its own argument.
        nodeOffBoard.type = "NodeOffBoard";
        nodeOffBoard = await this._boomiApiHelper.DeleteClusterStatusNode("NodeOffboard", nodeOffBoard);
        return nodeOffBoard;

    }

    public Cluster GetMoleculeClusterNodeStatusById(Guid id)
    {
        // The null-conditional returns null when no cached cluster has this id; MoleculeClusters
        // comes from UpdateClusterStatus.
        var result = this.MoleculeClusters.FirstOrDefault(mc => mc.Id == id)?.Cluster;
        return result;
    }

    public async Task<RerunDocumentResponse> ReRunDocumentIdsAsync(string executionId, CancellationToken ct = default)
    {
        // Always passes "ERROR" to the helper and does no error handling, so exceptions propagate
        // with no Errors entry.
        var response = await this._boomiApiHelper
            .ReRunDocumentIdsAsync(executionId, ct, "ERROR");

        return response;
    }
}
