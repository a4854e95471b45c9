/*
 * Serves the detail view for one monitored resource, choosing the data and view template by
 * category name and, for health checks, also by resource name. Details first checks the arguments
 * and connection, then prepares a fallback collection holding one Details item whose property list
 * some health checks fill in. Most branches discard that collection and build a fresh one from a
 * helper call, while the spool, tracking data and throttling checks append to it. Every branch
 * pairs its data with a template list that starts with the shared scripts, and any exception
 * raised while the data is built becomes an internal server error. BizTalkOverView builds the
 * paged configuration overview and is also reached from the health-check branch.
 */
using Microsoft.BizTalk.Operations;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.MonitoringAgent.BizTalk.Contracts;
using Gallerel.MonitoringAgent.BizTalk.DAL;
using Gallerel.MonitoringAgent.BizTalk.DAL.Metrics;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings;
using Gallerel.MonitoringAgent.BizTalk.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Item = Gallerel.Libraries.Models.Generic.Api.Collection_Json.Item;

namespace Gallerel.MonitoringAgent.BizTalk
{
	public partial class ServiceApi : ServiceApiBase, IBizTalkContract
	{
		/// <summary>
		/// A non-null result from ValidateArgsAndConnection is returned unchanged, so argument and
		/// connection problems never reach the try block. An unknown category, or a health-check
		/// resource that matches no inner case, falls through to the end and returns the fallback
		/// collection with the generic Details template.
		/// </summary>
		public ApiCollection Details(string resourceName, string categoryName, string applicationName)
		{
			// The settings are copied to a local because the helper constructors take them by ref.
			// If a helper reassigns its parameter, only this local changes, and later code that
			// reads the _settings field keeps the original value.
			Libraries.Service.Contracts.IServiceSettings settings = this._settings;

			var response = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

			if (response != null)
				return response;

			// This fallback collection is returned by the final lines and by the orphaned-instance
			// and ref-count checks. The spool, tracking data and throttling checks append to it,
			// so their responses keep this first item.
			var apiCollection = new Libraries.Models.Generic.Api.Collection_Json.Collection
			{
				Items = new List<Item>()
			};

			var result = new Models.Details()
			{
				CategoryName = categoryName
			};
			// This keeps a reference to the fallback item's property list, so entries added in the
			// orphaned-instance and ref-count branches appear in the returned Details item without
			// touching apiCollection again.
			var properties = result.Properties;
			apiCollection.Items.Add(new Item()
			{
				Data = result
			});

			// Only the building of data is guarded. A failure in any helper, connector or database
			// call inside is logged and turned into a 500 response instead of propagating to the
			// caller.
			try
			{
				switch (categoryName)
				{
					// Each resource branch creates its own helper and a new collection, which
					// discards the fallback item, so these responses contain exactly one item
					// built by the helper with the action "Details".
					case "Receive Location":
						var receiveLocationHelper = new HostHelper(ref settings, _sourceManager);
						apiCollection = new Libraries.Models.Generic.Api.Collection_Json.Collection
						{
							Items = new List<Item>()
						};

						apiCollection.Items.Add(new Item()
						{
							Data = receiveLocationHelper.Action_ReceiveLocationDetails(applicationName, categoryName, resourceName, "Details")
						});

						apiCollection.Template = GetTemplates(new List<string>()
						{
							"_CommonScripts",
							"ReceiveLocationDetails"
						});

						return Response_Ok(apiCollection);

					// This follows the same pattern as receive locations: application, category
					// and resource names plus the "Details" action go to the helper, and
					// SendPortDetails is the only template besides the shared scripts.
					case "Send Port":
						var sendPortHelper = new HostHelper(ref settings, _sourceManager);
						apiCollection = new Libraries.Models.Generic.Api.Collection_Json.Collection
						{
							Items = new List<Item>()
						};

						apiCollection.Items.Add(new Item()
						{
							Data = sendPortHelper.Action_SendPortDetails(applicationName, categoryName, resourceName, "Details")
						});

						apiCollection.Template = GetTemplates(new List<string>()
						{
							"_CommonScripts",
							"SendPortDetails"
						});

						return Response_Ok(apiCollection);

					case "Group":
						var groupHelper = new HostHelper(ref settings, _sourceManager);
						apiCollection = new Libraries.Models.Generic.Api.Collection_Json.Collection
						{
							Items = new List<Item>()
						};

						// The group detail does not use applicationName. It passes whatever
						// _sourceManager._applications returns for int.MaxValue, together with the
						// category and resource names.
						var application = this._sourceManager._applications[int.MaxValue];
						apiCollection.Items.Add(new Item()
						{
							Data = groupHelper.Action_GroupDetails(application, categoryName, resourceName)
						});

						apiCollection.Template = GetTemplates(new List<string>()
						{
							"_CommonScripts",
							"GroupDetails"
						});

						return Response_Ok(apiCollection);

					// Unlike the send port call, this helper call takes no action string, only the
					// application, category and resource names.
					case "Send Port Group":
						var sendPortGroupHelper = new HostHelper(ref settings, _sourceManager);
						apiCollection = new Libraries.Models.Generic.Api.Collection_Json.Collection
						{
							Items = new List<Item>()
						};

						apiCollection.Items.Add(new Item()
						{
							Data = sendPortGroupHelper.Action_SendPortGroupDetails(applicationName, categoryName, resourceName)
						});

						apiCollection.Template = GetTemplates(new List<string>()
						{
							"_CommonScripts",
							"SendPortGroupDetails"
						});

						return Response_Ok(apiCollection);

					case "Orchestration":
						var orchHelper = new HostHelper(ref settings, _sourceManager);
						apiCollection = new Libraries.Models.Generic.Api.Collection_Json.Collection
						{
							Items = new List<Item>()
						};

						apiCollection.Items.Add(new Item()
						{
							Data = orchHelper.Action_OrchestrationDetails(applicationName, categoryName, resourceName, "Details")
						});

						apiCollection.Template = GetTemplates(new List<string>()
						{
							"_CommonScripts",
							"OrchestrationDetails"
						});

						return Response_Ok(apiCollection);

					// Host instances are looked up by resource name and category alone;
					// applicationName is not passed.
					case "Host Instance":
						var hostHelper = new HostHelper(ref settings, _sourceManager);
						apiCollection = new Libraries.Models.Generic.Api.Collection_Json.Collection
						{
							Items = new List<Item>()
						};

						apiCollection.Items.Add(new Item()
						{
							Data = hostHelper.Action_HostInstanceDetails(resourceName, categoryName)
						});

						apiCollection.Template = GetTemplates(new List<string>()
						{
							"_CommonScripts",
							"HostInstanceDetails"
						});

						return Response_Ok(apiCollection);

					// The argument order here is resource, category, application, which differs
					// from the host helper calls that start with the application name.
					case "Application":
						var application_Helper = new ApplicationHelper(ref settings, _sourceManager);
						apiCollection = new Libraries.Models.Generic.Api.Collection_Json.Collection
						{
							Items = new List<Item>()
						};

						apiCollection.Items.Add(new Item()
						{
							Data = application_Helper.Action_ApplicationDetails(resourceName, categoryName, applicationName, "Details")
						});

						apiCollection.Template = GetTemplates(new List<string>()
						{
							"_CommonScripts",
							"ApplicationDetails"
						});

						return Response_Ok(apiCollection);

					// The health checks first record the resource name and group on the fallback
					// Details item, so a resource name that matches no inner case still returns a
					// Details item carrying those two values.
					case "Health Check":
						result.Name = resourceName;
						result.GroupName = this._sourceManager.Connector.GetGroupInformation().FullName;
						result.GroupName = this._sourceManager.BizTalkGroupName;
						var healthCheckHelper = new HealthCheckHelper(ref settings);

						switch (resourceName)
						{
							// This replaces the fallback collection. The item is an anonymous
							// object whose group name is read again from the connector rather than
							// from BizTalkGroupName.
							case "Run-time configuration comparison":

								result.Description = "Run-time configuration comparison";

								apiCollection = new Libraries.Models.Generic.Api.Collection_Json.Collection
								{
									Items = new List<Item>()
								};

								apiCollection.Items.Add(new Item()
								{
									// Calling method with Viewmodel as Type, e g RunTimeConfigurationModelView.
									Data = new
									{
										Environment = _settings.Environment,
										GroupName = this._sourceManager.Connector.GetGroupInformation().FullName,
										Report = ActionDetailsAssemblyRunTimeConfigurationComparison(resourceName)
									},
								});

								apiCollection.Template = GetTemplates(new List<string>()
								{
									"_CommonScripts",
									"AssembliesList"
								});

								return Response_Ok(apiCollection);

							// The count object is appended to the fallback collection, so the
							// response carries two items: the fallback Details item first, then
							// this object. The Spool warning and error thresholds and grace times
							// are sent next to the count for the view to use.
							case "Spool count":

								result.Description = "Spool count";

								var spool = _settings.HealthCheckConfiguration.Spool;

								apiCollection.Items.Add(new Item()
								{
									Data = new
									{
										Name = resourceName,
										CategoryName = "Health Check",
										ApplicationName = applicationName,
										BizTalkGroupName = this._sourceManager.BizTalkGroupName,
										Environment = _settings.Environment,
										Count = healthCheckHelper.GetMsgBoxDbSpoolCount(false),
										TableName = "Spool",
										Title = "Show details with the number of rows in the BizTalk message box Spool table",
										Settings = new
										{
											WarningThreshold = spool.WarningThreshold,
											ErrorThreshold = spool.ErrorThreshold,
											WarningGraceTime = spool.WarningGraceTime,
											ErrorGraceTime = spool.ErrorGraceTime
										}
									},
								});

								apiCollection.Template = GetTemplates(new List<string>()
								{
									"_CommonScripts",
									"SpoolAndTrackingdataDetails"
								});

								return Response_Ok(apiCollection);

							// This has the same shape as the spool check but reads the
							// TrackingData table count and the TrackingData thresholds. Both
							// objects use identical field names and share the
							// SpoolAndTrackingdataDetails template.
							case "Tracking Data count":

								result.Description = "Tracking Data count";

								var trackingData = _settings.HealthCheckConfiguration.TrackingData;

								apiCollection.Items.Add(new Item()
								{
									Data = new
									{
										Name = resourceName,
										CategoryName = "Health Check",
										ApplicationName = applicationName,
										BizTalkGroupName = this._sourceManager.BizTalkGroupName,
										Environment = _settings.Environment,
										Count = healthCheckHelper.GetMsgBoxDbTrackingdataCount(false),
										TableName = "TrackingData",
										Title = "Show details with the number of rows in the BizTalk message box TrackingData table",
										Settings = new
										{
											WarningThreshold = trackingData.WarningThreshold,
											ErrorThreshold = trackingData.ErrorThreshold,
											WarningGraceTime = trackingData.WarningGraceTime,
											ErrorGraceTime = trackingData.ErrorGraceTime
										}
									},
								});

								apiCollection.Template = GetTemplates(new List<string>()
								{
									"_CommonScripts",
									"SpoolAndTrackingdataDetails"
								});

								return Response_Ok(apiCollection);

							// This delegates with the default page 1, which validates the
							// arguments and connection a second time.
							case "BizTalk configuration overview":
								return BizTalkOverView(resourceName, categoryName, applicationName);

							// Only a property is added to the fallback Details item and the
							// collection is kept, so the count reaches the caller through the item
							// created at the start. For example, a count of 3 is sent as the
							// string "3".
							case "Orphaned DTA service instances":

								result.Description = "Orphaned DTA service instances";

								int orphanedInstancesCount = healthCheckHelper.GetNumberOfOrphanedInstances();

								properties.Add(new PropertyObject()
								{
									Name = "Number of instances",
									Value = orphanedInstancesCount.ToString()
								});

								apiCollection.Template = GetTemplates(new List<string>()
								{
									"_CommonScripts",
									"OrphanedInstancesDetails"
								});

								return Response_Ok(apiCollection);

							// This shares the RepairRefCountForAllMessagesDetails template with
							// the negative ref count check, and both report a single "Number of
							// messages" property on the fallback item.
							case "Messages without ref count":

								result.Description = "Messages without ref count";

								int messagesWithoutRefCount = healthCheckHelper.GetNumberOfMessagesWithoutRefCount();
								properties.Add(new PropertyObject()
								{
									Name = "Number of messages",
									Value = messagesWithoutRefCount.ToString()
								});

								apiCollection.Template = GetTemplates(new List<string>()
								{
									"_CommonScripts",
									"RepairRefCountForAllMessagesDetails"
								});

								return Response_Ok(apiCollection);

							case "Messages with negative ref count":

								result.Description = "Messages with negative ref count";

								int messagesWithNegativeRefCount = healthCheckHelper.GetNumberOfMessagesWithNegativeRefCount();
								properties.Add(new PropertyObject()
								{
									Name = "Number of messages",
									Value = messagesWithNegativeRefCount.ToString()
								});

								apiCollection.Template = GetTemplates(new List<string>()
								{
									"_CommonScripts",
									"RepairRefCountForAllMessagesDetails"
								});

								return Response_Ok(apiCollection);

							// No count is fetched and no Description is set on the fallback item.
							// The appended object carries EditNotImplemented set to true and is
							// rendered with the edit template rather than a details one.
							case "Throttling":
								apiCollection.Items.Add(new Item()
								{
									Data = new
									{
										Name = resourceName,
										CategoryName = "Health Check",
										ApplicationName = applicationName,
										BizTalkGroupName = this._sourceManager.BizTalkGroupName,
										Environment = _settings.Environment,
										Title = "Details",
										Description = "This view is not available yet for the resource '" + resourceName + "'.",
										Settings = new
										{
											EditNotImplemented = true
										}
									},
								});

								apiCollection.Template = GetTemplates(new List<string>()
								{
									"_CommonScripts",
									"SpoolAndTrackingdataEdit"
								});

								return Response_Ok(apiCollection);

							// The two guards run in order. When the monitor agent database is
							// switched off, no connection is attempted. Otherwise a failed
							// connection test returns its own response before any
							// suspended-instance data is read.
							case "Suspended instances":

								apiCollection = new Libraries.Models.Generic.Api.Collection_Json.Collection
								{
									Items = new List<Item>()
								};

								if (!this._settings.UseMonitorAgentDatabase)
								{
									return this.Response_MonitorAgentDatabase_NotActivated();
								}
								else if (!new SuspendedInstancesDataAccess(_settings.MonitorAgentConnectionString).CanConnect)
								{
									return Response_MonitorAgentDatabase_NoConnection();
								}

								apiCollection.Items.Add(new Item()
								{
									Data = GetSuspendedInstancesByMonthViewModel(resourceName, categoryName)
								});

								apiCollection.Template = GetTemplates(new List<string>()
								{
									"_CommonScripts",
									"HealthCheck_SuspendedInstances_Details"
								});

								return Response_Ok(apiCollection);

							case "SQL Agent jobs":

								result.Description = "SQL Agent jobs";

								// The jobs are sorted by severity and then name before counting.
								// Both counts skip ignored jobs, so an ignored failing job still
								// appears in Jobs but does not raise ErrorCount or HasDeviations.
								// For example, jobs flagged error, error+ignored and warning give
								// ErrorCount 1, WarningCount 1 and HasDeviations true.
								var jobsSnapshot = healthCheckHelper.GetSqlAgentJobsSnapshot();
								var sortedJobs = Models.SqlAgentJobInfo.SortBySeverityThenName(jobsSnapshot.Jobs);
								var errorCount = sortedJobs.FindAll(j => j.IsError && !j.IsIgnored).Count;
								var warningCount = sortedJobs.FindAll(j => j.IsWarning && !j.IsIgnored).Count;

								// The instance errors are joined with single spaces into one
								// string, so an empty list gives an empty string, while
								// HasInstanceErrors comes straight from the snapshot.
								apiCollection = new Libraries.Models.Generic.Api.Collection_Json.Collection
								{
									Items = new List<Item>
									{
										new Item()
										{
											// Each job is projected into an anonymous object, so
											// only the listed fields are serialised for the
											// HealthCheck_SqlAgentJobs template.
											Data = new
											{
												Name = resourceName,
												CategoryName = "Health Check",
												GroupName = this._sourceManager.BizTalkGroupName,
												Environment = _settings.Environment,
												JobCount = sortedJobs.Count,
												HasJobs = (sortedJobs.Count > 0),
												InstanceCount = jobsSnapshot.InstanceCount,
												ErrorCount = errorCount,
												WarningCount = warningCount,
												HasDeviations = (errorCount + warningCount) > 0,
												HasInstanceErrors = jobsSnapshot.HasInstanceErrors,
												InstanceErrors = string.Join(" ", jobsSnapshot.InstanceErrors),
												Jobs = sortedJobs.ConvertAll(j => new
												{
													JobName = j.JobName,
													ServerName = j.ServerName,
													IsEnabled = j.IsEnabled,
													IsCurrentlyRunning = j.IsCurrentlyRunning,
													HasFailed = j.HasFailed,
													HasNeverRun = j.HasNeverRun,
													LastRunStatusText = j.LastRunStatusText,
													LastRunDateFormatted = j.LastRunDateFormatted,
													LastRunTimeFormatted = j.LastRunTimeFormatted,
													LastRunDurationFormatted = j.LastRunDurationFormatted,
													IsKnownJob = j.IsKnownJob,
													BehaviorText = j.BehaviorText,
													ExpectedStateText = j.ExpectedStateText,
													DefaultSchedule = j.DefaultSchedule,
													WhatItDoes = j.WhatItDoes,
													ExpectedDuration = j.ExpectedDuration,
													WhatToMonitor = j.WhatToMonitor,
													IntroducedInProduct = j.IntroducedInProduct,
													SqlDescription = j.SqlDescription,
													ConfigurationDescription = j.ConfigurationDescription,
													HasSqlDescription = j.HasSqlDescription,
													HasConfigurationDescription = j.HasConfigurationDescription,
													ConfiguredBuiltInJobName = j.ConfiguredBuiltInJobName,
													HasConfiguredBuiltInJobName = j.HasConfiguredBuiltInJobName,
													DeviationText = j.DeviationText,
													HasDeviation = j.HasDeviation,
													IsError = j.IsError,
													IsWarning = j.IsWarning,
													IsIgnored = j.IsIgnored
												})
											}
										}
									}
								};

								apiCollection.Template = GetTemplates(new List<string>()
								{
									"_CommonScripts",
									"HealthCheck_SqlAgentJobs"
								});

								return Response_Ok(apiCollection);

							case "Enterprise SSO":

								result.Description = "Enterprise SSO";

								// ssoInfo may be null: every field falls back to "Unknown", false
								// or 0, so a missing status still renders a page instead of
								// throwing inside the object initialiser.
								var ssoInfo = healthCheckHelper.QuerySsoServiceStatus();

								// Thresholds are intentionally omitted: a non-zero event count
								// is treated as an issue, so the view applies a binary 0 vs >0
								// rule instead of warning/error thresholds.
								apiCollection = new Libraries.Models.Generic.Api.Collection_Json.Collection
								{
									Items = new List<Item>()
								};

								// With EventCountWarning 2 and EventCountError 0, HasEventWarnings
								// and HasEventIssues are true and HasEventErrors is false.
								// EventIssueDetails is filled only when either count is above
								// zero, and it names the server from ssoInfo, or "the SSO server"
								// when that name is blank. HasDiagnostic uses IsNullOrEmpty, so a
								// whitespace-only message still counts as a diagnostic.
								apiCollection.Items.Add(new Item()
								{
									Data = new
									{
										Name = resourceName,
										CategoryName = "Health Check",
										GroupName = this._sourceManager.BizTalkGroupName,
										Environment = _settings.Environment,
										ServerName = string.IsNullOrWhiteSpace(ssoInfo?.ServerName) ? "Unknown" : ssoInfo.ServerName,
										SqlServer = string.IsNullOrWhiteSpace(ssoInfo?.SqlServer) ? "Unknown" : ssoInfo.SqlServer,
										SqlDatabase = string.IsNullOrWhiteSpace(ssoInfo?.SqlDatabase) ? "Unknown" : ssoInfo.SqlDatabase,
										ServiceAccount = string.IsNullOrWhiteSpace(ssoInfo?.ServiceAccount) ? "Unknown" : ssoInfo.ServiceAccount,
										ProbeSucceeded = ssoInfo?.ProbeSucceeded ?? false,
										IsOnline = ssoInfo?.IsOnline ?? false,
										GroupSsoServerName = string.IsNullOrWhiteSpace(ssoInfo?.GroupSsoServerName) ? "Unknown" : ssoInfo.GroupSsoServerName,
										IsMasterSecretServer = ssoInfo?.IsMasterSecretServer ?? false,
										EventCountWarning = ssoInfo?.EventCountWarning ?? 0,
										EventCountError = ssoInfo?.EventCountError ?? 0,
										HasEventWarnings = (ssoInfo?.EventCountWarning ?? 0) > 0,
										HasEventErrors = (ssoInfo?.EventCountError ?? 0) > 0,
										HasEventIssues = ((ssoInfo?.EventCountWarning ?? 0) > 0) || ((ssoInfo?.EventCountError ?? 0) > 0),
										EventIssueDetails = ((ssoInfo?.EventCountError ?? 0) > 0) ||
											((ssoInfo?.EventCountWarning ?? 0) > 0)
											? "The counts above are aggregate values returned by ISSOConfigOM.GetServerStatus (not direct Event Log records). This monitor does not provide lookback window, Event IDs, message text, or occurrence timestamps, and the counts may include historical events. Investigate the Application log source 'ENTSSO' on '" + (string.IsNullOrWhiteSpace(ssoInfo?.ServerName) ? "the SSO server" : ssoInfo.ServerName) + "' according to your operational procedure."
											: string.Empty,
										HasDiagnostic = !string.IsNullOrEmpty(ssoInfo?.DiagnosticMessage),
										DiagnosticMessage = ssoInfo?.DiagnosticMessage ?? string.Empty
									}
								});

								apiCollection.Template = GetTemplates(new List<string>()
								{
									"_CommonScripts",
									"HealthCheck_Sso"
								});

								return Response_Ok(apiCollection);

							case "Tracking for default pipelines":

								// openPortCount is filled by the list action, which receives the
								// pipeline name prefix, and is reported as NumberOfResources.
								int openPortCount;
								var trackingListAction = GetBizTalkTrackingForListAction("Tracking for default pipelines", out openPortCount, "Microsoft.BizTalk.DefaultPipelines.");

								// Mismatches are counted by reflection over the returned objects.
								// Each application must expose a Ports property that is a
								// List<object>, and each port an int Status. A different shape
								// makes the cast or the property lookup throw, which the catch
								// turns into a 500. Example: port statuses {0,1} and {0} give 2.
								int openTrackingCount = trackingListAction.SelectMany(x => (List<object>)x.GetType().GetProperty("Ports").GetValue(x)).Count(y => (int)y.GetType().GetProperty("Status").GetValue(y) == 0);

								var source = new
								{
									Name = resourceName,
									CategoryName = categoryName,
									Title = "Manage tracking settings for the default pipelines",
									GroupName = this._sourceManager.BizTalkGroupName,
									NumberOfResources = openPortCount,
									NumberOfMismatches = openTrackingCount,
									Applications = trackingListAction,
									Disabled = "disabled",
									Hide = true,
									Action = "Details"
								};

								// This replaces the items on the existing fallback collection
								// rather than creating a new collection, so the fallback Details
								// item is dropped here as well.
								apiCollection.Items = new List<Item>()
								{
									new Item()
									{
										Data = source
									}
								};

								// Template that support the view.
								apiCollection.Template = GetTemplates(new List<string>()
								{
									"_CommonScripts",
									"TrackingList_Scripts",
									"TrackingListPipelines"
								});

								return Response_Ok(apiCollection);
							default:
								break;
						}
						break;

					default:
						break;
				}
			}
			catch (Exception ex)
			{
				// The message passed to LogFailure names the resource, and its result becomes the
				// detail of the 500 response.
				return Response_InternalServerError("500", "Exception", LogFailure("Failed to retrieve details for resource '" + resourceName + "'", ex));
			}

			// This is reached only for an unmatched category or an unmatched health-check
			// resource, and the generic Details template renders the fallback item.
			apiCollection.Template = GetTemplate("Details");

			return Response_Ok(apiCollection);
		}

		/// <summary>
		/// page defaults to 1 and is passed to GetBizTalkConfigurationOverview after the same
		/// argument and connection check that Details uses.
		/// </summary>
		public ApiCollection BizTalkOverView(string resourceName, string categoryName, string applicationName, int page = 1)
		{
			// Check arguments.
			var response = ValidateArgsAndConnection(resourceName, categoryName, applicationName);
			if (response != null)
				return response;

			// A page of 0 is treated as the first page. Negative values are not adjusted and pass
			// through unchanged.
			if (page == 0)
				page = 1;

			var apiCollection = new Libraries.Models.Generic.Api.Collection_Json.Collection
			{
				Items = new List<Item>()
			};

			var result = new Models.Details();
			apiCollection.Items.Add(new Item()
			{
				Data = result
			});

			result.Description = "BizTalk configuration overview";

			// The response is a new collection with one item that holds the overview for the
			// requested page, paired with the shared scripts and the configuration overview
			// template.
			apiCollection = new Libraries.Models.Generic.Api.Collection_Json.Collection
			{
				Items = new List<Item>()
				{
						new Item() {
							Data = GetBizTalkConfigurationOverview(page)
						}
				},

				Template = GetTemplates(new List<string>()
				{
					"_CommonScripts",
					"HealthCheck_BizTalkConfigurationOverview"
				})
			};

			return Response_Ok(apiCollection);
		}
	}
}
