/*
 * Reads Windows Task Scheduler tasks from the local machine or a remote server, filters them by a
 * group's settings and turns them into monitoring resources with a status.
 * GetWindowsScheduledTasks walks the folder tree through LoopManaged, ProcessSubFolders and
 * ProcessTasksInFolder, and ConvertToResources then rates each task by its enabled flag, last run
 * time and exit code. Further entry points open their own short-lived Task Scheduler connection to
 * run, enable or disable a task, read its description, or build a detail view of its triggers,
 * actions, conditions and settings. ActionViewHistory reads the TaskScheduler Operational event
 * log for one task, filters and pages the records, and returns an anonymous view object. Every
 * method is static, and the class shares no mutable state.
 */
using log4net;
using Microsoft.Win32.TaskScheduler;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Task = Microsoft.Win32.TaskScheduler.Task;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
	/// <summary>
	/// Every Task Scheduler connection here is opened inside a using block and disposed before the
	/// method returns, so no task or folder object outlives the call that produced it.
	/// </summary>
	public class WindowsScheduledTaskHelper : HelperBase
	{
		/// <summary>
		/// All log4net loggers in this class are fetched under this one name, so its output can be
		/// routed or filtered as a single logger.
		/// </summary>
		private const string LoggerName = "WindowsScheduledTaskHelper";
		/// <summary>
		/// These two labels appear in resource descriptions and log texts, in each trigger's
		/// Status, and as the text FormatRestartSettings returns when restarts are off.
		/// </summary>
		private const String EnabledText = "Enabled";
		private const String DisabledText = "Disabled";

		/// <summary>
		/// Writes a debug line only while DebugFlag.DebugMode is set, so the many LogDebug calls
		/// during folder walks produce no output in normal operation.
		/// </summary>
		private static void LogDebug(string msg)
		{
			if (DebugFlag.DebugMode)
				log4net.LogManager.GetLogger(LoggerName).Debug(msg);
		}

		/// <summary>
		/// Runs the blocking GetWindowsScheduledTasks on the thread pool and returns its list
		/// unchanged; failures come back as list entries, not as a faulted task.
		/// </summary>
		public static async Task<IEnumerable<WindowsScheduledTask>> QueryAsync(GroupConfiguration group, WindowsServerEntry server)
		{
			// log4net's NDC stack belongs to the calling thread, so the current context is
			// captured here and pushed again on the worker thread, keeping the worker's log lines
			// in the same context.
			var ndcContext = NdcScope.Capture();
			return await System.Threading.Tasks.Task.Run(() =>
			{
				using (log4net.NDC.Push(ndcContext))
				{
					return GetWindowsScheduledTasks(group, server);
				}
			}).ConfigureAwait(false);
		}

		/// <summary>
		/// Connects to the server's Task Scheduler, walks every folder and returns the tasks that
		/// pass the group's filters. Connection errors, access errors, COM errors and a 30-second
		/// timeout each become one entry named "Scheduled Tasks" whose Exception property carries
		/// the cause, so callers get a list in these cases rather than an exception.
		/// </summary>
		public static List<WindowsScheduledTask> GetWindowsScheduledTasks(GroupConfiguration group, WindowsServerEntry server)
		{
			var result = new List<WindowsScheduledTask>();

			try
			{
				// Normalize server address for TaskService
				var targetServer = GetTargetServerAddress(server.Address);
				LogDebug($"Attempting to connect to TaskService on server: '{server.Address}' (target: '{targetServer}')");

			// Add timeout wrapper to prevent indefinite hanging on unresponsive servers
			var ndcContext = NdcScope.Capture();
					// The connection and the whole folder walk run in this worker so that the
					// calling thread can stop waiting after 30 seconds instead of blocking on a
					// server that does not answer.
					var connectionTask = System.Threading.Tasks.Task.Run(() =>
					{
						using (log4net.NDC.Push(ndcContext))
						{
							LogDebug($"Connecting with current process credentials to '{targetServer ?? "local"}'");

							// Null user, domain and password make the connection use the identity
							// of the running process, and the service is disposed before the
							// worker returns, so all folder and task objects are read inside this
							// block.
							using (TaskService tasksrvc = new TaskService(targetServer, null /* user */, null /* domain */, (string)null /* password */))
							{
								// A service that reports it isn't connected is turned into an
								// exception here; it reaches the outer catch blocks through
								// GetResult below.
								if (!tasksrvc.Connected)
								{
									throw new InvalidOperationException($"Cannot connect to TaskService on server '{server.Address}'");
								}

								LogDebug($"Successfully connected to TaskService on server: '{server.Address}'");

								// The root counts feed only the debug log and the empty-server
								// check; the walk below enumerates the folders again.
								var rootFolder = tasksrvc.RootFolder;
								var rootTaskCount = rootFolder.Tasks.Count;
								var rootSubFolderCount = rootFolder.SubFolders.Count;

								LogDebug($"Root folder statistics - Tasks: {rootTaskCount}, SubFolders: {rootSubFolderCount}");
								LogDebug($"Filter settings - IncludeMicrosoftWindows: {group.WindowsScheduledTaskOptions.IncludeMicrosoftWindows}, IncludeDisabled: {group.WindowsScheduledTaskOptions.IncludeDisabled}, SpecificTasks: {group.WindowsScheduledTaskSpecifics.Count}");

								// Check for empty results which indicates Task Scheduler RPC interface restrictions
								// Even with Domain Admin credentials, remote Task Scheduler COM API enumeration can fail (HRESULT 0x80070032)
								if (!string.IsNullOrEmpty(targetServer) && rootTaskCount == 0 && rootSubFolderCount == 0)
								{
									// This applies only to remote targets, since a null
									// targetServer means this machine, where an empty root is
									// accepted as a normal result. A remote root with no tasks and
									// no subfolders is logged as a warning and reported as one
									// exception entry rather than as an empty list.
									log4net.LogManager.GetLogger(LoggerName).WarnFormat(
										"Remote server '{0}' returned 0 tasks and 0 subfolders. This indicates Task Scheduler RPC/COM API folder enumeration permissions issue. " +
										"The TaskService COM interface requires additional RPC permissions that are different from PowerShell remoting (WinRM). " +
										"Workaround: Use a PowerShell script with Get-ScheduledTask via Invoke-Command, or install the monitoring agent locally on '{0}'.",
										server.Address);

									// Return an exception task explaining the limitation
									return new List<WindowsScheduledTask>
									{
									new WindowsScheduledTask 
									{ 
										// This list is the worker's return value, so it becomes
										// the method's result through GetResult in the same way as
										// a normal folder walk.
										Name = "Scheduled Tasks", 
										Exception = new InvalidOperationException(
											$"Remote Task Scheduler on '{server.Address}' returned 0 tasks and 0 subfolders. " +
											"The TaskService COM/RPC API has folder enumeration permission issues even with Domain Admin credentials (HRESULT: 0x80070032). " +
											"WORKAROUND: (1) Use PowerShell monitoring with Get-ScheduledTask cmdlet which uses WinRM instead of Task Scheduler RPC, " +
											"OR (2) Install monitoring agent locally on '" + server.Address + "', OR " +
											"(3) Enable Task Scheduler COM permissions - see https://docs.microsoft.com/windows/win32/taskschd/task-scheduler-start-page for remote access configuration.")
									}
									};
								}

								// The walk starts at the root path "\"; each level appends the
								// subfolder's name and a backslash, so a task under Microsoft then
								// Windows is reported with Folder "\Microsoft\Windows\".
								return LoopManaged(rootFolder, "\\", group);
							}
						}
					});

                // Waiting on the task's wait handle bounds the wait to 30 seconds; if the worker
                // hasn't finished by then, a single TimeoutException entry is returned and the
                // worker's result is never read.
                if (!((IAsyncResult)connectionTask).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(30)))
                {
                    log4net.LogManager.GetLogger(LoggerName).Error(
                        $"TaskService connection to '{server.Address}' timed out after 30 seconds. " +
                        $"This usually indicates: (1) Service account lacks permissions on remote server, (2) Firewall blocking RPC, " +
                        $"(3) Authentication failure (Kerberos/NTLM). For domain controllers, ensure the service account has 'Log on as a batch job' and Task Scheduler access rights.");

                    result.Add(new WindowsScheduledTask
                    {
                        Name = "Scheduled Tasks",
                        Exception = new TimeoutException($"TaskService connection timeout after 30 seconds. Check permissions and network connectivity to '{server.Address}'.")
                    });

                    return result;
                }

                // Exceptions thrown inside the worker are rethrown here unwrapped, so they reach
                // the UnauthorizedAccessException or COMException handlers below.
                result = connectionTask.GetAwaiter().GetResult();
                // The count logged here is after filtering, so it is usually smaller than the
                // number of tasks on the server.
                LogDebug($"Retrieved {result.Count} scheduled tasks from server: '{server.Address}' after filtering");
			}
			catch (UnauthorizedAccessException authEx)
			{
				// The original UnauthorizedAccessException is kept as the inner exception of the
				// entry, so its detail remains available to whoever shows the entry.
				log4net.LogManager.GetLogger(LoggerName).Error(
					$"Access denied when connecting to Task Scheduler on server: '{server.Address}'. " +
					$"This usually indicates insufficient permissions or authentication issues", authEx);

				result.Add(new WindowsScheduledTask
				{
					Name = "Scheduled Tasks",
					Exception = new Exception($"Access denied to Task Scheduler on '{server.Address}'. Check service account permissions.", authEx)
				});
			}
			catch (COMException comEx)
			{
				// The HRESULT is printed as eight hex digits, so an HResult of -1 shows as
				// 0xFFFFFFFF, both in the log and in the entry's message.
				log4net.LogManager.GetLogger(LoggerName).Error(
					$"COM error when connecting to Task Scheduler on server: '{server.Address}'. HRESULT: 0x{comEx.HResult:X8}", comEx);

				result.Add(new WindowsScheduledTask
				{
					Name = "Scheduled Tasks",
					Exception = new Exception($"Network or permission error connecting to Task Scheduler on '{server.Address}'. HRESULT: 0x{comEx.HResult:X8}", comEx)
				});
			}
			catch (Exception ex)
			{
				// Any other failure, including exceptions from the filter code inside the worker,
				// is stored unwrapped as the entry's exception.
				log4net.LogManager.GetLogger(LoggerName).Error(
					$"Cannot retrieve Windows Scheduled Tasks for server with Address: '{server.Address}'", ex);

				result.Add(new WindowsScheduledTask { Name = "Scheduled Tasks", Exception = ex });
			}

			return result;
		}

		/// <summary>
		/// Normalizes server address for TaskService connection
		/// Returns null/empty for local machine to use current context
		/// </summary>
		private static string GetTargetServerAddress(string serverAddress)
		{
			// For example ".", "LOCALHOST" and a blank address all map to null and connect to this
			// machine, while "srv01" is returned unchanged as the remote target.
			if (string.IsNullOrWhiteSpace(serverAddress) || 
				serverAddress.Equals(".", StringComparison.OrdinalIgnoreCase) || 
				serverAddress.Equals("localhost", StringComparison.OrdinalIgnoreCase))
			{
				return null; // Use current machine context
			}
			
			// Return the original address - TaskService will handle name resolution
			return serverAddress;
		}

		/// <summary>
		/// Connects to the Task Scheduler of the target (null for this machine) as the account, or as
		/// the process identity when no account is given. The caller disposes it.
		/// </summary>
		internal static TaskService OpenTaskService(string targetServer, IIS.ServerAccount account)
		{
			// This is the only place in this class that passes explicit credentials; every other
			// connection here uses null user, domain and password.
			return account == null
				? new TaskService(targetServer, null, null, (string)null)
				: new TaskService(targetServer, account.User, account.Domain, account.Password);
		}

		/// <summary>
		/// Collects the included tasks of one folder and, recursively, of its subfolders. An
		/// exception in any step is logged and the tasks collected so far are still returned, so
		/// one unreadable folder does not abort the whole walk.
		/// </summary>
		private static List<WindowsScheduledTask> LoopManaged(TaskFolder rootfolder, string path, GroupConfiguration group)
		{
			var result = new List<WindowsScheduledTask>();

			try
			{
				LogDebug($"Processing folder: '{path}'");

				// Subfolders are handled before the folder's own tasks, so tasks from deeper
				// folders come first in the result list, ahead of the tasks of the folder that
				// contains them.
				ProcessSubFolders(rootfolder, path, group, result);
				ProcessTasksInFolder(rootfolder, path, group, result);

				LogDebug($"Folder '{path}' yielded {result.Count} tasks");
			}
			catch (Exception ex)
			{
				log4net.LogManager.GetLogger(LoggerName).Error($"Error processing task folder '{path}': {ex.Message}", ex);
			}

			return result;
		}

		/// <summary>
		/// For each subfolder the descent decision is made from the path of the parent folder, not
		/// the subfolder's own path, and each accepted subfolder is walked through LoopManaged with
		/// its extended path.
		/// </summary>
		private static void ProcessSubFolders(TaskFolder rootfolder, string path, GroupConfiguration group, List<WindowsScheduledTask> result)
		{
			foreach (var subfolder in rootfolder.SubFolders)
			{
				string subfoldername = subfolder.Name;

				if (ShouldProcessFolder(path, group))
				{
					// The child path is the parent path plus the name plus a backslash, for
					// example "\" + "Microsoft" + "\" gives "\Microsoft\"; paths therefore always
					// start and end with a backslash.
					result.AddRange(LoopManaged(subfolder, path + subfoldername + @"\", group));
				}
			}
		}

		/// <summary>
		/// Decides whether the folders below the given path are walked. Only the path
		/// "\Microsoft\Windows\", as judged by Strings.Compare with true as its third argument, can
		/// be refused; every other path returns true.
		/// </summary>
		private static bool ShouldProcessFolder(string path, GroupConfiguration group)
		{
			// Check if the Microsoft\Windows folder and its subfolders should be included
			// IncludeMicrosoftWindows = true means Microsoft Windows tasks are shown by default
			// IncludeMicrosoftWindows = false means Microsoft Windows tasks are hidden unless explicitly listed
			if (Strings.Compare(path ?? "", @"\Microsoft\Windows\", true))
			{
				// With IncludeMicrosoftWindows off, the subfolders are still walked if any
				// configured specific task name starts with "\Microsoft\Windows\", since such a
				// task may live deeper in that tree; the check is case-sensitive.
				if (!group.WindowsScheduledTaskOptions.IncludeMicrosoftWindows)
				{
					// If Microsoft\Windows should not be included, only process it if it's explicitly listed as a specific task
					return group.WindowsScheduledTaskSpecifics.Any(st => st.Name.StartsWith(@"\Microsoft\Windows\"));
				}
			}

			return true;
		}

		/// <summary>
		/// Adds the tasks of one folder that pass ShouldIncludeTask to the shared result list and
		/// keeps per-folder counters that are used only for the debug summary.
		/// </summary>
		private static void ProcessTasksInFolder(TaskFolder rootfolder, string path, GroupConfiguration group, List<WindowsScheduledTask> result)
		{
			var tasks = rootfolder.Tasks;
			var totalTasksInFolder = tasks.Count;
			var tasksIncluded = 0;
			var tasksFilteredDisabled = 0;
			var tasksFilteredMicrosoft = 0;

			LogDebug($"Examining folder '{path}' - Total tasks in folder: {totalTasksInFolder}");

			foreach (Task task in tasks)
			{
				// These flags repeat the checks in ShouldIncludeTask only so the log can say why a
				// task was dropped; the include decision itself comes from ShouldIncludeTask.
				var isDisabled = !task.Enabled;
				var isMicrosoftWindows = task.Path.StartsWith(@"\Microsoft\Windows\");
				var isSpecificTask = group.WindowsScheduledTaskSpecifics.Any(s => Strings.Compare((task.Path ?? ""), s.Name, true));

				if (!ShouldIncludeTask(task, group))
				{
					// A task that is both disabled and under Microsoft\Windows is counted as
					// disabled only, so the two counters never count the same task twice.
					if (isDisabled && !group.WindowsScheduledTaskOptions.IncludeDisabled && !isSpecificTask)
					{
						tasksFilteredDisabled++;
					}
					else if (isMicrosoftWindows && !group.WindowsScheduledTaskOptions.IncludeMicrosoftWindows && !isSpecificTask)
					{
						tasksFilteredMicrosoft++;
					}

					LogDebug($"Filtered out task: '{task.Path}' (Enabled={task.Enabled}, IsWindowsFolder={isMicrosoftWindows}, IsSpecific={isSpecificTask})");
					continue;
				}
				
				tasksIncluded++;
				result.Add(BuildWindowsScheduledTask(task, path));
			}

			// Empty folders produce no summary line, which keeps the debug log short when walking
			// the many empty folders of a server.
			if (totalTasksInFolder > 0 || tasksIncluded > 0)
			{
				LogDebug($"Folder '{path}' summary: {tasksIncluded}/{totalTasksInFolder} tasks included, {tasksFilteredDisabled} filtered (disabled), {tasksFilteredMicrosoft} filtered (Microsoft\\Windows), Settings: IncludeMicrosoftWindows={group.WindowsScheduledTaskOptions.IncludeMicrosoftWindows}, IncludeDisabled={group.WindowsScheduledTaskOptions.IncludeDisabled}");
			}
		}

		/// <summary>
		/// Applies the group's filters in a fixed order: a task listed among the specific tasks is
		/// always kept, then tasks under Microsoft\Windows are dropped unless included, then
		/// disabled tasks are dropped unless included. A listed task is therefore kept even if it
		/// is disabled or lies under Microsoft\Windows.
		/// </summary>
		private static bool ShouldIncludeTask(Task task, GroupConfiguration group)
		{
			bool includeMicrosoftWindows = group.WindowsScheduledTaskOptions.IncludeMicrosoftWindows;
			bool includeDisabled = group.WindowsScheduledTaskOptions.IncludeDisabled;
			// StartsWith here is case-sensitive, so a path spelled "\microsoft\windows\" does not
			// count as a Microsoft Windows task; the specific-task match below uses
			// Strings.Compare with true instead.
			bool isMicrosoftWindowsTask = task.Path.StartsWith(@"\Microsoft\Windows\");
			bool isSpecificTask = group.WindowsScheduledTaskSpecifics.Any(s => Strings.Compare((task.Path ?? ""), s.Name, true));
			
			// If it's a specific task, always include it
			if (isSpecificTask)
			{
				return true;
			}
			
			// If it's a Microsoft Windows task and we're not including Microsoft Windows tasks, exclude it
			if (isMicrosoftWindowsTask && !includeMicrosoftWindows)
			{
				return false;
			}
			
			// If the task is disabled and we're not including disabled tasks, exclude it
			if (!includeDisabled && !task.Enabled)
			{
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Copies the fields the monitoring needs from a live task object into a plain
		/// WindowsScheduledTask, so the data stays usable after the connection is disposed.
		/// </summary>
		private static WindowsScheduledTask BuildWindowsScheduledTask(Task task, string path)
		{
			var description = GetDescription(task.Xml);

			// Both run times are converted to UTC because EvaluateTaskStatus and
			// EvaluateTaskExecutionTime compare them with UTC values.
			return new WindowsScheduledTask
			{
				Name = task.Name,
				Folder = path,
				Enabled = task.Enabled,
				LastRunTime = task.LastRunTime.ToUniversalTime(),
				LastTaskResult = task.LastTaskResult,
				NextRunTime = task.NextRunTime.ToUniversalTime(),
				State = task.State.ToString(),
				Description = description
			};
		}

		/// <summary>
		/// Returns the Description text from a task's XML definition, or null when the XML can't be
		/// parsed or has no such element.
		/// </summary>
		internal static string GetDescription(string xml)
		{
			try
			{
				var xmlDocument = new XmlDocument();

				xmlDocument.LoadXml(xml);

				// local-name() matches the element names regardless of XML namespace, so the
				// description is found whether or not the task XML declares the Task Scheduler
				// namespace.
				var descriptionNode = xmlDocument.SelectSingleNode(
					"//*[local-name() = 'Task']//*[local-name() = 'RegistrationInfo']//*[local-name() = 'Description']");

				return descriptionNode?.InnerText;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Starts the named task on demand. The connection uses the process identity, and a failed
		/// connection, a missing folder or a missing task throws to the caller; nothing is caught
		/// here.
		/// </summary>
		internal static void RunTask(WindowsServerEntry windowsServer, string taskName)
		{
			using (TaskService tasksrvc = new TaskService(GetTargetServerAddress(windowsServer.Address), null /* user */, null /* domain */, (string)null /* password */))
			{
				if (!tasksrvc.Connected)
				{
					throw new InvalidOperationException($"Cannot connect to TaskService on server '{windowsServer.Address}' for running task '{taskName}'");
				}

				var task = GetTaskOnServer(taskName, tasksrvc);
				
				if (task is null)
				{
					throw new InvalidOperationException($"Scheduled task '{taskName}' not found on server '{windowsServer.Address}'. " +
						"This specific Scheduled Task configuration was not found in the task list for monitoring. It may have been removed from the system. " +
						"If so, please remove it from the global remote configuration");
				}

				// The run is requested within the same connection that found the task, which the
				// using block then disposes.
				task.Run();
			}
		}

		/// <summary>
		/// Sets the named task's Enabled flag to true. Connection, folder and lookup failures throw
		/// to the caller in the same way as in RunTask.
		/// </summary>
		internal static void EnableTask(WindowsServerEntry windowsServer, string taskName)
		{
			using (TaskService tasksrvc = new TaskService(GetTargetServerAddress(windowsServer.Address), null /* user */, null /* domain */, (string)null /* password */))
			{
				if (!tasksrvc.Connected)
				{
					throw new InvalidOperationException($"Cannot connect to TaskService on server '{windowsServer.Address}' for enabling task '{taskName}'");
				}

				var task = GetTaskOnServer(taskName, tasksrvc);
				
				if (task is null)
				{
					throw new InvalidOperationException($"Scheduled task '{taskName}' not found on server '{windowsServer.Address}'. " +
						"This specific Scheduled Task configuration was not found in the task list for monitoring. It may have been removed from the system. " +
						"If so, please remove it from the global remote configuration");
				}

				task.Enabled = true;
			}
		}

		/// <summary>
		/// Sets the named task's Enabled flag to false; this mirrors EnableTask, including its
		/// exceptions.
		/// </summary>
		internal static void DisableTask(WindowsServerEntry windowsServer, string taskName)
		{
			using (TaskService tasksrvc = new TaskService(GetTargetServerAddress(windowsServer.Address), null /* user */, null /* domain */, (string)null /* password */))
			{
				if (!tasksrvc.Connected)
				{
					throw new InvalidOperationException($"Cannot connect to TaskService on server '{windowsServer.Address}' for disabling task '{taskName}'");
				}

				var task = GetTaskOnServer(taskName, tasksrvc);
				
				if (task is null)
				{
					throw new InvalidOperationException($"Scheduled task '{taskName}' not found on server '{windowsServer.Address}'. " +
						"This specific Scheduled Task configuration was not found in the task list for monitoring. It may have been removed from the system. " +
						"If so, please remove it from the global remote configuration");
				}

				task.Enabled = false;
			}
		}

		/// <summary>
		/// Splits a full task path at its last backslash into folder and task name, for example
		/// "\Backups\Nightly" gives folder "\Backups" and name "Nightly". A name without any
		/// backslash makes Substring throw because the index is -1. Returns null when the folder
		/// exists but holds no task with that name.
		/// </summary>
		internal static Task GetTaskOnServer(string taskName, TaskService tasksrvc)
		{
			var index = taskName.LastIndexOf("\\");
			var folderName = taskName.Substring(0, index);
			var folder = tasksrvc.GetFolder(folderName);

			if (folder is null)
			{
				throw new InvalidOperationException($"Cannot locate folder: '{folderName}' for task: '{taskName}'");
			}

			var name = taskName.Substring(index + 1);
			// Task names are compared with ==, so the match is exact and case-sensitive.
			var task = folder.Tasks.FirstOrDefault(t => t.Name == name);

			return task;
		}

		/// <summary>
		/// Returns true when any configured regex matches the task's full name, meaning the task is
		/// left out of the resources. A blank name, a null list or an empty list matches nothing.
		/// </summary>
		private static bool IsWindowsScheduledTaskFiltered(List<WindowsScheduledTaskFilter> filters, string name)
		{
			if (string.IsNullOrEmpty(name) || filters == null || filters.Count == 0) return false;
			try
			{
				// Regex.IsMatch is unanchored, so a filter "Nightly" also matches
				// "\Backups\NightlyCleanup". An invalid pattern reached before any match ends the
				// whole check with false.
				return filters.Any(f => !string.IsNullOrEmpty(f.Filter) && Regex.IsMatch(name, f.Filter));
			}
			catch (ArgumentException argEx)
			{
				log4net.LogManager.GetLogger(LoggerName).Error("Invalid regex pattern in WindowsScheduledTaskFilter: " + argEx.Message, argEx);
				return false;
			}
			catch (RegexMatchTimeoutException timeoutEx)
			{
				log4net.LogManager.GetLogger(LoggerName).Error("Regex match timeout in WindowsScheduledTaskFilter for task '" + name + "': " + timeoutEx.Message, timeoutEx);
				return false;
			}
		}

		/// <summary>
		/// Turns a configured exit code into an int. With a "0x" or "&amp;H" prefix the prefix is
		/// removed and the rest is read as hex only, so "0x10" gives 16. Without a prefix the text
		/// is tried as a decimal int first and then as hex, so "10" gives 10 and "FF" gives 255.
		/// Text that fits neither throws.
		/// </summary>
		public static int ParseExitCode(string exitCodeValue)
		{
			// Assume in Hexadecimal format if prefixed with 0x
			var parseAsHex = true;

			// When the prefix is found, the decimal attempt below is skipped, so "0x10" can't be
			// read as ten.
			if (exitCodeValue.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase) || exitCodeValue.StartsWith("&H", StringComparison.CurrentCultureIgnoreCase))
			{
				exitCodeValue = exitCodeValue.Substring(2);
				parseAsHex = false;
			}

			// Parse as Default (Signed int)
			if (parseAsHex && int.TryParse(exitCodeValue, out var exitCode))
				return exitCode;

			// Parse as Hexadecimal
			if (int.TryParse(exitCodeValue, System.Globalization.NumberStyles.HexNumber, CultureInfo.CurrentCulture, out exitCode))
				return exitCode;

			// Nothing in EvaluateExpectedExitCode catches this, so an unreadable configured value
			// escapes from ConvertToResources.
			throw new InvalidOperationException($"Cannot parse ExitCode value: '{exitCodeValue}'");
		}

		/// <summary>
		/// Maps the server's collected tasks to monitoring resources. Normal tasks are filtered,
		/// rated and added; exception entries become Unknown resources with the error text; and
		/// each configured specific task missing from the result is added as an Unknown resource.
		/// The generalError flag is applied to every resource built from a collected task.
		/// </summary>
		public static IList<Resource> ConvertToResources(GroupConfiguration group, WindowsServerEntry windowsServer, bool generalError)
		{
			var resources = new List<Resource>();

			foreach (var scheduledTask in windowsServer.WindowsScheduledTasks)
			{
				if (!scheduledTask.HasException)
				{
					// Folder plus Name rebuilds the full path, for example "\Backups\" + "Nightly"
					// gives "\Backups\Nightly"; this string is what the filters, the specific-task
					// settings and the resource name all refer to.
					var name = scheduledTask.Folder + scheduledTask.Name;

					if (IsWindowsScheduledTaskFiltered(group.WindowsScheduledTaskFilters, name))
					{
						continue;
					}

					var resource = CreateTaskResource(windowsServer, scheduledTask, name);
					EvaluateTaskStatus(resource, group, scheduledTask);
					// The generalError flag is applied after the status is rated, through
					// PerformanceHelper, for both normal and exception resources.
					PerformanceHelper.SetGeneralError(generalError, resource);
					resources.Add(resource);
				}
				else
				{
					// Exception entries skip the filters and the status rating, since they carry
					// no run data.
					var resource = CreateExceptionTaskResource(windowsServer, scheduledTask);
					PerformanceHelper.SetGeneralError(generalError, resource);
					resources.Add(resource);
				}
			}

			// A specific task counts as found when any resource name matches it through
			// Strings.Compare with true; each one that isn't found becomes an Unknown resource
			// named after the configured task path.
			var notFoundResources = group.WindowsScheduledTaskSpecifics
				.Where(specificScheduledTask => !resources.Any(r => Strings.Compare(r.Name, specificScheduledTask.Name, true)))
				.Select(specificScheduledTask => new Resource
				{
					ApplicationId = windowsServer.ApplicationId, 
					CategoryId = WindowsServerCategories.WindowsScheduledTask, 
					Name = specificScheduledTask.Name, 
					StatusCode = ResourceStatusCode.Unknown, 
					LogText = "This specific Scheduled Task configuration was not found in the task list for monitoring. It may have been removed from the system. If so, please remove it from the global remote configuration."
				});

			resources.AddRange(notFoundResources);

			return resources;
		}

		/// <summary>
		/// Every task resource starts as Success with a log text of "Enabled. " or "Disabled. ";
		/// the Evaluate methods then change the status and append their reason to that text.
		/// </summary>
		private static Resource CreateTaskResource(WindowsServerEntry windowsServer, WindowsScheduledTask scheduledTask, string name)
		{
			var resource = new Resource
			{
				ApplicationId = windowsServer.ApplicationId,
				CategoryId = WindowsServerCategories.WindowsScheduledTask,
				Name = name,
				Description = scheduledTask.Description + "\r\n" + (scheduledTask.Enabled ? EnabledText : DisabledText) + ", Folder: '" + scheduledTask.Folder + "'",
				StatusCode = ResourceStatusCode.Success,
				LogText = (scheduledTask.Enabled ? EnabledText : DisabledText) + ". "
			};

			return resource;
		}

		/// <summary>
		/// Unknown status marks that no data could be read; the message of the stored exception
		/// becomes the log text.
		/// </summary>
		private static Resource CreateExceptionTaskResource(WindowsServerEntry windowsServer, WindowsScheduledTask scheduledTask)
		{
			return new Resource
			{
				ApplicationId = windowsServer.ApplicationId,
				CategoryId = WindowsServerCategories.WindowsScheduledTask,
				Name = scheduledTask.Name,
				Description = scheduledTask.Description + "\r\n" + (scheduledTask.Enabled ? EnabledText : DisabledText) + ", Folder: '" + scheduledTask.Folder + "'",
				StatusCode = ResourceStatusCode.Unknown,
				LogText = "Cannot retrieve scheduled task. Exception: " + scheduledTask.Exception.Message
			};
		}

		/// <summary>
		/// Rates a task resource. A disabled task is an Error unless its specific entry sets
		/// AllowDisabled; a task whose last run is before the year 2000 in UTC is a Warning for
		/// never having run; any other task goes on to the run-time and exit-code checks.
		/// </summary>
		private static void EvaluateTaskStatus(Resource resource, GroupConfiguration group, WindowsScheduledTask scheduledTask)
		{
			bool disabledError = !scheduledTask.Enabled;
			var specific = group.WindowsScheduledTaskSpecifics.FirstOrDefault(s => Strings.Compare((s.Name), resource.Name));
			
			// AllowDisabled only clears the disabled error; such a task still goes through the
			// never-run, run-time and exit-code checks below.
			if (specific is { AllowDisabled: true } && !scheduledTask.Enabled)
			{
				disabledError = false;
			}

			if (disabledError)
			{
				resource.StatusCode = ResourceStatusCode.Error;
				return;
			}

			// A last run time before this cut-off is read as "never run", and the run-time and
			// exit-code checks are skipped.
			if (scheduledTask.LastRunTime < new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc))
			{
				resource.StatusCode = ResourceStatusCode.Warning;
				resource.LogText += "Scheduled Task has never run";
				return;
			}

			EvaluateTaskExecutionTime(resource, group, scheduledTask, specific);
		}

		/// <summary>
		/// Compares the last run with the error and warning windows, taking them from the task's
		/// specific entry when there is one and otherwise from the group options. For example, with
		/// an error window of one day and a warning window of twelve hours, a last run eighteen
		/// hours ago gives Warning and one thirty hours ago gives Error.
		/// </summary>
		private static void EvaluateTaskExecutionTime(Resource resource, GroupConfiguration group, WindowsScheduledTask scheduledTask, WindowsScheduledTaskSpecific specific)
		{
			ITime effectiveGroup = group.WindowsScheduledTaskOptions;

			if (specific != null)
			{
				effectiveGroup = specific;
			}
			
			// The error window is checked first, so when a run is older than both windows only the
			// Error text is appended.
			if (scheduledTask.LastRunTime < DateTime.UtcNow.Subtract(effectiveGroup.ErrorTimeSpan))
			{
				resource.StatusCode = ResourceStatusCode.Error;
				resource.LogText += "Scheduled Task has not run within the defined error time of " + TimeSpans.ToReadableString(effectiveGroup.ErrorTimeSpan);
			}
			else if (scheduledTask.LastRunTime < DateTime.UtcNow.Subtract(effectiveGroup.WarningTimeSpan))
			{
				resource.StatusCode = ResourceStatusCode.Warning;
				resource.LogText += "Scheduled Task has not run within the defined warning time of " + TimeSpans.ToReadableString(effectiveGroup.WarningTimeSpan);
			}

			// The exit code is rated after the run-time check and can raise the status to Error or
			// set Warning, replacing what the time check set.
			EvaluateExitCode(resource, scheduledTask, specific);
		}

		/// <summary>
		/// Stores the last result as the resource's error code, then rates it with the default code
		/// list when the task has no specific entry or no expected codes, and against the
		/// configured expected codes otherwise.
		/// </summary>
		private static void EvaluateExitCode(Resource resource, WindowsScheduledTask scheduledTask, WindowsScheduledTaskSpecific specific)
		{
			resource.ErrorCode = scheduledTask.LastTaskResult;
			
			// Default mode: use standard Task Scheduler exit code interpretation
			if (specific == null || specific.ExpectedExitCodes == null || specific.ExpectedExitCodes.Count == 0)
			{
				EvaluateDefaultExitCode(resource, scheduledTask);
				return;
			}

			// Configuration mode: validate against expected exit codes
			EvaluateExpectedExitCode(resource, scheduledTask, specific);
		}

		/// <summary>
		/// Leaves the status unchanged for a result in the accepted list. A result of 1 gives
		/// Warning unless the status is already Error or higher, where it is accepted. Any other
		/// result gives Error. Status levels are compared by the order of the ResourceStatusCode
		/// values.
		/// </summary>
		private static void EvaluateDefaultExitCode(Resource resource, WindowsScheduledTask scheduledTask)
		{
			var lastTaskResult = scheduledTask.LastTaskResult;
			
			var acceptableSuccessCodes = new[] { 0, 267009, -2147479295, -2147023840 };
			// A result of 1 only counts as acceptable when the resource is already at Error or
			// above, so it never lowers a status that is already an error.
			bool isAcceptable = acceptableSuccessCodes.Contains(lastTaskResult) || (lastTaskResult == 1 && resource.StatusCode >= ResourceStatusCode.Error);
			
			// Special case: warning condition for result code 1
			bool isWarning = lastTaskResult == 1 && resource.StatusCode < ResourceStatusCode.Error;
			
			// Both outcomes append the code in hex, so a result of 255 adds "Exit code: 0xFF" to
			// the log text.
			if (!isAcceptable && !isWarning)
			{
				resource.LogText += $"Exit code: 0x{scheduledTask.LastTaskResult:X}";
				resource.StatusCode = ResourceStatusCode.Error;
			}
			else if (isWarning)
			{
				resource.StatusCode = ResourceStatusCode.Warning;
				resource.LogText += $"Exit code: 0x{scheduledTask.LastTaskResult:X}";
			}
		}

		/// <summary>
		/// Sets Error when the last result equals none of the configured expected codes; a matching
		/// result leaves the status as set by the earlier checks.
		/// </summary>
		private static void EvaluateExpectedExitCode(Resource resource, WindowsScheduledTask scheduledTask, WindowsScheduledTaskSpecific specific)
		{
			// Each configured value is parsed with ParseExitCode on every call, so "0x1" and "1"
			// both match a last result of 1.
			var exitCodeIsNotAllowed = !specific.ExpectedExitCodes.Select(exitCode => exitCode.Value).Any(exitCodeValue => ParseExitCode(exitCodeValue) == scheduledTask.LastTaskResult);

			if (exitCodeIsNotAllowed)
			{
				resource.LogText += $"Exit code: 0x{scheduledTask.LastTaskResult:X} was not expected";
				resource.StatusCode = ResourceStatusCode.Error;
			}
		}

		/// <summary>
		/// Builds the seven actions offered for a scheduled task resource. Each has a fixed GUID as
		/// its identity and its own name, and all of them share the same defaultFields list
		/// instance.
		/// </summary>
		internal static List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action> GetActions(List<Field> defaultFields)
		{
			var actions = new List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action>
			{
				new() { ActionId = new Guid("9AB88016-096C-41C0-976E-C9538E5050B0"), Name = "WindowsScheduledTask_Enable", DisplayName = "Enable", Description = "Enable the Windows Scheduled Task", Method = "POST", Fields = defaultFields },
				new() { ActionId = new Guid("A739624D-7AFA-474E-A9FF-92043D68A27E"), Name = "WindowsScheduledTask_Disable", DisplayName = "Disable", Description = "Disable the Windows Scheduled Task", Method = "POST", Fields = defaultFields },
				new() { ActionId = new Guid("DCF59A8D-65E1-4AC9-9DF4-2F04D433DBEF"), Name = "WindowsScheduledTask_Run", DisplayName = "Run", Description = "Run the Windows Scheduled Task on demand", Method = "POST", Fields = defaultFields },
				new() { ActionId = new Guid("A8C85604-7316-4822-9838-8A87CFB119E2"), Name = "Details", DisplayName = "Details", Description = "Show details for the Windows Scheduled Task", Method = "GET", Fields = defaultFields },
				new() { ActionId = new Guid("0631BCF8-E34F-417D-980B-6BA699FDAB86"), Name = "Edit", DisplayName = "Edit thresholds", Description = "Manage monitoring thresholds for the selected Windows Scheduled Task", Method = "GET", Fields = defaultFields },
				new() { ActionId = new Guid("EDE8B106-AC22-41B1-9A06-88C1F469C904"), Name = "WindowsScheduledTask_Clear", DisplayName = "Clear", Description = "Ignore history for this Windows Scheduled Task before now", Method = "POST", Fields = defaultFields },
				new() { ActionId = new Guid("8E0A9CBA-73C9-4BC8-8249-486459110C36"), Name = "WindowsScheduledTask_ViewHistory", DisplayName = "View history", Description = "View history for the selected Windows Scheduled Task", Method = "GET", Fields = defaultFields }
			};

			return actions;
		}

		/// <summary>
		/// Holds the history filter as the user entered it: text fields stay raw strings and are
		/// parsed later by PrepareFilterState.
		/// </summary>
		internal sealed class WindowsScheduledTaskHistoryFilterOptions
		{
			public string LogText { get; set; }

			public string ProviderName { get; set; }
			
			public string EventId { get; set; }

			public string DateTimeFrom { get; set; }
			
			public string DateTimeTo { get; set; }

			/// <summary>
			/// All four level flags default to true, so a new or default filter shows events of
			/// every level.
			/// </summary>
			public bool LevelInformation { get; set; } = true;

			public bool LevelWarning { get; set; } = true;

			public bool LevelError { get; set; } = true;

			public bool LevelCritical { get; set; } = true;

			/// <summary>
			/// PrepareFilterState uses this when no filter options are given, so the default filter
			/// is always all levels with no text, provider or event ID filter.
			/// </summary>
			public static WindowsScheduledTaskHistoryFilterOptions CreateDefaults()
			{
				return new WindowsScheduledTaskHistoryFilterOptions();
			}
		}

		/// <summary>
		/// The parsed form of the filter options that the query uses: blank texts become null,
		/// dates become UTC values with defaults filled in, and the event ID is stored as a number.
		/// </summary>
		private sealed class ScheduledTaskHistoryFilterState
		{
			public WindowsScheduledTaskHistoryFilterOptions Options { get; set; }

			public string LogText { get; set; }

			public string ProviderName { get; set; }

			/// <summary>
			/// Tells a parsed event ID apart from a missing or non-numeric one; only when it is
			/// true is the event ID compared or echoed back.
			/// </summary>
			public bool HasEventId { get; set; }

			public int EventId { get; set; }

			public string RawEventId { get; set; }

			public DateTime? FromDate { get; set; }

			public DateTime? ToDate { get; set; }
		}

		/// <summary>
		/// Gathers one history query: the number of matching records, the records on the requested
		/// page, and the oldest and newest times seen among the task's events.
		/// </summary>
		private sealed class ScheduledTaskHistoryQueryResult
		{
			/// <summary>
			/// These are fields rather than properties because TryMatchEvent passes the two dates
			/// by ref, which C# allows only for fields and variables.
			/// </summary>
			public int TotalMatches;
			public List<object> Events { get; private set; } = new List<object>();
			public DateTime? EarliestEvent = null;
			public DateTime? LatestEvent = null;
		}

		/// <summary>
		/// The caller's history settings: the filter options, the look-back time shown in the view
		/// and the time before which history was cleared, given as text.
		/// </summary>
		internal sealed class ScheduledTaskHistoryContext
		{
			public WindowsScheduledTaskHistoryFilterOptions FilterOptions { get; set; }
			public TimeSpan MaxLookBackTime { get; set; }
			public string ClearDateTimeUtc { get; set; }
		}

		/// <summary>
		/// A display model of one task's definition, built by BuildScheduledTaskDetails; most
		/// values are preformatted strings, and missing values are null or a label such as "Not
		/// specified".
		/// </summary>
		internal sealed class ScheduledTaskDetails
		{
			public ScheduledTaskGeneralInfo General { get; set; }
			public List<ScheduledTaskTriggerInfo> Triggers { get; set; }
			public List<ScheduledTaskActionInfo> Actions { get; set; }
			public ScheduledTaskConditionsInfo Conditions { get; set; }
			public ScheduledTaskSettingsInfo Settings { get; set; }
		}

		/// <summary>
		/// Every member is text so the view can show it directly; dates use the "u" UTC format and
		/// yes/no values read "Yes" or "No".
		/// </summary>
		internal sealed class ScheduledTaskGeneralInfo
		{
			public string Name { get; set; }
			public string Path { get; set; }
			public string Description { get; set; }
			public string Author { get; set; }
			public string Documentation { get; set; }
			public string Source { get; set; }
			public string Uri { get; set; }
			public string RegistrationDate { get; set; }
			public string Version { get; set; }
			public string RunAsAccount { get; set; }
			public string LogonType { get; set; }
			public string RunLevel { get; set; }
			public string RunWithHighestPrivileges { get; set; }
			public string State { get; set; }
			public string Enabled { get; set; }
			public string Hidden { get; set; }
			public string LastRunTime { get; set; }
			public string NextRunTime { get; set; }
			public string LastTaskResultCode { get; set; }
			public string LastTaskResultDescription { get; set; }
		}

		/// <summary>
		/// One trigger as shown in the details view; Details is the trigger's own text, and
		/// AdditionalDetails joins the type-specific extras with " • ".
		/// </summary>
		internal sealed class ScheduledTaskTriggerInfo
		{
			public string Type { get; set; }
			public string Details { get; set; }
			public string Status { get; set; }
			public bool IsEnabled { get; set; }
			public string StartBoundary { get; set; }
			public string EndBoundary { get; set; }
			public string Repetition { get; set; }
			public string AdditionalDetails { get; set; }
		}

		/// <summary>
		/// One action as shown in the details view; Path, Arguments and WorkingDirectory are only
		/// filled for program-start actions, and Extra for COM, e-mail and message actions.
		/// </summary>
		internal sealed class ScheduledTaskActionInfo
		{
			public string Type { get; set; }
			public string Details { get; set; }
			public string Path { get; set; }
			public string Arguments { get; set; }
			public string WorkingDirectory { get; set; }
			public string Extra { get; set; }
		}

		internal sealed class ScheduledTaskConditionsInfo
		{
			public List<ScheduledTaskKeyValue> Items { get; set; }
		}

		internal sealed class ScheduledTaskSettingsInfo
		{
			public List<ScheduledTaskKeyValue> Items { get; set; }
		}

		/// <summary>
		/// A labelled row for the conditions and settings lists; no code in this class sets Hint.
		/// </summary>
		internal sealed class ScheduledTaskKeyValue
		{
			public string Label { get; set; }
			public string Value { get; set; }
			public string Hint { get; set; }
		}

		/// <summary>
		/// Returns one page of a task's event history as an anonymous view object, together with
		/// pagination, the effective filters, the task's description and the history settings.
		/// Event log failures leave the event list empty and the total at zero instead of throwing.
		/// </summary>
		internal static object ActionViewHistory(string taskName, string address, int page, int numberOfItems, string categoryName, ScheduledTaskHistoryContext historyContext)
		{
			// The culture value returned here is written back to the thread in the finally block,
			// so whatever culture the history reading runs under is undone when this method exits.
			var currentCulture = StartFormatDescriptionBugFix();

			try
			{
				var filterOptions = historyContext?.FilterOptions;
				// A missing or non-positive look-back becomes seven days; the value is only echoed
				// in the Filters and History parts of the view.
				var maxLookBackTime = NormalizeLookBackTime(historyContext?.MaxLookBackTime ?? TimeSpan.Zero);
				var clearDateTimeUtc = TryParseClearDateTimeUtc(historyContext?.ClearDateTimeUtc);
				// Without a date filter the range is today's UTC day: from midnight to 23:59:59,
				// so a call at 15:40 UTC shows that day's events up to one second before the next
				// midnight.
				var defaultFrom = DetermineDefaultFrom();
				var defaultTo = DateTime.SpecifyKind(DateTime.UtcNow.Date.AddDays(1).AddSeconds(-1), DateTimeKind.Utc);

				var filterState = PrepareFilterState(filterOptions, defaultFrom, defaultTo);

				// The query reads the log once, both to count all matches for the pagination and
				// to keep the records of the requested page.
				var queryResult = QueryScheduledTaskEvents(taskName, address, page, numberOfItems, filterState);

				var pagination = new PaginationViewModel
				{
					NumberOfItems = numberOfItems,
					Page = page,
					TotalNumberOfItemsAvailable = queryResult.TotalMatches
				};
				// The page list is built from the total match count, so it reflects the filters
				// applied during the read.
				pagination.Pages = pagination.GeneratePages();

				// The range reported back to the view is resolved after the query; the query
				// itself used the dates in filterState as they were.
				ResolveDateRange(filterState, out var resolvedFromDate, out var resolvedToDate);

				var filtersPayload = BuildFiltersPayload(filterState, resolvedFromDate, resolvedToDate, maxLookBackTime);

				// GetDescriptionForScheduledTask opens a separate Task Scheduler connection; if it
				// fails, the view gets a generic description text rather than an error.
				var viewData = new
				{
					TaskName = taskName,
					TaskDescription = GetDescriptionForScheduledTask(taskName, address),
					Address = address,
					Category = categoryName,
					Pagination = pagination,
					Events = queryResult.Events,
					Filters = filtersPayload,
					History = new
					{
						ClearedBeforeDateTimeUtc = clearDateTimeUtc.HasValue ? clearDateTimeUtc.Value.ToString("u", CultureInfo.InvariantCulture) : string.Empty,
						ClearedBeforeDateTimeLocal = clearDateTimeUtc.HasValue ? clearDateTimeUtc.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : string.Empty,
						MaxLookBackTime = maxLookBackTime.ToString()
					}
				};

				return viewData;
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = currentCulture;
			}
		}
    
    /// <summary>
    /// For example TimeSpan.Zero or a negative span returns seven days, while two days is returned
    /// unchanged.
    /// </summary>
    private static TimeSpan NormalizeLookBackTime(TimeSpan maxLookBackTime)
		{
			return maxLookBackTime <= TimeSpan.Zero ? TimeSpan.FromDays(7) : maxLookBackTime;
		}

		/// <summary>
		/// Reads the clear time as an ISO-style text and returns it as a UTC DateTime; blank or
		/// unreadable text gives null, which shows as an empty string in the view.
		/// </summary>
		private static DateTime? TryParseClearDateTimeUtc(string clearDateTimeUtc)
		{
			if (string.IsNullOrWhiteSpace(clearDateTimeUtc))
				return null;

			if (DateTimeOffset.TryParse(clearDateTimeUtc, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var parsed))
				return parsed.UtcDateTime;

			return null;
		}

		/// <summary>
		/// Returns midnight of the current UTC day with its Kind set to Utc, so it can be compared
		/// with event times converted to UTC.
		/// </summary>
		private static DateTime? DetermineDefaultFrom()
		{
			var currentUtcDate = DateTime.UtcNow.Date;
			return DateTime.SpecifyKind(currentUtcDate, DateTimeKind.Utc);
		}

		/// <summary>
		/// Turns the raw options into the filter state: blank texts become null, dates are parsed,
		/// and a numeric event ID sets HasEventId. A date that is missing or unreadable falls back
		/// to the given default, so both dates end up set when defaults are passed.
		/// </summary>
		private static ScheduledTaskHistoryFilterState PrepareFilterState(WindowsScheduledTaskHistoryFilterOptions filterOptions, DateTime? defaultFrom, DateTime? defaultTo)
		{
			var options = filterOptions ?? WindowsScheduledTaskHistoryFilterOptions.CreateDefaults();

			var state = new ScheduledTaskHistoryFilterState
			{
				Options = options,
				LogText = string.IsNullOrWhiteSpace(options.LogText) ? null : options.LogText,
				ProviderName = string.IsNullOrWhiteSpace(options.ProviderName) ? null : options.ProviderName,
				RawEventId = options.EventId,
				FromDate = TryParseFilterDateTime(options.DateTimeFrom),
				ToDate = TryParseFilterDateTime(options.DateTimeTo)
			};

			// A non-numeric event ID such as "abc" is dropped: HasEventId stays false, so no event
			// ID filter is applied and an empty ID is echoed back.
			if (!string.IsNullOrWhiteSpace(options.EventId) && int.TryParse(options.EventId, out var parsedEventId))
			{
				state.HasEventId = true;
				state.EventId = parsedEventId;
			}

			if (!state.FromDate.HasValue)
				state.FromDate = defaultFrom;

			if (!state.ToDate.HasValue)
				state.ToDate = defaultTo;

			return state;
		}

		/// <summary>
		/// Reads the TaskScheduler Operational log on the given address, newest record first, and
		/// counts each record that passes TryMatchEvent. Only records whose 1-based match number
		/// falls on the requested page are turned into view data. A read error is logged and
		/// whatever was gathered before it is returned.
		/// </summary>
		private static ScheduledTaskHistoryQueryResult QueryScheduledTaskEvents(string taskName, string address, int page, int numberOfItems, ScheduledTaskHistoryFilterState filterState)
		{
			var queryResult = new ScheduledTaskHistoryQueryResult();

			try
			{
				// The session is opened against the given address, so the log is read from that
				// server; the address is not normalized here the way Task Scheduler connections
				// normalize theirs.
				using (var eventLogSession = new EventLogSession(address))
				{
					// The XPath "*[System/Level>0]" leaves level-0 records out at the source, so
					// the level filter below only receives levels 1 and higher.
					var eventsQuery = new EventLogQuery("Microsoft-Windows-TaskScheduler/Operational", PathType.LogName, "*[System/Level>0]")
					{
						Session = eventLogSession,
						ReverseDirection = true  // Process newest first
					};

					using (var eventsLogReader = new EventLogReader(eventsQuery))
					{
						// The loop reads until ReadEvent returns null, that is, the whole log,
						// because the total match count for the pagination needs every matching
						// record.
						while (true)
						{
							using (var eventInstance = eventsLogReader.ReadEvent())
							{
								if (eventInstance == null)
									break;

								// TryMatchEvent may already have formatted the message for the
								// text filter; it is passed on so it isn't formatted again.
								if (!TryMatchEvent(eventInstance, taskName, filterState, queryResult, out var precomputedMessage))
									continue;

								queryResult.TotalMatches++;

								// Records outside the page are still counted above, so
								// TotalMatches stays correct for every page.
								if (!IsEventInPageRange(queryResult.TotalMatches, page, numberOfItems))
									continue;

								// Pass the already-computed message to avoid a redundant FormatDescription() call
								if (precomputedMessage == null)
									precomputedMessage = GetEventMessage(eventInstance);

								queryResult.Events.Add(BuildEventData(eventInstance, precomputedMessage));
							}
						}
					}
				}
			}
			catch (EventLogException eventLogEx)
			{
				// Any of these three failures ends the read; the matches and events counted so far
				// stay in the result.
				LogManager.GetLogger(LoggerName).Error(
					$"Cannot access Event Log 'Microsoft-Windows-TaskScheduler/Operational' on server '{address}'. " +
					$"The Event Log may not exist, be inaccessible, or remote event log access may not be enabled. " +
					$"Error: {eventLogEx.Message}",
					eventLogEx);
			}
			catch (UnauthorizedAccessException authEx)
			{
				LogManager.GetLogger(LoggerName).Error(
					$"Access denied when reading Event Log on server '{address}'. " +
					$"Check that the service account has Event Log Readers permissions.",
					authEx);
			}
			catch (Exception ex)
			{
				LogManager.GetLogger(LoggerName).Error($"Error reading scheduled task event log history from server '{address}'", ex);
			}

			return queryResult;
		}

		/// <summary>
		/// Fills any missing bound: a missing end becomes now in UTC, and a missing start, or a
		/// start later than the end, becomes seven days before the end.
		/// </summary>
		private static void ResolveDateRange(ScheduledTaskHistoryFilterState filterState, out DateTime? resolvedFromDate, out DateTime? resolvedToDate)
		{
			resolvedFromDate = filterState.FromDate;
			resolvedToDate = filterState.ToDate;

			if (!resolvedToDate.HasValue)
				resolvedToDate = DateTime.UtcNow;

			if (!resolvedFromDate.HasValue || resolvedFromDate > resolvedToDate)
				resolvedFromDate = resolvedToDate.Value.AddDays(-7);
		}

		private static object BuildFiltersPayload(ScheduledTaskHistoryFilterState filterState, DateTime? resolvedFromDate, DateTime? resolvedToDate, TimeSpan maxLookBackTime)
		{
			// Returns the filter values that the view echoes back; dates use the round-trip "o"
			// format, and the event ID is shown only when it was parsed as a number.
			return new
			{
				LogText = filterState.LogText ?? string.Empty,
				ProviderName = filterState.ProviderName ?? string.Empty,
				EventId = filterState.HasEventId ? filterState.RawEventId : string.Empty,
				DateTimeFrom = resolvedFromDate.HasValue ? resolvedFromDate.Value.ToString("o") : string.Empty,
				DateTimeTo = resolvedToDate.HasValue ? resolvedToDate.Value.ToString("o") : string.Empty,
				LevelInformation = filterState.Options.LevelInformation,
				LevelWarning = filterState.Options.LevelWarning,
				LevelError = filterState.Options.LevelError,
				LevelCritical = filterState.Options.LevelCritical,
				MaxLookBackTime = maxLookBackTime.ToString()
			};
		}

		/// <summary>
		/// Checks one record in order: it must mention the task, then pass the level, date, event
		/// ID, provider and text filters. The message is only formatted when a text filter is set
		/// and is returned through the out parameter for reuse.
		/// </summary>
		private static bool TryMatchEvent(EventRecord eventInstance, string taskName, ScheduledTaskHistoryFilterState filterState, ScheduledTaskHistoryQueryResult queryResult, out string message)
		{
			message = null;

			if (!IsEventMatchingTask(eventInstance, taskName))
				return false;

			// The oldest and newest times are updated for every record of the task before the
			// other filters, so they cover the task's history in the log and not only the filtered
			// matches.
			UpdateEventDateRange(eventInstance, ref queryResult.EarliestEvent, ref queryResult.LatestEvent);

			if (!IsLevelSelected(eventInstance.Level, filterState.Options))
				return false;

			if (!IsWithinDateRange(eventInstance.TimeCreated, filterState.FromDate, filterState.ToDate))
				return false;

			if (filterState.HasEventId && eventInstance.Id != filterState.EventId)
				return false;

			if (!MatchesProviderFilter(eventInstance.ProviderName, filterState.ProviderName))
				return false;

			// The text filter runs last because formatting the message is the costliest step; it
			// is a case-insensitive substring search, and a record with no message text fails it.
			if (!string.IsNullOrEmpty(filterState.LogText))
			{
				message = GetEventMessage(eventInstance);
				if (string.IsNullOrEmpty(message))
					return false;

				if (message.IndexOf(filterState.LogText, StringComparison.OrdinalIgnoreCase) < 0)
					return false;
			}

			return true;
		}

		/// <summary>
		/// Parses a filter date as an ISO-style text into a UTC DateTime; blank or unreadable text
		/// gives null so the caller's default applies.
		/// </summary>
		private static DateTime? TryParseFilterDateTime(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
				return null;

			if (DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var parsed))
				return parsed.UtcDateTime;

			return null;
		}

		/// <summary>
		/// Widens the earliest and latest bounds by one record's creation time in UTC; a record
		/// without a creation time leaves both bounds unchanged.
		/// </summary>
		private static void UpdateEventDateRange(EventRecord eventInstance, ref DateTime? earliest, ref DateTime? latest)
		{
			if (!eventInstance.TimeCreated.HasValue)
				return;

			var timestamp = eventInstance.TimeCreated.Value.ToUniversalTime();

			if (!earliest.HasValue || timestamp < earliest.Value)
				earliest = timestamp;

			if (!latest.HasValue || timestamp > latest.Value)
				latest = timestamp;
		}

		/// <summary>
		/// Maps an event level to its filter flag: 0 and 4 to Information, 3 to Warning, 2 to Error
		/// and 1 to Critical. Any other level, or a record without a level, is always shown.
		/// </summary>
		private static bool IsLevelSelected(byte? eventLevel, WindowsScheduledTaskHistoryFilterOptions filterOptions)
		{
			var includeInformation = filterOptions.LevelInformation;
			var includeWarning = filterOptions.LevelWarning;
			var includeError = filterOptions.LevelError;
			var includeCritical = filterOptions.LevelCritical;

			// All four flags off is treated like all four on, so unticking every level never hides
			// every record.
			if (!includeInformation && !includeWarning && !includeError && !includeCritical)
				return true;

			if (!eventLevel.HasValue)
				return true;

			switch (eventLevel.Value)
			{
				case 0:
				case 4: // Verbose treated as Information
					return includeInformation;
				case 3:
					return includeWarning;
				case 2:
					return includeError;
				case 1:
					return includeCritical;
				default:
					return true;
			}
		}

		/// <summary>
		/// Keeps a record whose UTC creation time lies within the bounds, both ends included; a
		/// record without a creation time is always excluded, and a missing bound doesn't limit
		/// that side.
		/// </summary>
		private static bool IsWithinDateRange(DateTime? eventDateTime, DateTime? fromDateTime, DateTime? toDateTime)
		{
			if (!eventDateTime.HasValue)
				return false;

			var eventTimeUtc = eventDateTime.Value.ToUniversalTime();

			if (fromDateTime.HasValue && eventTimeUtc < fromDateTime.Value)
				return false;

			if (toDateTime.HasValue && eventTimeUtc > toDateTime.Value)
				return false;

			return true;
		}

		/// <summary>
		/// A case-insensitive substring test, so a filter "taskscheduler" matches a provider name
		/// containing "TaskScheduler"; no filter matches every record, and a record with no
		/// provider fails any filter.
		/// </summary>
		private static bool MatchesProviderFilter(string providerName, string filter)
		{
			if (string.IsNullOrEmpty(filter))
				return true;

			if (string.IsNullOrEmpty(providerName))
				return false;

			return providerName.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		/// <summary>
		/// A record belongs to the task when any of its property values equals the task path
		/// exactly; the comparison is case-sensitive, and a null task name is compared as an empty
		/// string.
		/// </summary>
		private static bool IsEventMatchingTask(EventRecord eventInstance, string taskName)
		{
			return eventInstance.Properties.Select(p => p.Value).Contains(taskName ?? "");
		}

		/// <summary>
		/// Tests a 1-based match number against a page. With 10 items per page, page 1 keeps
		/// matches 1 to 10 and page 3 keeps 21 to 30.
		/// </summary>
		private static bool IsEventInPageRange(int currentIndex, int page, int numberOfItems)
		{
			if (page > 1 && currentIndex <= (page - 1) * numberOfItems)
				return false;

			if (currentIndex > page * numberOfItems)
				return false;

			return true;
		}

		/// <summary>
		/// Builds the view data of one record. The precomputed message is used when given, the
		/// event XML is pretty-printed, and a record without a user reads "N/A".
		/// </summary>
		private static object BuildEventData(EventRecord eventInstance, string precomputedMessage = null)
		{
			var (iconClass, levelName) = GetEventLevelIconAndName(eventInstance.Level);
			var message = precomputedMessage ?? GetEventMessage(eventInstance);
			var category = GetEventCategory(eventInstance);

			return new
			{
				EventLevelName = levelName,
				EventLevelIcon = iconClass,
				EventDateTime = eventInstance.TimeCreated.HasValue ? eventInstance.TimeCreated.Value.ToString("o") : "",
				EventDateTimeLocal = eventInstance.TimeCreated.HasValue ? eventInstance.TimeCreated.Value.ToString() : "",
				EventId = eventInstance.Id,
				EventSource = eventInstance.ProviderName,
				EventMessage = message,
				EventDataXml = HelperBase.PrettyPrintXML(eventInstance.ToXml()),
				EventRecordId = eventInstance.RecordId,
				EventUserId = (eventInstance.UserId != null) ? eventInstance.UserId.Value ?? "" : "N/A",
				EventMachineName = eventInstance.MachineName,
				EventCategory = category,
				EventLogName = eventInstance.LogName
			};
		}

		/// <summary>
		/// Returns the icon classes and level name for the view; a level outside 0 to 4 gets an
		/// empty icon and a null name.
		/// </summary>
		private static (string iconClass, string levelName) GetEventLevelIconAndName(byte? eventLevel)
		{
			const byte Verbose = 4;
			const byte Information = 0;
			const byte Warning = 3;
			const byte Error = 2;
			const byte Critical = 1;

			if (eventLevel == Verbose || eventLevel == Information)
				return ("fal fa-circle-info text-success", "Information");
			else if (eventLevel == Warning)
				return ("fa-exclamation-triangle text-warning", "Warning");
			else if (eventLevel == Error)
				return ("fa-times-circle text-danger", "Error");
			else if (eventLevel == Critical)
				return ("fa-times-octagon text-danger-error", "Critical");

			return (string.Empty, null);
		}

		/// <summary>
		/// Uses the formatted description when there is one; otherwise the property values are
		/// joined with ", ", so properties "\Backups\Nightly" and "1" give "\Backups\Nightly, 1".
		/// </summary>
		private static string GetEventMessage(EventRecord eventInstance)
		{
			var message = eventInstance.FormatDescription();
			if (string.IsNullOrWhiteSpace(message) && eventInstance.Properties is { Count: > 0 })
			{
				message = string.Join(", ", eventInstance.Properties.Select(item => $"{item.Value}"));
			}
			return message;
		}

		/// <summary>
		/// The category is the task display name of the record, or "Task ID: n" when there is none.
		/// Any exception, including one while opening the provider metadata, leaves "N/A".
		/// </summary>
		private static string GetEventCategory(EventRecord eventInstance)
		{
			var category = "N/A";
			try
			{
				using (var localSession = new EventLogSession())
				using (var providerMetadata = new ProviderMetadata(eventInstance.ProviderName, localSession, CultureInfo.InvariantCulture))
				{
					category = eventInstance.TaskDisplayName ?? $"Task ID: {eventInstance.Task}";
				}
			}
			catch
			{
			}
			return category;
		}

		/// <summary>
		/// Opens its own connection to read one task's description. A null result means the task
		/// has no description; any failure is logged and replaced by a generic text, so this method
		/// does not throw.
		/// </summary>
		internal static string GetDescriptionForScheduledTask(string taskName, string address)
		{
			var description = (string)null;

			try
			{
				using (TaskService tasksrvc = new TaskService(GetTargetServerAddress(address), null /* user */, null /* domain */, (string)null /* password */))
				{
					if (!tasksrvc.Connected)
					{
						throw new InvalidOperationException($"Cannot connect to TaskService on server '{address}' for getting task description '{taskName}'");
					}

					var task = GetTaskOnServer(taskName, tasksrvc);
					
					if (task is null)
					{
						throw new InvalidOperationException($"Scheduled task '{taskName}' not found on server '{address}'. " +
							"This specific Scheduled Task configuration was not found in the task list for monitoring. It may have been removed from the system. " +
							"If so, please remove it from the global remote configuration or from the Edit thresholds modal.");
					}

					description = GetDescription(task.Xml);
				}
			}
			catch (Exception ex)
			{
				LogManager.GetLogger(LoggerName).Error($"Cannot retrieve description for scheduled task '{taskName}' on server '{address}': {ex.Message}", ex);
				description = "Scheduled task configuration";
			}

			return description;
		}

		/// <summary>
		/// Builds the details view of one task, or returns null when no server is given or when
		/// connecting, finding the task or building the details fails; the failure is logged.
		/// </summary>
		internal static ScheduledTaskDetails TryGetScheduledTaskDetails(string taskName, WindowsServerEntry windowsServer)
		{
			if (windowsServer == null)
			{
				return null;
			}

			try
			{
				using (TaskService tasksrvc = new TaskService(GetTargetServerAddress(windowsServer.Address), null /* user */, null /* domain */, (string)null /* password */))
				{
					if (!tasksrvc.Connected)
					{
						throw new InvalidOperationException($"Cannot connect to TaskService on server '{windowsServer.Address}' for getting task details '{taskName}'");
					}

					var task = GetTaskOnServer(taskName, tasksrvc);
					if (task is null)
					{
						throw new InvalidOperationException($"Scheduled task '{taskName}' not found on server '{windowsServer.Address}'. " +
							"This specific Scheduled Task configuration was not found in the task list for monitoring. It may have been removed from the system. " +
							"If so, please remove it from the global remote configuration");
					}

					return BuildScheduledTaskDetails(task);
				}
			}
			catch (Exception ex)
			{
				LogManager.GetLogger(LoggerName).Error($"Cannot retrieve detailed information for scheduled task '{taskName}' on server '{windowsServer.Address}': {ex.Message}", ex);
				return null;
			}
		}

		/// <summary>
		/// Assembles the details from the task's definition; null trigger or action collections
		/// become empty lists, and null items are left out.
		/// </summary>
		private static ScheduledTaskDetails BuildScheduledTaskDetails(Task task)
		{
			var definition = task.Definition;

			return new ScheduledTaskDetails
			{
				General = BuildGeneralInfo(task, definition),
				Triggers = definition.Triggers?
					.Select(BuildTriggerInfo)
					.Where(info => info != null)
					.ToList() ?? new List<ScheduledTaskTriggerInfo>(),
				Actions = definition.Actions?
					.Cast<Microsoft.Win32.TaskScheduler.Action>()
					.Select(BuildActionInfo)
					.Where(info => info != null)
					.ToList() ?? new List<ScheduledTaskActionInfo>(),
				Conditions = BuildConditionsInfo(definition),
				Settings = BuildSettingsInfo(definition)
			};
		}

		/// <summary>
		/// Fills the general section. Each text passes through FormatString, so blank values become
		/// null; the description falls back to the XML definition, and the result code is shown as
		/// eight hex digits, for example 1 as "0x00000001".
		/// </summary>
		private static ScheduledTaskGeneralInfo BuildGeneralInfo(Task task, TaskDefinition definition)
		{
			var registrationInfo = definition.RegistrationInfo;
			// The run-as account is the first non-blank of the display name, user ID and group ID;
			// when all three are blank the view reads "Not specified".
			var principalAccount = FormatString(definition.Principal.DisplayName) ??
					FormatString(definition.Principal.UserId) ??
					FormatString(definition.Principal.GroupId);

			return new ScheduledTaskGeneralInfo
			{
				Name = task.Name,
				Path = task.Path,
				Description = FormatString(registrationInfo.Description) ?? FormatString(GetDescription(task.Xml)),
				Author = FormatString(registrationInfo.Author),
				Documentation = FormatString(registrationInfo.Documentation),
				Source = FormatString(registrationInfo.Source),
				Uri = FormatString(registrationInfo.URI),
				RegistrationDate = FormatDateTimeUtc(registrationInfo.Date),
				Version = FormatString(registrationInfo.Version?.ToString()),
				RunAsAccount = principalAccount ?? "Not specified",
				LogonType = FormatEnum(definition.Principal.LogonType) ?? "Not specified",
				RunLevel = FormatRunLevel(definition.Principal.RunLevel),
				RunWithHighestPrivileges = FormatBoolYesNo(definition.Principal.RunLevel == TaskRunLevel.Highest),
				State = FormatEnum(task.State) ?? "Unknown",
				Enabled = FormatBoolYesNo(task.Enabled),
				Hidden = FormatBoolYesNo(definition.Settings.Hidden),
				LastRunTime = FormatDateTimeUtc(task.LastRunTime),
				NextRunTime = FormatDateTimeUtc(task.NextRunTime),
				LastTaskResultCode = $"0x{task.LastTaskResult:X8}",
				LastTaskResultDescription = FormatTaskResultDescription(task.LastTaskResult)
			};
		}

		/// <summary>
		/// Describes one trigger; the start and end boundaries are null when they hold the minimum
		/// or maximum DateTime, and Repetition is null when no repeat interval is set.
		/// </summary>
		private static ScheduledTaskTriggerInfo BuildTriggerInfo(Trigger trigger)
		{
			if (trigger == null)
			{
				return null;
			}

			var status = trigger.Enabled ? EnabledText : DisabledText;
			var repetition = BuildRepetitionString(trigger.Repetition);
			var additionalDetails = BuildTriggerAdditionalDetails(trigger);

			return new ScheduledTaskTriggerInfo
			{
				Type = FormatEnum(trigger.TriggerType) ?? "Trigger",
				Details = FormatString(trigger.ToString()) ?? "Trigger configured",
				Status = status,
				IsEnabled = trigger.Enabled,
				StartBoundary = FormatDateTimeUtc(trigger.StartBoundary),
				EndBoundary = FormatDateTimeUtc(trigger.EndBoundary),
				Repetition = repetition,
				AdditionalDetails = additionalDetails
			};
		}

		/// <summary>
		/// Collects the extra trigger texts: the random delay first, then a delay, user, interval,
		/// day or month list depending on the trigger type. Types not listed add nothing, and no
		/// parts at all gives null.
		/// </summary>
		private static string BuildTriggerAdditionalDetails(Trigger trigger)
		{
			var parts = new List<string>();
			var randomDelay = GetRandomDelayDescription(trigger);
			if (!string.IsNullOrWhiteSpace(randomDelay))
			{
				parts.Add(randomDelay);
			}

			switch (trigger)
			{
				case BootTrigger bootTrigger:
					AppendDelay(parts, bootTrigger.Delay);
					break;
				case LogonTrigger logonTrigger:
					AppendUser(parts, logonTrigger.UserId);
					AppendDelay(parts, logonTrigger.Delay);
					break;
				case DailyTrigger dailyTrigger:
					parts.Add($"Days interval: {dailyTrigger.DaysInterval}");
					break;
				case WeeklyTrigger weeklyTrigger:
					AppendWeeklyDetails(parts, weeklyTrigger);
					break;
				case MonthlyTrigger monthlyTrigger:
					AppendMonthlyDetails(parts, monthlyTrigger);
					break;
				case MonthlyDOWTrigger monthlyDowTrigger:
					AppendMonthlyDowDetails(parts, monthlyDowTrigger);
					break;
				case EventTrigger eventTrigger:
					if (!string.IsNullOrWhiteSpace(eventTrigger.Subscription))
					{
						parts.Add("Event subscription configured");
					}
					break;
			}

			return CombineParts(parts, " • ");
		}

		/// <summary>
		/// Only daily, weekly, monthly and monthly-by-weekday triggers are read for a random delay;
		/// any other type, or a zero delay, gives null.
		/// </summary>
		private static string GetRandomDelayDescription(Trigger trigger)
		{
			var span = TimeSpan.Zero;

			switch (trigger)
			{
				case DailyTrigger daily:
					span = daily.RandomDelay;
					break;
				case WeeklyTrigger weekly:
					span = weekly.RandomDelay;
					break;
				case MonthlyTrigger monthly:
					span = monthly.RandomDelay;
					break;
				case MonthlyDOWTrigger monthlyDow:
					span = monthlyDow.RandomDelay;
					break;
			}

			return span == TimeSpan.Zero ? null : $"Random delay: {FormatTimeSpanHuman(span)}";
		}

		private static void AppendDelay(ICollection<string> parts, TimeSpan delay)
		{
			if (delay != TimeSpan.Zero)
			{
				parts.Add($"Delay: {FormatTimeSpanHuman(delay)}");
			}
		}

		private static void AppendUser(ICollection<string> parts, string userId)
		{
			if (!string.IsNullOrWhiteSpace(userId))
			{
				parts.Add($"User: {userId}");
			}
		}

		/// <summary>
		/// Adds the day list when one is set, then always adds the week interval, so "Days: Monday,
		/// Friday" is followed by "Weeks interval: 2".
		/// </summary>
		private static void AppendWeeklyDetails(ICollection<string> parts, WeeklyTrigger weekly)
		{
			var days = FormatDaysOfWeek(weekly.DaysOfWeek);
			if (!string.IsNullOrWhiteSpace(days))
			{
				parts.Add($"Days: {days}");
			}

			parts.Add($"Weeks interval: {weekly.WeeksInterval}");
		}

		/// <summary>
		/// The last-day flag takes precedence over the day list, which is then not shown; the month
		/// list is added when it isn't empty.
		/// </summary>
		private static void AppendMonthlyDetails(ICollection<string> parts, MonthlyTrigger monthly)
		{
			if (monthly.RunOnLastDayOfMonth)
			{
				parts.Add("Runs on the last day of the month");
			}
			else if (monthly.DaysOfMonth != null && monthly.DaysOfMonth.Length > 0)
			{
				parts.Add($"Days: {string.Join(", ", monthly.DaysOfMonth)}");
			}

			var months = FormatMonthsOfYear(monthly.MonthsOfYear);
			if (!string.IsNullOrWhiteSpace(months))
			{
				parts.Add($"Months: {months}");
			}
		}

		/// <summary>
		/// Adds weeks, days and months in that order, each only when its text isn't blank.
		/// </summary>
		private static void AppendMonthlyDowDetails(ICollection<string> parts, MonthlyDOWTrigger monthlyDow)
		{
			var weeks = FormatWhichWeek(monthlyDow.WeeksOfMonth);
			if (!string.IsNullOrWhiteSpace(weeks))
			{
				parts.Add($"Weeks: {weeks}");
			}

			var days = FormatDaysOfWeek(monthlyDow.DaysOfWeek);
			if (!string.IsNullOrWhiteSpace(days))
			{
				parts.Add($"Days: {days}");
			}

			var months = FormatMonthsOfYear(monthlyDow.MonthsOfYear);
			if (!string.IsNullOrWhiteSpace(months))
			{
				parts.Add($"Months: {months}");
			}
		}

		/// <summary>
		/// Describes one action: the type text comes from FormatEnum, and the details from the
		/// action-specific method below.
		/// </summary>
		private static ScheduledTaskActionInfo BuildActionInfo(Microsoft.Win32.TaskScheduler.Action action)
		{
			if (action == null)
			{
				return null;
			}

			var info = new ScheduledTaskActionInfo
			{
				Type = FormatEnum(action.ActionType) ?? "Action"
			};

			PopulateActionDetails(action, info);

			return info;
		}

		/// <summary>
		/// Picks the describer by the runtime type of the action; any other action type falls back
		/// to its own ToString text.
		/// </summary>
		private static void PopulateActionDetails(Microsoft.Win32.TaskScheduler.Action action, ScheduledTaskActionInfo info)
		{
			switch (action)
			{
				case ExecAction execAction:
					PopulateExecActionDetails(execAction, info);
					break;
				case ComHandlerAction comAction:
					PopulateComActionDetails(comAction, info);
					break;
				case EmailAction emailAction:
					PopulateEmailActionDetails(emailAction, info);
					break;
				case ShowMessageAction messageAction:
					PopulateShowMessageActionDetails(messageAction, info);
					break;
				default:
					info.Details = FormatString(action.ToString()) ?? "Configured action";
					break;
			}
		}

		/// <summary>
		/// Fills a program-start action; for example path "C:\Tools\run.exe" with arguments "-q"
		/// gives "Start a program: C:\Tools\run.exe -q", and an empty path leaves just "Start a
		/// program".
		/// </summary>
		private static void PopulateExecActionDetails(ExecAction execAction, ScheduledTaskActionInfo info)
		{
			var path = FormatString(execAction.Path);
			var arguments = FormatString(execAction.Arguments);
			var details = "Start a program";

			if (!string.IsNullOrEmpty(path))
			{
				var commandLine = path;
				if (!string.IsNullOrEmpty(arguments))
				{
					commandLine += $" {arguments}";
				}

				details = $"Start a program: {commandLine}";
			}

			info.Details = details;
			info.Path = path;
			info.Arguments = arguments;
			info.WorkingDirectory = FormatString(execAction.WorkingDirectory);
		}

		/// <summary>
		/// An empty class ID and blank data are left out, so Extra holds "class id | Data: value",
		/// one of the two, or null.
		/// </summary>
		private static void PopulateComActionDetails(ComHandlerAction comAction, ScheduledTaskActionInfo info)
		{
			var classId = comAction.ClassId != Guid.Empty ? comAction.ClassId.ToString() : null;
			var data = string.IsNullOrWhiteSpace(comAction.Data) ? null : $"Data: {comAction.Data}";

			info.Details = "Run a COM handler";
			info.Extra = CombineParts(new[] { classId, data }, " | ");
		}

		/// <summary>
		/// To, subject and server appear in that order and only when set; with none of them Extra
		/// is null.
		/// </summary>
		private static void PopulateEmailActionDetails(EmailAction emailAction, ScheduledTaskActionInfo info)
		{
			var parts = new List<string>();

			if (!string.IsNullOrWhiteSpace(emailAction.To))
			{
				parts.Add($"To: {emailAction.To}");
			}

			if (!string.IsNullOrWhiteSpace(emailAction.Subject))
			{
				parts.Add($"Subject: {emailAction.Subject}");
			}

			if (!string.IsNullOrWhiteSpace(emailAction.Server))
			{
				parts.Add($"SMTP: {emailAction.Server}");
			}

			info.Details = "Send an e-mail";
			info.Extra = CombineParts(parts, " • ");
		}

		/// <summary>
		/// Title and message appear in that order and only when set; with neither Extra is null.
		/// </summary>
		private static void PopulateShowMessageActionDetails(ShowMessageAction messageAction, ScheduledTaskActionInfo info)
		{
			var parts = new List<string>();

			if (!string.IsNullOrWhiteSpace(messageAction.Title))
			{
				parts.Add($"Title: {messageAction.Title}");
			}

			if (!string.IsNullOrWhiteSpace(messageAction.MessageBody))
			{
				parts.Add($"Message: {messageAction.MessageBody}");
			}

			info.Details = "Display a message";
			info.Extra = CombineParts(parts, " • ");
		}

		/// <summary>
		/// Builds the conditions rows in a fixed order. Missing idle settings read as zero
		/// durations and false flags, and the idle duration is only shown when the task runs only
		/// if idle.
		/// </summary>
		private static ScheduledTaskConditionsInfo BuildConditionsInfo(TaskDefinition definition)
		{
			var settings = definition.Settings;
			var idleSettings = settings.IdleSettings;
			var idleDuration = idleSettings?.IdleDuration ?? TimeSpan.Zero;
			var waitTimeout = idleSettings?.WaitTimeout ?? TimeSpan.Zero;
			var stopOnIdleEnd = idleSettings?.StopOnIdleEnd ?? false;
			var restartOnIdle = idleSettings?.RestartOnIdle ?? false;
			var networkSettings = settings.NetworkSettings;

			var items = new List<ScheduledTaskKeyValue>
			{
				new() { Label = "Run only if the computer is idle", Value = FormatBoolYesNo(settings.RunOnlyIfIdle) },
				new() { Label = "Idle duration", Value = settings.RunOnlyIfIdle ? FormatDuration(idleDuration, "Not configured") : "Not configured" },
				new() { Label = "Idle wait timeout", Value = FormatDuration(waitTimeout, "Indefinite", indefiniteLabel: "Indefinite") },
				new() { Label = "Stop if the computer ceases to be idle", Value = FormatBoolYesNo(stopOnIdleEnd) },
				new() { Label = "Restart if the idle state resumes", Value = FormatBoolYesNo(restartOnIdle) },
				new() { Label = "Start only if the computer is on AC power", Value = FormatBoolYesNo(settings.DisallowStartIfOnBatteries) },
				new() { Label = "Stop if the computer switches to battery power", Value = FormatBoolYesNo(settings.StopIfGoingOnBatteries) },
				new() { Label = "Wake the computer to run this task", Value = FormatBoolYesNo(settings.WakeToRun) },
				new() { Label = "Run only if network is available", Value = FormatBoolYesNo(settings.RunOnlyIfNetworkAvailable) },
				new() { Label = "Network connection", Value = FormatNetworkConnection(networkSettings) }
			};

			return new ScheduledTaskConditionsInfo
			{
				Items = items
			};
		}

		/// <summary>
		/// Builds the settings rows in a fixed order; a zero execution limit reads "Indefinite" and
		/// a zero delete delay reads "Never".
		/// </summary>
		private static ScheduledTaskSettingsInfo BuildSettingsInfo(TaskDefinition definition)
		{
			var settings = definition.Settings;

			var items = new List<ScheduledTaskKeyValue>
			{
				new() { Label = "Allow task to be run on demand", Value = FormatBoolYesNo(settings.AllowDemandStart) },
				new() { Label = "Run task as soon as possible after a scheduled start is missed", Value = FormatBoolYesNo(settings.StartWhenAvailable) },
				new() { Label = "If the running task does not end when requested, force it to stop", Value = FormatBoolYesNo(settings.AllowHardTerminate) },
				new() { Label = "If the task fails, restart every", Value = FormatRestartSettings(settings.RestartInterval, settings.RestartCount) },
				new() { Label = "Stop the task if it runs longer than", Value = FormatExecutionTimeLimit(settings.ExecutionTimeLimit) },
				new() { Label = "If the task is not scheduled to run again, delete it after", Value = FormatDeleteExpired(settings.DeleteExpiredTaskAfter) },
				new() { Label = "If the task is already running, then", Value = FormatTaskInstancesPolicy(settings.MultipleInstances) },
				new() { Label = "Priority", Value = settings.Priority.ToString() },
				new() { Label = "Configure for", Value = FormatEnum(settings.Compatibility) ?? "Not specified" },
				new() { Label = "Use unified scheduling engine", Value = FormatBoolYesNo(settings.UseUnifiedSchedulingEngine) },
				new() { Label = "Hidden", Value = FormatBoolYesNo(settings.Hidden) }
			};

			return new ScheduledTaskSettingsInfo
			{
				Items = items
			};
		}

		/// <summary>
		/// Trims text and turns null, empty or whitespace-only text into null, so the ?? fallbacks
		/// elsewhere treat all three the same way.
		/// </summary>
		private static string FormatString(string value)
		{
			return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
		}

		private static string FormatBoolYesNo(bool value)
		{
			return value ? "Yes" : "No";
		}

		/// <summary>
		/// Returns null for DateTime.MinValue and DateTime.MaxValue; other values are converted to
		/// UTC unless already marked UTC and written in the invariant "u" pattern, "yyyy-MM-dd
		/// HH:mm:ssZ".
		/// </summary>
		private static string FormatDateTimeUtc(DateTime dateTime)
		{
			if (dateTime == DateTime.MinValue || dateTime == DateTime.MaxValue)
				return null;

			var utcDateTime = dateTime.Kind == DateTimeKind.Utc ? dateTime : dateTime.ToUniversalTime();
			return utcDateTime.ToString("u", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Only Highest is shown as "Highest available"; every other run level reads "Least
		/// privilege".
		/// </summary>
		private static string FormatRunLevel(TaskRunLevel runLevel)
		{
			return runLevel == TaskRunLevel.Highest ? "Highest available" : "Least privilege";
		}

		/// <summary>
		/// Turns an enum name into words: underscores become spaces and a space is put between a
		/// lowercase letter or digit and the next capital, so "StopExisting" becomes "Stop
		/// Existing".
		/// </summary>
		private static string FormatEnum(Enum value)
		{
			if (value == null)
				return null;

			var text = value.ToString().Replace('_', ' ');
			return Regex.Replace(text, "([a-z0-9])([A-Z])", "$1 $2");
		}

		/// <summary>
		/// Looks up the system message for a result code through Win32Exception; a blank message
		/// becomes null, and any exception is swallowed as null.
		/// </summary>
		private static string FormatTaskResultDescription(int result)
		{
			try
			{
				return FormatString(new Win32Exception(result).Message);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Zero gives the zero label; TimeSpan.MaxValue gives the indefinite label only when one is
		/// passed, otherwise it is written out like any other span.
		/// </summary>
		private static string FormatDuration(TimeSpan span, string zeroLabel, string indefiniteLabel = null)
		{
			if (span == TimeSpan.Zero)
				return zeroLabel;

			if (indefiniteLabel != null && span == TimeSpan.MaxValue)
				return indefiniteLabel;

			return FormatTimeSpanHuman(span);
		}

		/// <summary>
		/// For example a 15-minute interval with a one-day duration gives "Every 15 minutes for 1
		/// day", a zero duration gives "Every 15 minutes (indefinitely)", and the stop flag appends
		/// "; stop at duration end".
		/// </summary>
		private static string BuildRepetitionString(RepetitionPattern repetition)
		{
			if (repetition == null || repetition.Interval == TimeSpan.Zero)
				return null;

			var intervalText = FormatTimeSpanHuman(repetition.Interval);
			var builder = $"Every {intervalText}";

			if (repetition.Duration > TimeSpan.Zero)
			{
				builder += $" for {FormatTimeSpanHuman(repetition.Duration)}";
			}
			else
			{
				builder += " (indefinitely)";
			}

			if (repetition.StopAtDurationEnd)
			{
				builder += "; stop at duration end";
			}

			return builder;
		}

		/// <summary>
		/// The four known policies get fixed texts; any other value is written through FormatEnum.
		/// </summary>
		private static string FormatTaskInstancesPolicy(TaskInstancesPolicy policy)
		{
			switch (policy)
			{
				case TaskInstancesPolicy.Parallel:
					return "Run a new instance in parallel";
				case TaskInstancesPolicy.Queue:
					return "Queue a new instance";
				case TaskInstancesPolicy.IgnoreNew:
					return "Do not start a new instance";
				case TaskInstancesPolicy.StopExisting:
					return "Stop the existing instance";
				default:
					return FormatEnum(policy);
			}
		}

		/// <summary>
		/// A count of zero or less, or a zero interval, reads "Disabled"; otherwise for example
		/// three attempts every ten minutes read "Every 10 minutes (up to 3 attempts)".
		/// </summary>
		private static string FormatRestartSettings(TimeSpan interval, int count)
		{
			if (count <= 0 || interval == TimeSpan.Zero)
			{
				return DisabledText;
			}

			var attempts = count == 1 ? "1 attempt" : $"up to {count} attempts";
			return $"Every {FormatTimeSpanHuman(interval)} ({attempts})";
		}

		private static string FormatExecutionTimeLimit(TimeSpan executionTimeLimit)
		{
			return executionTimeLimit == TimeSpan.Zero ? "Indefinite" : FormatTimeSpanHuman(executionTimeLimit);
		}

		private static string FormatDeleteExpired(TimeSpan span)
		{
			return span == TimeSpan.Zero ? "Never" : FormatTimeSpanHuman(span);
		}

		/// <summary>
		/// Shows the network's name, else its ID, else "Any network", which is also used when no
		/// network settings exist.
		/// </summary>
		private static string FormatNetworkConnection(NetworkSettings networkSettings)
		{
			if (networkSettings == null)
			{
				return "Any network";
			}

			if (!string.IsNullOrWhiteSpace(networkSettings.Name))
			{
				return networkSettings.Name;
			}

			if (networkSettings.Id != Guid.Empty)
			{
				return networkSettings.Id.ToString();
			}

			return "Any network";
		}

		/// <summary>
		/// AllDays reads "Every day" and no days reads an empty string; otherwise each set flag is
		/// title-cased from its lowercase name and joined in enum order, so Monday and Friday give
		/// "Monday, Friday".
		/// </summary>
		private static string FormatDaysOfWeek(DaysOfTheWeek days)
		{
			if (days == DaysOfTheWeek.AllDays)
			{
				return "Every day";
			}

			if (days == 0)
			{
				return string.Empty;
			}

			var names = Enum.GetValues(typeof(DaysOfTheWeek))
				.Cast<DaysOfTheWeek>()
				.Where(flag => flag != DaysOfTheWeek.AllDays && Convert.ToInt32(flag) != 0 && days.HasFlag(flag))
				.Select(flag => CultureInfo.InvariantCulture.TextInfo.ToTitleCase(flag.ToString().ToLowerInvariant()));

			return string.Join(", ", names);
		}

		/// <summary>
		/// Same scheme as the days: AllMonths reads "All months", none reads an empty string, and
		/// the set months are title-cased and joined in enum order.
		/// </summary>
		private static string FormatMonthsOfYear(MonthsOfTheYear months)
		{
			if (months == MonthsOfTheYear.AllMonths)
			{
				return "All months";
			}

			if (months == 0)
			{
				return string.Empty;
			}

			var names = Enum.GetValues(typeof(MonthsOfTheYear))
				.Cast<MonthsOfTheYear>()
				.Where(flag => flag != MonthsOfTheYear.AllMonths && Convert.ToInt32(flag) != 0 && months.HasFlag(flag))
				.Select(flag => CultureInfo.InvariantCulture.TextInfo.ToTitleCase(flag.ToString().ToLowerInvariant()));

			return string.Join(", ", names);
		}

		/// <summary>
		/// AllWeeks reads "All weeks"; otherwise the set weeks are listed from first to last, and
		/// no weeks give an empty string.
		/// </summary>
		private static string FormatWhichWeek(WhichWeek weeks)
		{
			if (weeks == WhichWeek.AllWeeks)
			{
				return "All weeks";
			}

			var names = new List<string>();
			if (weeks.HasFlag(WhichWeek.FirstWeek)) names.Add("First");
			if (weeks.HasFlag(WhichWeek.SecondWeek)) names.Add("Second");
			if (weeks.HasFlag(WhichWeek.ThirdWeek)) names.Add("Third");
			if (weeks.HasFlag(WhichWeek.FourthWeek)) names.Add("Fourth");
			if (weeks.HasFlag(WhichWeek.LastWeek)) names.Add("Last");

			return string.Join(", ", names);
		}

		/// <summary>
		/// Writes days, hours and minutes with singular or plural words, so one day two hours reads
		/// "1 day, 2 hours"; negative spans are written as their absolute value.
		/// </summary>
		private static string FormatTimeSpanHuman(TimeSpan span)
		{
			if (span == TimeSpan.Zero)
				return "0 minutes";

			span = span.Duration();
			var parts = new List<string>();

			if (span.Days > 0)
				parts.Add($"{span.Days} day{(span.Days == 1 ? string.Empty : "s")}");
			if (span.Hours > 0)
				parts.Add($"{span.Hours} hour{(span.Hours == 1 ? string.Empty : "s")}");
			if (span.Minutes > 0)
				parts.Add($"{span.Minutes} minute{(span.Minutes == 1 ? string.Empty : "s")}");
			// Seconds are shown only when there are no days, hours or minutes, so 45 seconds reads
			// "45 seconds" while one minute 30 seconds reads "1 minute"; less than a second reads
			// "Less than a minute".
			if (span.Seconds > 0 && parts.Count == 0)
				parts.Add($"{span.Seconds} second{(span.Seconds == 1 ? string.Empty : "s")}");

			return parts.Count > 0 ? string.Join(", ", parts) : "Less than a minute";
		}

		/// <summary>
		/// Drops null and blank parts before joining; when nothing is left the result is null
		/// rather than an empty string, so the ?? fallbacks can apply.
		/// </summary>
		private static string CombineParts(IEnumerable<string> parts, string separator = " • ")
		{
			var filtered = parts.Where(part => !string.IsNullOrWhiteSpace(part)).ToList();
			return filtered.Count > 0 ? string.Join(separator, filtered) : null;
		}
	}
}
