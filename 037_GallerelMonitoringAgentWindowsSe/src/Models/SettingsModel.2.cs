using System;
using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.RegEx;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.MonitoringAgent.WindowsServer.Helpers;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

using Error = Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error;

namespace Gallerel.MonitoringAgent.WindowsServer.Models
{
	/// <summary>
	/// Represents the user-configurable settings for the Windows Server monitoring agent.
	/// Contains the environment, debug flag, version, server group configurations and diagnostics options.
	/// </summary>
	public class SettingsModel
	{
		/// <summary>
		/// Gets or sets the environment identifier for this monitoring agent instance.
		/// Used to categorize agents by environment (e.g., "Production", "Test", "Development").
		/// </summary>
		public string Environment { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether debug logging is enabled for this agent.
		/// </summary>
		/// <value>
		/// <c>true</c> to enable verbose debug logging; <c>false</c> for standard logging.
		/// </value>
		public bool Debug { get; set; }

		/// <summary>
		/// Gets or sets the configuration file version used by this agent.
		/// </summary>
		public string Version { get; set; }

		/// <summary>
		/// Gets or sets the list of server group configurations to monitor.
		/// </summary>
		/// <value>
		/// A list of <see cref="GroupConfiguration"/> objects. If null, no groups are validated.
		/// </value>
		public List<GroupConfiguration> Groups { get; set; }

		/// <summary>
		/// Gets or sets diagnostic logging options for troubleshooting agent functionality.
		/// </summary>
		public DiagnosticsOptions DiagnosticsOptions { get; set; }

		/// <summary>
		/// Validates the entire settings configuration.
		/// This is the main validation method that orchestrates all validation checks.
		/// Returns true if configuration is valid and no errors found.
		/// </summary>
		public bool IsValidConfiguration(out List<Error> errors)
		{
			// hasErrors is reused as a scratch flag by several duplicate checks below, so each
			// check resets it before scanning. It does not decide the result; the return value
			// depends only on whether any error was added.
			var hasErrors = false;
			errors = new List<Error>();

			// Check for duplicate group names
			if (this.Groups != null)
			{
				var uniqueGroupNames = new HashSet<string>();
				for (var i = 0; i < this.Groups.Count; i++)
				{
					var g = this.Groups[i];
					if (g != null && !string.IsNullOrEmpty(g.Name))
					{
						string name = g.Name.ToLower();
						// HashSet.Add returns false when the lower-cased name is already present,
						// so "Web" and "web" count as duplicates. Null entries and empty names are
						// skipped. The loop stops at the first duplicate, so only one WIN-001
						// error is added however many names repeat.
						if (!uniqueGroupNames.Add(name))
						{
							hasErrors = true;
							break;
						}
					}
				}
				if (hasErrors)
				{
					errors.Add(new Error
					{
						Code = "WIN-001",
						Title = "Duplicate Group Name",
						Message = "Each group configuration requires a unique name. Ensure all group names are distinct."
					});
				}

				// Check for duplicate server names across ALL groups (globally unique)
				var allServerNames = new HashSet<string>();
				// Reset here, because the group-name check above may have left the flag set.
				hasErrors = false;
				// The !hasErrors condition ends the outer loop once the inner loop breaks on a
				// duplicate. Server names must be unique across every group, not only within one
				// group.
				for (var i = 0; i < this.Groups.Count && !hasErrors; i++)
				{
					var g = this.Groups[i];
					if (g?.Servers != null)
					{
						for (var j = 0; j < g.Servers.Count; j++)
						{
							var s = g.Servers[j];
							if (s != null && !string.IsNullOrEmpty(s.Name))
							{
								string name = s.Name.ToLower();
								if (!allServerNames.Add(name))
								{
									hasErrors = true;
									break;
								}
							}
						}
					}
				}
				if (hasErrors)
				{
					errors.Add(new Error
					{
						Code = "WIN-001",
						Title = "Duplicate Server Name",
						Message = "Each Windows Server requires a unique display name across all groups. Ensure all server display names are distinct."
					});
				}

				// Check if Agent Service Account Personal Store is enabled in multiple groups
				var enabledAgentAccountGroups = this.Groups.Where(g => g?.CertificateUsage?.StoreLocationCurrentUser == true).ToList();
				// Only a value of true counts. Groups whose CertificateUsage is null are skipped,
				// and the group names are listed in their configured order.
				if (enabledAgentAccountGroups.Count > 1)
				{
					var groupNames = string.Join(", ", enabledAgentAccountGroups.Select(g => $"'{g.Name}'"));
					errors.Add(new Error
					{
						Code = "CERT-UA-001",
						Title = "Agent Service Account Enabled in Multiple Groups",
						Message = $"The 'Monitor Agent Service Account Personal Store' option can only be enabled in ONE group because it only works on the LOCAL machine where the agent is installed. Currently enabled in the following groups: {groupNames}."
					});
				}

				// Check if Impersonated Users are enabled in multiple groups
				var enabledImpersonationGroups = this.Groups.Where(g => g?.CertificateUsage?.StoreLocationOtherUsers == true && g?.CertificateUsage?.OtherUsers != null && g.CertificateUsage.OtherUsers.Count > 0).ToList();
				// A group counts only when impersonation is switched on and at least one other
				// user is listed, whether or not those users are enabled.
				if (enabledImpersonationGroups.Count > 1)
				{
					var groupNames = string.Join(", ", enabledImpersonationGroups.Select(g => $"'{g.Name}'"));
					errors.Add(new Error
					{
						Code = "CERT-UA-002",
						Title = "Impersonated Users Enabled in Multiple Groups",
						Message = $"The 'Impersonated users' option can only be enabled in ONE group because impersonation only works on the LOCAL machine where the agent is installed. Currently enabled in the following groups: {groupNames}."
					});
				}

				// Null groups are skipped here, so every per-group check below can read group
				// members directly.
				foreach (var group in this.Groups.Where(g => g != null))
				{
					// Check for backslash in Group Name (pattern: \\ in regex to match single backslash)
					if (IsInvalidNamePattern(group.Name, @"\\"))
					{
						errors.Add(new Error
						{
							Code = "GRP-001-REGEX",
							Title = "Invalid Group Name",
							Message = $"Remove the backslash '\\' from Windows Server Group name '{group.Name}'. Backslashes are reserved characters and cannot be used in group names."
						});
					}

					// Check for backslash in Server names (pattern: \\ in regex to match single backslash)
					if (group.Servers != null)
					{
						foreach (var server in group.Servers.Where(s => s != null))
						{
							if (IsInvalidNamePattern(server.Name, @"\\"))
							{
								errors.Add(new Error
								{
									Code = "SRV-001-REGEX",
									Title = "Invalid Server Name",
									Message = $"Remove the backslash '\\' from Windows Server name '{server.Name}' (Group: '{group.Name}'). Backslashes are reserved characters and cannot be used in server names."
								});
							}
						}
					}

					// Check for duplicate disk names within this group
					if (group.FreeDiskSpecifics != null)
					{
						var diskNames = new HashSet<string>();
						// Reset per group, so a duplicate found in an earlier group or check does
						// not carry over.
						hasErrors = false;
						for (var i = 0; i < group.FreeDiskSpecifics.Count; i++)
						{
							var d = group.FreeDiskSpecifics[i];
							if (d != null && !string.IsNullOrEmpty(d.Name))
							{
								string name = d.Name.ToLower();
								if (!diskNames.Add(name))
								{
									hasErrors = true;
									break;
								}
							}
						}
						if (hasErrors)
						{
							errors.Add(new Error
							{
								Code = "WIN-003",
								Title = "Duplicate Disk Name",
								Message = $"Each disk configuration requires a unique name within group '{group.Name}'. Ensure all disk names are distinct within this group."
							});
						}
					}

					// These three helpers only append to errors. Their order decides the order of
					// the messages.
					CurrentUseCertificateConfigValidation(errors, group);

					OtherUsersCertificateConfigValidation(errors, group);
					PrivateKeyHealthConfigValidation(errors, group);

					if (group.WindowsScheduledTaskFilters != null)
					{
						foreach (var taskFilter in group.WindowsScheduledTaskFilters)
						{
							// Every filter is checked, and each invalid one adds its own error,
							// all with code "-1".
							if (!RegExValidator.IsRegExValid(taskFilter.Filter))
							{
								errors.Add(new Error
								{
									Code = "-1",
									Title = "Invalid Filter Expression",
									Message = $"Correct the Windows Scheduled Task filter '{taskFilter.Filter}' in group '{group.Name}'. The filter pattern is not a valid regular expression."
								});
							}
						}
					}

					// Check for duplicate ping configuration names within this group
					if (group.PingOptions != null && group.PingOptions.Count > 1)
					{
						// A list with fewer than two entries cannot hold a duplicate, so the check
						// only runs from two entries up.
						var pingNames = new HashSet<string>();
						hasErrors = false;
						for (var i = 0; i < group.PingOptions.Count; i++)
						{
							var p = group.PingOptions[i];
							if (p != null && !string.IsNullOrEmpty(p.Name))
							{
								string name = p.Name.ToLower();
								if (!pingNames.Add(name))
								{
									hasErrors = true;
									break;
								}
							}
						}
						if (hasErrors)
						{
							errors.Add(new Error
							{
								Code = "WIN-006",
								Title = "Duplicate Ping Configuration",
								Message = $"Each ping configuration requires a unique name within group '{group.Name}'. Ensure all ping configuration names are distinct within this group."
							});
						}
					}

					// Validate Windows Service Filters for regex pattern validity
					if (group.WindowsServicesOptions != null && group.WindowsServicesOptions.WindowsServiceFilters != null && group.WindowsServicesOptions.WindowsServiceFilters.Count > 0)
					{
						foreach (var filter in group.WindowsServicesOptions.WindowsServiceFilters)
						{
							// Empty filters are allowed and skipped. Only non-empty patterns must
							// compile as regular expressions.
							if (!string.IsNullOrEmpty(filter.ServiceNameFilter) && !RegExValidator.IsRegExValid(filter.ServiceNameFilter))
							{
								errors.Add(new Error
								{
									Code = "REGEX-001A",
									Title = "Invalid Service Name Filter",
									Message = $"Correct the Windows Service name filter '{filter.ServiceNameFilter}' in group '{group.Name}'. The filter pattern is not a valid regular expression."
								});
							}

							if (!string.IsNullOrEmpty(filter.DisplayNameFilter) && !RegExValidator.IsRegExValid(filter.DisplayNameFilter))
							{
								errors.Add(new Error
								{
									Code = "REGEX-001B",
									Title = "Invalid Display Name Filter",
									Message = $"Correct the Windows Service display name filter '{filter.DisplayNameFilter}' in group '{group.Name}'. The filter pattern is not a valid regular expression."
								});
							}
						}
					}
					//is valid hex 0x... or decimal value
					// Validate ExpectedExitCodes for Windows Scheduled Tasks
					if (group.WindowsScheduledTaskSpecifics != null && group.WindowsScheduledTaskSpecifics.Count > 0)
					{
						foreach (var task in group.WindowsScheduledTaskSpecifics)
						{
							foreach (var exitCode in task.ExpectedExitCodes)
							{
								try
								{
									// The parsed value is discarded. Any exception from
									// ParseExitCode marks the value invalid, and each bad code
									// adds its own error.
									WindowsScheduledTaskHelper.ParseExitCode(exitCode.Value);
								}
								catch (Exception)
								{
									errors.Add(new Error
									{
										Code = "ECS-001",
										Title = "Invalid Exit Code",
										Message = $"Enter a valid hexadecimal or decimal value. The value '{exitCode.Value}' is invalid for Windows Server Group configuration '{group.Name}'."
									});
								}
							}
						}
					}
					//Event Log Configuration validation
					if (group.EventLogOptions != null && group.EventLogOptions.Count > 0)
					{
						// The duplicate-name check scans the whole list again on every pass. When
						// a duplicate exists, the first pass adds EVT-001 and the break leaves the
						// loop, so no clear settings in this group are checked.
						foreach (var eventLogConfig in group.EventLogOptions)
						{
							// Check for duplicate event log configuration names within this group
							hasErrors = group.EventLogOptions
								.Where(e => !string.IsNullOrEmpty(e.Name))
								.GroupBy(x => x.Name.ToLower())
								.Any(g => g.Count() > 1);

							if (hasErrors)
							{
								errors.Add(new Error
								{
									Code = "EVT-001",
									Title = "Duplicate Configuration",
									Message = $"Each EventLog configuration requires a unique name in Windows Server configuration '{group.Name}'. Remove duplicate names to continue."
								});
								break;
							}

							if (eventLogConfig.ClearSettings != null)
							{
								foreach (var eventLogClearSetting in eventLogConfig.ClearSettings)
								{
									// Check for duplicate clear setting names within this event log configuration
									hasErrors = eventLogConfig.ClearSettings
										.Where(e => !string.IsNullOrEmpty(e.Address.ToLower()))
										.GroupBy(x => x.Address.ToLower())
										.Any(g => g.Count() > 1);

									if (hasErrors)
									{
										errors.Add(new Error
										{
											Code = "EVT-002",
											Title = "Duplicate Configuration",
											Message = $"Each EventLog Clear Setting requires a unique address in Windows Server configuration '{group.Name}'. Remove duplicate addresses to continue."
										});
										break;
									}

									// DateTime.TryParse uses the current culture and accepts ISO
									// 8601 as well as other formats, so the text of the message is
									// stricter than the check.
									if (!DateTime.TryParse(eventLogClearSetting.ClearDateTime, out var parsedDateTime))
									{
										errors.Add(new Error
										{
											Code = "EVT-003",
											Title = "Invalid Clear Date Time",
											Message = $"Provide a valid date and time in ISO 8601 format for address '{eventLogClearSetting.Address}' in Event Log configuration '{eventLogConfig.Name}' (group '{group.Name}')."
										});
										// Only the first bad date in a configuration is reported.
										// The break moves on to the next event log configuration.
										break;
									}

									// Check if the address from the clear setting exists in the group's server addresses
									var addressExists = group.Servers != null && group.Servers.Any(s => Strings.Compare(s.Address, eventLogClearSetting.Address));

									if (!addressExists)
									{
										errors.Add(new Error
										{
											Code = "EVT-004",
											Title = "Invalid Server Address",
											Message = $"Address '{eventLogClearSetting.Address}' in Event Log configuration '{eventLogConfig.Name}' (group '{group.Name}') does not match any configured server addresses."
										});
										// Like the checks above, this reports only the first
										// unmatched address per configuration.
										break;
									}
								}
							}
						}
					}

					// A null or blank span means the alert is not set and passes. "365.00:00:00"
					// parses as 365 days, and "1:30" as 1 hour 30 minutes.
					VerifyReboootAlertTimeSpan(errors, group, group.UptimeErrorTimeSpan, "Error");
					VerifyReboootAlertTimeSpan(errors, group, group.UptimeWarningTimeSpan, "Warning");

					// Both bounds are inclusive, so 0 and 10000 are accepted and -1 and 10001 are
					// not.
					if (group.RestartDuration < 0 || group.RestartDuration > 10000)
					{
						errors.Add(new Error
						{
							Code = "WIN-101",
							Title = "Invalid Duration",
							Message = string.Format("Enter a duration between 0-10000 for Windows Server configuration '{0}'. The value {1} is outside the valid range.", group.Name, group.RestartDuration)
						});
					}

					// Check for duplicate PowerShell script collection names and validation
					if (group.PowerShellScriptCollections != null)
					{
						// Collections with blank names are left out here and reported as WIN-004B
						// below. Despite its name, the variable holds a bool.
						var collectionNames = group.PowerShellScriptCollections
						.Where(c => !string.IsNullOrWhiteSpace(c.Name))
						.GroupBy(c => c.Name.ToLower())
						.Any(g => g.Count() > 1);

						if (collectionNames)
						{
							errors.Add(new Error
							{
								Code = "WIN-004A",
								Title = "Duplicate collection name",
								Message = $"Duplicates of PowerShell Script Collection names are not allowed for Windows Server configuration '{group.Name}'. Make sure to set unique names."
							});
						}

						// Usernames are trimmed and compared ignoring case, so "svc " and "SVC"
						// collide. One WIN-011 error is added per repeated username, not one per
						// collection.
						var duplicateAuthenticationUsernames = group.PowerShellScriptCollections
						.Where(c => c?.Authentication != null && !string.IsNullOrWhiteSpace(c.Authentication.UserName))
						.GroupBy(c => c.Authentication.UserName.Trim(), StringComparer.OrdinalIgnoreCase)
						.Where(g => g.Count() > 1);

						foreach (var duplicateAuthentication in duplicateAuthenticationUsernames)
						{
							errors.Add(new Error
							{
								Code = "WIN-011",
								Title = "Duplicate collection authentication username",
								Message = $"The authentication username '{duplicateAuthentication.Key}' is used by more than one PowerShell Script Collection in Windows Server configuration '{group.Name}'. Each service account should have a single collection - move the scripts into one collection."
							});
						}

						foreach (var collection in group.PowerShellScriptCollections.Where(c => c != null))
						{
							if (string.IsNullOrWhiteSpace(collection.Name))
							{
								errors.Add(new Error
								{
									Code = "WIN-004B",
									Title = "PowerShell collection name required",
									Message = $"Provide a Name for each PowerShell Script Collection in Windows Server configuration '{group.Name}'."
								});
							}

							// Username and password are required only for enabled collections.
							// Disabled ones may keep empty credentials.
							if (collection.Enabled)
							{
								if (string.IsNullOrWhiteSpace(collection.Authentication?.UserName))
								{
									errors.Add(new Error
									{
										Code = "WIN-010",
										Title = "Authentication Username Required",
										Message = $"Provide a username for authentication in PowerShell Script Collection '{collection.Name}' (Windows Server configuration '{group.Name}')."
									});
								}

								// The helper returns empty text when there is no authentication,
								// and null when the password is missing. Both count as blank.
								if (string.IsNullOrWhiteSpace(GetPowerShellCollectionPassword(collection.Authentication)))
								{
									errors.Add(new Error
									{
										Code = "WIN-009",
										Title = "Authentication Password Required",
										Message = $"Provide a password for authentication in PowerShell Script Collection '{collection.Name}' (Windows Server configuration '{group.Name}')."
									});
								}
							}

							// Check for duplicate PowerShell script names within this collection
							if (collection.PowerShells != null)
							{
								// Script names are grouped by their exact DisplayName, which is
								// case-sensitive, unlike the lower-cased comparisons used
								// elsewhere.
								var scriptNames = collection.PowerShells
									.GroupBy(ps => ps.DisplayName)
									.Any(g => g.Count() > 1);

								if (scriptNames)
								{
									errors.Add(new Error
									{
										Code = "WIN-004",
										Title = "Duplicate error",
										Message = $"Duplicates of PowerShell Scripts (Name) are not allowed for collection '{collection.Name}' in Windows Server configuration '{group.Name}'. Make sure to set unique names."
									});
								}

								// Check for duplicate UserAction names within PowerShell scripts in this collection
								var actionNames = collection.PowerShells
									.Where(ps => ps.UserActions != null)
									.Any(ps => ps.UserActions
										.GroupBy(psu => psu.DisplayName)
										.Any(g => g.Count() > 1));

								if (actionNames)
								{
									errors.Add(new Error
									{
										Code = "WIN-005",
										Title = "Duplicate error",
										Message = $"Duplicates of PowerShell User Action Scripts (Name) are not allowed for collection '{collection.Name}' in Windows Server configuration '{group.Name}'. Make sure to set unique names."
									});
								}

								//Verify Remote Server and PowerShell configuration
								if (collection.Authentication?.IsRemote == true)
								{
									// A remote collection must name the server to connect to. A
									// blank or whitespace address fails.
									bool addressOk = collection.Authentication != null && !string.IsNullOrWhiteSpace(collection.Authentication.Address);
									if (!addressOk)
									{
										errors.Add(new Error
										{
											Code = "WIN-006",
											Title = "Remote Server Required",
											Message = $"Specify the remote server address for PowerShell Script Collection '{collection.Name}' (Windows Server configuration '{group.Name}')."
										});
									}
								}
							}
						}
					}
				}
			}

			// The settings are valid only when no check added an error.
			return errors.Count == 0;
		}

		/// <summary>
		/// Gets the PowerShell script collection password used during validation.
		/// </summary>
		/// <param name="authentication">PowerShell authentication configuration.</param>
		/// <returns>The password value, or empty string when no authentication is configured.</returns>
		private static string GetPowerShellCollectionPassword(PowerShellAuthentication authentication)
		{
			if (authentication == null)
			{
				return string.Empty;
			}

			// A missing Password object yields null rather than empty text. Callers therefore test
			// with IsNullOrWhiteSpace.
			return authentication.Password?.Value;
		}

		private static void VerifyReboootAlertTimeSpan(List<Error> errors, GroupConfiguration group, string alertTimeSpanString, string alertType)
		{
			// The parsed value is not needed; only whether the text parses matters. Blank text is
			// treated as not set.
			if (!string.IsNullOrWhiteSpace(alertTimeSpanString) && !TimeSpan.TryParse(alertTimeSpanString, out var dummy))
			{
				errors.Add(new Error
				{
					Code = "WIN-100",
					Title = "Invalid timespan",
					Message = $"Uptime alert Timespan: '{alertTimeSpanString}' is not a valid {alertType} timespan for the Windows Server configuration '{group.Name}'. Make sure to enter a valid time span (days.hours:minutes:seconds e.g 365.00:00:00)"
				});
			}
		}

		private void OtherUsersCertificateConfigValidation(List<Error> errors, GroupConfiguration group)
		{
			// Check for "Other user" configurations with active users
			if (group.CertificateUsage != null && group.CertificateUsage.StoreLocationOtherUsers)
			{
				// Configured users that are all disabled count the same as having none.
				if (group.CertificateUsage.OtherUsers == null || !group.CertificateUsage.OtherUsers.Any(t => t.Enabled))
				{
					errors.Add(new Error
					{
						Code = "CERT-IMP-002",
						Title = "No Active Users Configured",
						Message = $"Group '{group.Name}' has OtherUsers enabled but no active users are configured. At least one active user must be configured for impersonation. Otherwise, disable this feature completely"
					});
				}

				// Impersonation validation: ensure only one enabled server is configured for impersonation
				// Impersonation ONLY works on the LOCAL machine where the agent is installed
				if (group.CertificateUsage.OtherUsers != null && group.CertificateUsage.OtherUsers.Count > 0 && group.Servers != null)
				{
					// Only enabled servers are counted toward the limit of one, but the message
					// reports the total number of servers.
					var activeServerCount = group.Servers.Where(s => s.Enabled).Count();
					if (activeServerCount > 1)
					{
						errors.Add(new Error
						{
							Code = "CERT-IMP-001",
							Title = "Multiple Servers with Impersonation Detected",
							Message = $"Group '{group.Name}' has {group.Servers.Count} servers configured with certificate impersonation enabled. Impersonation ONLY works on the LOCAL machine where the agent is installed - remote certificate access for user stores is not supported by the .NET Framework. When impersonation is enabled, the group can only contain ONE server (the local machine). To monitor impersonated accounts on other servers, install separate agent instances on those servers."
						});
					}
				}

				// Check for duplicate display names among "Other users" in "Other users" as well as between Current User and Other users
				if (group.CertificateUsage.OtherUsers != null)
				{
					// Display names are compared lower-cased. Any repeat adds a single error for
					// the group.
					var otherDisplayNames = group.CertificateUsage.OtherUsers
					.Where(t => !string.IsNullOrEmpty(t.DisplayName))
					.GroupBy(x => x.DisplayName.ToLower())
					.Any(g => g.Count() > 1);

					if (otherDisplayNames)
					{
						errors.Add(new Error
						{
							Code = "WIN-004",
							Title = "Duplicate Certificate Users",
							Message = $"Each certificate user requires a unique display name in Windows Server configuration '{group.Name}'. Remove duplicate display names to continue."
						});
					}

					// This lower-cased list serves both the cross-check against the current user
					// and the backslash scan.
					var otherDisplayNameList = group.CertificateUsage.OtherUsers
						.Where(t => !string.IsNullOrEmpty(t.DisplayName))
						.Select(c => c.DisplayName.ToLower())
						.ToList();

					// The current user's name is compared to the other users' names ignoring case,
					// so "Admin" and "admin" collide.
					if (!string.IsNullOrEmpty(group.CertificateUsage.CurrentUserDisplayName) && otherDisplayNameList.Contains(group.CertificateUsage.CurrentUserDisplayName.ToLower()))
					{
						errors.Add(new Error
						{
							Code = "WIN-005",
							Title = "Duplicate Certificate Display Names",
							Message = $"Current user and other user certificate configurations require unique display names in Windows Server configuration '{group.Name}'. Ensure all display names are unique."
						});
					}

					// Check for backslash in other user display names (pattern: \\ in regex to match single backslash)
					var invalidUserName = otherDisplayNameList.FirstOrDefault(name => IsInvalidNamePattern(name, @"\\"));
					// Only the first offending name is reported. It comes from the lower-cased
					// list, so it appears lower-cased in the message.
					if (!string.IsNullOrEmpty(invalidUserName))
					{
						errors.Add(new Error
						{
							Code = "WIN-OU-REGEX",
							Title = "Invalid Display Name",
							Message = $"Remove the backslash '\\' from the Other User display name '{invalidUserName}' in configuration '{group.Name}'. Backslashes are reserved characters for Application Names."
						});
					}
				}
			}
		}

		private static void CurrentUseCertificateConfigValidation(List<Error> errors, GroupConfiguration group)
		{
			// Check for Current User certificate configuration
			if (group.CertificateUsage != null && group.CertificateUsage.StoreLocationCurrentUser)
			{
				// A name is required only when the current-user store is enabled. The backslash
				// check runs only when a name is present.
				if (string.IsNullOrEmpty(group.CertificateUsage.CurrentUserDisplayName))
				{
					errors.Add(new Error
					{
						Code = "WIN-CER-DS",
						Title = "Display Name Required",
						Message = $"Provide a display name for the current user certificate in Windows Server configuration '{group.Name}'."
					});
				}
				else if (IsInvalidNamePattern(group.CertificateUsage.CurrentUserDisplayName, @"\\"))
				{
					errors.Add(new Error
					{
						Code = "WIN-002-REGEX",
						Title = "Invalid Display Name",
						Message = $"Remove the backslash '\\' from the Current User display name '{group.CertificateUsage.CurrentUserDisplayName}' in configuration '{group.Name}'. Backslashes are reserved characters for Application Names."
					});
				}
			}
		}

		/// <summary>
		/// Validates the Private Key Health monitoring configuration.
		/// Ensures that Personal (My) certificate stores are being monitored when alerting on missing private keys.
		/// </summary>
		/// <param name="errors">Error list to append validation errors to.</param>
		/// <param name="group">Server group configuration to validate.</param>
		private static void PrivateKeyHealthConfigValidation(List<Error> errors, GroupConfiguration group)
		{
			// Check if AlertOnMissingPrivateKey is enabled
			if (group.CertificateUsage != null && group.CertificateUsage.MonitorPrivateKeyHealth && group.CertificateUsage.AlertOnMissingPrivateKey)
			{
				// Private keys are only stored in PERSONAL store
				// AlertOnMissingPrivateKey should ONLY work with the MY store (Personal certificate store)

				var hasLocalMachinePersonalStore = group.CertificateUsage.StoreLocationLocalMachine && group.CertificateUsage.My;
				// The current-user and impersonated stores count as personal stores without
				// looking at the My flag. Only the local-machine store also requires My to be set.
				var hasCurrentUserPersonalStore = group.CertificateUsage.StoreLocationCurrentUser;
				// Listed users count even when none of them is enabled.
				var hasImpersonatedUserPersonalStore = group.CertificateUsage.StoreLocationOtherUsers
					&& group.CertificateUsage.OtherUsers != null
					&& group.CertificateUsage.OtherUsers.Count > 0;

				// If NO Personal store is being monitored, show error
				if (!hasLocalMachinePersonalStore && !hasCurrentUserPersonalStore && !hasImpersonatedUserPersonalStore)
				{
					errors.Add(new Error
					{
						Code = "CERT-PKH-001",
						Title = "Missing Private Key Alert Configuration Error",
						Message = $"'Alert on Missing Private Key' is enabled in group '{group.Name}', but no Personal (My) certificate stores are being monitored. This alert only applies to Personal/My stores where private keys are stored. Enable at least one of: (1) Local Machine → Personal (My) store, (2) Agent Service Account Personal store, or (3) Impersonated Users Personal stores."
					});
				}
			}
		}

		/// <summary>
		/// Validates whether a string contains a specific invalid pattern using regular expression matching.
		/// </summary>
		/// <param name="name">The string to validate.</param>
		/// <param name="invalidPattern">The regex pattern that should not be present in the string.</param>
		/// <returns>True if the invalid pattern is found (which is invalid); False otherwise.</returns>
		private static bool IsInvalidNamePattern(string name, string invalidPattern)
		{
			// A null or empty name never counts as invalid. Missing names are left to the checks
			// that require them.
			if (string.IsNullOrEmpty(name))
			{
				return false;
			}

			// The pattern is a regular expression, not literal text. For example, @"\\" matches a
			// single backslash, so "a\b" fails and "a/b" passes.
			return System.Text.RegularExpressions.Regex.Matches(name, invalidPattern).Count > 0;
		}
	}
}
