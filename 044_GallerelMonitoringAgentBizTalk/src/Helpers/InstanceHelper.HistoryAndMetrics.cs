/*
 * Turns service instance data from the integration server into three kinds of output.
 * Suspended-instance history is written row by row through a culture-aware CSV writer, with each
 * text field passing a formula-prefix guard; output is capped at a maximum row count and then
 * gzip-compressed into a Transfer object. Message box instances are counted per service and status
 * into InstancesStatistic records, which build up in a shared list until ResetInstancesMetrics
 * replaces it; that history can be turned into a line chart data set. Resources are built for
 * orchestrations, receive ports and send ports according to enabled thresholds, and stored message
 * parts get file names from context properties or content type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using CsvHelper;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.Libraries.Models.Generic.Metrics;
using Gallerel.Libraries.Models.Generic.Metrics.Colors;
using Gallerel.Libraries.Models.Generic.Metrics.DataSet;
using Gallerel.Libraries.Models.Generic.Metrics.Interfaces;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Data;
using Gallerel.MonitoringAgent.BizTalk.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.BizTalk.Models.Database;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings;
using Microsoft.BizTalk.Operations;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
	/// <summary>
	/// Instances helper class
	/// </summary>
	/// <seealso cref="Gallerel.MonitoringAgent.BizTalk.Helpers.BaseHelper" />
	public partial class InstanceHelper : BaseHelper
	{
		/// <summary>
		/// Converts the suspended data to csv.
		/// </summary>
		/// <param name="viewModel">The view model.</param>
		/// <param name="delimiter">The delimiter.</param>
		/// <returns></returns>
		internal global::Gallerel.Libraries.Models.Generic.File.Transfer ConvertSuspendedHistoryToCSV(SuspendedInstancesPagingListViewModel viewModel, string delimiter)
		{
			// Collects the whole CSV text in memory; the text is read only after the writer's
			// using block has ended, so every record written inside the block is part of the
			// result.
			var stringWriter = new StringWriter();
			using (var csv = CreateCsvWriter(stringWriter, delimiter))
			{
				// The header is written unconditionally, so an empty or null SuspendedInstances
				// list still yields a file holding only the 18 column names.
				WriteCsvHeaderForSuspendedHistory(csv);

				if (HasValidSuspendedHistoryData(viewModel))
				{
					WriteSuspendedHistoryData(csv, viewModel);
				}
			}

			// The file name is built from the application name, e.g. ApplicationName "Orders"
			// gives SuspendedInstancesHistory-Orders.csv; the returned content is the
			// gzip-compressed form of this text.
			return GetCsvFile(stringWriter.ToString(), "SuspendedInstancesHistory-" + viewModel.ApplicationName + ".csv");
		}

		/// <summary>
		/// Writes the CSV header for suspended history.
		/// </summary>
		/// <param name="csv">The csv.</param>
		private static void WriteCsvHeaderForSuspendedHistory(CsvWriter csv)
		{
			// Column order here must match the field order in WriteSuspendedHistoryInstanceRow,
			// and the 18 fields must match the column count passed to WriteTruncationRow.
			WriteSanitizedField(csv, "Service class");
			WriteSanitizedField(csv, "Creation time (UTC)");
			WriteSanitizedField(csv, "End time (UTC)");
			WriteSanitizedField(csv, "Creation time (Server time)");
			WriteSanitizedField(csv, "End time (Server time)");
			WriteSanitizedField(csv, "Suspended duration");
			WriteSanitizedField(csv, "Application name");
			WriteSanitizedField(csv, "Service name");
			WriteSanitizedField(csv, "URI");
			WriteSanitizedField(csv, "Error description");
			WriteSanitizedField(csv, "Retry count ");
			WriteSanitizedField(csv, "Comments");
			WriteSanitizedField(csv, "Completed reason");
			WriteSanitizedField(csv, "Last managed by");
			WriteSanitizedField(csv, "Instance Id");
			WriteSanitizedField(csv, "Activity Identity");
			WriteSanitizedField(csv, "Local Interchange Id");
			WriteSanitizedField(csv, "Error code");

			csv.EndRecord();
		}

		/// <summary>
		/// Determines whether [has valid suspended history data] [the specified view model].
		/// </summary>
		/// <param name="viewModel">The view model.</param>
		/// <returns></returns>
		private static bool HasValidSuspendedHistoryData(SuspendedInstancesPagingListViewModel viewModel) =>
			viewModel != null && viewModel.SuspendedInstances != null && viewModel.SuspendedInstances.Count > 0;

		/// <summary>
		/// Writes the suspended history data.
		/// </summary>
		/// <param name="csv">The csv.</param>
		/// <param name="viewModel">The view model.</param>
		private static void WriteSuspendedHistoryData(CsvWriter csv, SuspendedInstancesPagingListViewModel viewModel)
		{
			var rowCount = 0;
			// Cast throws InvalidCastException if any element is not a ServiceInstanceHistory;
			// rows are written in list order.
			foreach (var item in viewModel.SuspendedInstances.Cast<ServiceInstanceHistory>())
			{
				WriteSuspendedHistoryInstanceRow(csv, item);
				// The counter is incremented after the row is written, so at most CsvExportMaxRows
				// rows are written; e.g. with a limit of 3 and 5 instances, rows 1 to 3 are
				// written and the loop stops.
				if (++rowCount >= CsvExportMaxRows)
				{
					break;
				}
			}

			// A marker row is appended when the list holds more instances than the limit; 18 is the
			// header's column count and must change whenever a column is added or removed.
			if (viewModel.SuspendedInstances.Count > CsvExportMaxRows)
			{
				WriteTruncationRow(csv, 18); // 18 columns in suspended history export
			}
		}

		/// <summary>
		/// Writes the suspended history instance row.
		/// </summary>
		/// <param name="csv">The csv.</param>
		/// <param name="item">The item.</param>
		private static void WriteSuspendedHistoryInstanceRow(CsvWriter csv, ServiceInstanceHistory item)
		{
			WriteSanitizedField(csv, item.ServiceClass);
			// Date and number values take the IFormattable branch of WriteSanitizedField and use
			// the configured culture, while the end times below arrive already formatted as
			// strings.
			WriteSanitizedField(csv, item.CreationDateTime);
			WriteSanitizedField(csv, FormatEndDateTime(item.EndDateTime));
			// ToLocalTime converts to the server's time zone; a value whose Kind is Unspecified is
			// treated as UTC and one already Local is returned unchanged.
			WriteSanitizedField(csv, item.CreationDateTime.ToLocalTime());
			WriteSanitizedField(csv, FormatEndDateTimeLocal(item.EndDateTime));
			WriteSanitizedField(csv, item.Duration);
			WriteSanitizedField(csv, item.ApplicationName);
			WriteSanitizedField(csv, item.ServiceName);
			WriteSanitizedField(csv, item.ServiceURI);
			WriteSanitizedField(csv, item.ErrorDescription);
			WriteSanitizedField(csv, item.ResumeTryCount);
			WriteSanitizedField(csv, FormatCommentsForCsv(item.Comments));
			WriteSanitizedField(csv, item.CompletedReason);
			WriteSanitizedField(csv, item.LastManagedBy);
			WriteSanitizedField(csv, item.InstanceId);
			WriteSanitizedField(csv, item.ActivityIdentity);
			WriteSanitizedField(csv, item.LocalInterchangeId);
			WriteSanitizedField(csv, item.ErrorCode);

			csv.EndRecord();
		}

		/// <summary>
		/// Formats the end date time.
		/// </summary>
		/// <param name="endDateTime">The end date time.</param>
		/// <returns></returns>
		private static string FormatEndDateTime(DateTime? endDateTime)
		{
			// String interpolation formats with the thread's current culture rather than the
			// writer's configured culture, because the value reaches WriteSanitizedField already
			// as a string; a null end time gives an empty cell.
			return endDateTime.HasValue ? $"{endDateTime.Value}" : string.Empty;
		}

		/// <summary>
		/// Formats the end date time local.
		/// </summary>
		/// <param name="endDateTime">The end date time.</param>
		/// <returns></returns>
		private static string FormatEndDateTimeLocal(DateTime? endDateTime)
		{
			// Converts to server local time before formatting; a missing end time stays an empty
			// cell rather than becoming a converted default value.
			return endDateTime.HasValue ? $"{endDateTime.Value.ToLocalTime()}" : string.Empty;
		}

		/// <summary>
		/// Formats the comments for CSV.
		/// </summary>
		/// <param name="comments">The comments.</param>
		/// <returns></returns>
		private static string FormatCommentsForCsv(List<Comment> comments)
		{
			// A null list and an empty list both give an empty cell.
			if (comments == null || comments.Count == 0)
			{
				return string.Empty;
			}

			StringBuilder comment = new StringBuilder();
			var commentNumber = 1;
			foreach (var c in comments)
			{
				// Each comment becomes one line of "#" and its 1-based number, tab, text, tab,
				// author, tab, creation value, ended by Environment.NewLine; the leading "#" means
				// the formula-prefix check never adds a quote to this cell.
				comment.Append("#")
					.Append(commentNumber++)
					.Append("\t")
					.Append(c.Text)
					.Append("\t")
					.Append(c.CreatedBy)
					.Append("\t")
					.Append(c.Created)
					.AppendLine();
			}

			return comment.ToString();
		}

		/// <summary>
		/// Gets the CSV file as a Transfer object.
		/// </summary>
		/// <param name="data">The CSV data.</param>
		/// <param name="filename">The filename.</param>
		/// <returns>Transfer object containing the compressed CSV file.</returns>
		private Transfer GetCsvFile(string data, string filename)
		{
			// Size is later set from the compressed bytes, not from the length of the CSV text.
			var file = new Transfer
			{
				ContentType = "text/csv",
				Format = FileFormat.GZip,
				Name = filename
			};

			using (MemoryStream memoryStreamTemp = new MemoryStream())
			{
				// Compress data
				using (var gzip = new GZipStream(memoryStreamTemp, CompressionMode.Compress))
				{
					// The CSV text is turned into a readable stream that CopyTo pumps into the
					// compressor.
					CopyTo(Strings.GenerateStreamFromString(data), gzip);
				}
				// ToArray runs after the gzip block is disposed, which writes the final compressed
				// block and footer; MemoryStream.ToArray still returns the bytes even though
				// closing the gzip stream also closed the memory stream.
				var compressedBytes = memoryStreamTemp.ToArray();

				file.Size = compressedBytes.Length;
				file.Content = compressedBytes;
			}

			return file;
		}

		/// <summary>Copies to.</summary>
		/// <param name="src">The source.</param>
		/// <param name="dest">The dest.</param>
		private static void CopyTo(Stream src, Stream dest)
		{
			// Copies in 4096-byte chunks until Read returns 0; only cnt bytes are written each
			// pass, so a short final read does not copy stale buffer contents.
			var bytes = new byte[4096];

			int cnt;

			while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
			{
				dest.Write(bytes, 0, cnt);
			}
		}

		/// <summary>
		/// Sanitizes a value for CSV export to prevent formula injection.
		/// </summary>
		/// <param name="value">The value to sanitize.</param>
		/// <returns>Sanitized value safe for CSV export.</returns>
		private static string SanitizeCsvValue(string value)
		{
			// Null becomes an empty string, and an empty string is returned unchanged.
			if (string.IsNullOrEmpty(value))
				return value ?? string.Empty;

			// If already sanitized (starts with single quote), return as-is
			if (value.Length > 0 && value[0] == '\'')
				return value;

			// Common CSV injection characters that need protection
			var trimmed = value.TrimStart(' ', '\t');
			// Leading spaces and tabs are skipped only to find the first significant character,
			// and the quote is prefixed to the untrimmed value, so "  =SUM(A1)" becomes "'
			// =SUM(A1)" and "-5" becomes "'-5"; a value already starting with a quote is returned
			// as is, so applying the guard twice adds only one quote.
			if (trimmed.Length > 0)
			{
				var firstChar = trimmed[0];
				// Prefix with single quote to prevent formula execution in Excel/Sheets
				if (firstChar == '=' || firstChar == '+' || firstChar == '-' || firstChar == '@')
				{
					return "'" + value;
				}
			}

			return value;
		}

		/// <summary>
		/// Creates a properly configured CSV writer with CSV injection protection.
		/// </summary>
		/// <param name="csvString">The string writer.</param>
		/// <param name="delimiter">The delimiter character.</param>
		/// <returns>Configured CSV writer.</returns>
		private CsvWriter CreateCsvWriter(StringWriter csvString, string delimiter)
		{
			// Only the first character of delimiter is used as the separator, so ";;" behaves like
			// ";" and an empty string throws IndexOutOfRangeException.
			var config = new CsvWriterOptions
			{
				Separator = delimiter[0],
				FormatProvider = Cultures.TryCultureOrCurrent(_settings.CultureInfo),
				// SECURITY: Enable CSV injection protection to prevent formula execution
				// Sanitize fields that start with dangerous characters: =, +, -, @
				ValidateFieldCount = false,
				Injection = CsvInjection.Escape
			};

			return CsvWriter.Create(csvString, config, true);
		}

		/// <summary>
		/// Writes a sanitized field to CSV, formatting values with the configured culture.
		/// </summary>
		/// <param name="csv">The CSV writer.</param>
		/// <param name="value">The field value — string, IFormattable, or any other type (written as-is).</param>
		private static void WriteSanitizedField(CsvWriter csv, object value)
		{
			// Only string values pass through SanitizeCsvValue; IFormattable values are formatted
			// first and then written without it.
			if (value is string text)
			{
				csv.WriteField(SanitizeCsvValue(text));
				return;
			}

			// For IFormattable types (int, double, DateTime, decimal, long, etc.) force the
			// configured culture so the export does not vary by server locale.
			if (value is IFormattable formattable)
			{
				// A null format string selects each type's general format, with the writer's
				// FormatProvider supplying the culture; e.g. a decimal 1234.5 under a German
				// culture is written as 1234,5.
				csv.WriteField(formattable.ToString(null, csv.Options.FormatProvider));
				return;
			}

			// Non-string non-formattable fields (null, KeyValuePair, etc.) — write as-is.
			csv.WriteField(value);
		}

		/// <summary>
		/// Comparers the type of the port.
		/// </summary>
		/// <param name="portType">Type of the port.</param>
		/// <param name="type">The type.</param>
		/// <returns></returns>
		private static bool ComparerPortType(SuspendedInstansesPortType portType, int type)
		{
			// Returns true only for the pairs Receive with ReceiveLocation, Send with SendPort and
			// Orchestration with Orchestration; every other combination returns false.
			if (portType == SuspendedInstansesPortType.Receive && type == BizTalkCategories.ReceiveLocation)
			{
				return true;
			}
			else if (portType == SuspendedInstansesPortType.Send && type == BizTalkCategories.SendPort)
			{
				return true;
			}
			else if (portType == SuspendedInstansesPortType.Orchestration && type == BizTalkCategories.Orchestration)
			{
				return true;
			}
			return false;
		}

		private void CreateInstancesMetrics(List<BizTalkService> applicationServices, IGrouping<string, MessageBoxServiceInstance> instancesByApplication)
		{
			// One timestamp is taken before the loop, so every statistic from this pass shares the
			// same LogDateTime and the records line up as one sample.
			var now = DateTime.UtcNow;
			foreach (var applicationService in applicationServices)
			{
				var instancesStatistic = CreateInstanceStatistic(applicationService, now);
				// The filter is lazy, so each count below enumerates the group again; a service
				// with no matching instances gets zero for every state.
				var instancesByApplicationService = instancesByApplication.Where(i => i.ServiceTypeID == applicationService.Id);

				PopulateInstanceCounts(instancesStatistic, instancesByApplicationService);

				// Results build up in _instancesStatistics across calls until
				// ResetInstancesMetrics replaces the list.
				_instancesStatistics.Add(instancesStatistic);
			}
		}

		/// <summary>
		/// Creates an instance statistic with basic information.
		/// </summary>
		private InstancesStatistic CreateInstanceStatistic(BizTalkService applicationService, DateTime now)
		{
			return new InstancesStatistic
			{
				LogDateTime = now,
				ApplicationId = applicationService.ApplicationId,
				ServiceId = applicationService.Id
			};
		}

		/// <summary>
		/// Populates instance counts for a given instance statistic.
		/// </summary>
		private static void PopulateInstanceCounts(InstancesStatistic instancesStatistic, IEnumerable<MessageBoxServiceInstance> instancesByApplicationService)
		{
			// A null sequence leaves every count at its default value.
			if (instancesByApplicationService == null)
			{
				return;
			}

			SetSuspendedResumableCount(instancesStatistic, instancesByApplicationService);
			SetSuspendedNotResumableCount(instancesStatistic, instancesByApplicationService);
			SetActiveInstancesCount(instancesStatistic, instancesByApplicationService);
			SetDehydratedInstancesCount(instancesStatistic, instancesByApplicationService);
			SetScheduledInstancesCount(instancesStatistic, instancesByApplicationService);
			SetReadyToRunInstancesCount(instancesStatistic, instancesByApplicationService);
		}

		/// <summary>
		/// Sets suspended resumable instances count.
		/// </summary>
		private static void SetSuspendedResumableCount(InstancesStatistic instancesStatistic, IEnumerable<MessageBoxServiceInstance> instancesByApplicationService)
		{
			var instances = instancesByApplicationService.Where(i => i.InstanceStatus == InstanceStatus.Suspended);
			if (instances != null)
			{
				instancesStatistic.SuspendedResumableInstances = instances.Count();
			}
		}

		/// <summary>
		/// Sets suspended not resumable instances count.
		/// </summary>
		private static void SetSuspendedNotResumableCount(InstancesStatistic instancesStatistic, IEnumerable<MessageBoxServiceInstance> instancesByApplicationService)
		{
			var instances = instancesByApplicationService.Where(i => i.InstanceStatus == InstanceStatus.SuspendedNotResumable);
			if (instances != null)
			{
				instancesStatistic.SuspendedNotResumableInstances = instances.Count();
			}
		}

		/// <summary>
		/// Sets active instances count.
		/// </summary>
		private static void SetActiveInstancesCount(InstancesStatistic instancesStatistic, IEnumerable<MessageBoxServiceInstance> instancesByApplicationService)
		{
			var instances = instancesByApplicationService.Where(i => i.InstanceStatus == InstanceStatus.Active);
			if (instances != null)
			{
				instancesStatistic.ActiveInstances = instances.Count();
			}
		}

		/// <summary>
		/// Sets dehydrated orchestration instances count.
		/// </summary>
		private static void SetDehydratedInstancesCount(InstancesStatistic instancesStatistic, IEnumerable<MessageBoxServiceInstance> instancesByApplicationService)
		{
			var instances = instancesByApplicationService.Where(i => i.InstanceStatus == InstanceStatus.Dehydrated);
			if (instances != null)
			{
				instancesStatistic.DehydratedOrchestrationInstances = instances.Count();
			}
		}

		/// <summary>
		/// Sets scheduled instances count.
		/// </summary>
		private static void SetScheduledInstancesCount(InstancesStatistic instancesStatistic, IEnumerable<MessageBoxServiceInstance> instancesByApplicationService)
		{
			// Scheduled instances are selected by comparing the status's integer value with 256
			// instead of a named InstanceStatus member.
			var instances = instancesByApplicationService.Where(i => (int)i.InstanceStatus == 256);
			if (instances != null)
			{
				instancesStatistic.ScheduledInstances = instances.Count();
			}
		}

		/// <summary>
		/// Sets ready to run instances count.
		/// </summary>
		private static void SetReadyToRunInstancesCount(InstancesStatistic instancesStatistic, IEnumerable<MessageBoxServiceInstance> instancesByApplicationService)
		{
			var instances = instancesByApplicationService.Where(i => i.InstanceStatus == InstanceStatus.ReadyToRun);
			if (instances != null)
			{
				instancesStatistic.ReadyToRunInstances = instances.Count();
			}
		}

		/// <summary>
		/// Gets the instances metrics.
		/// </summary>
		/// <returns></returns>
		public List<InstancesStatistic> GetInstancesMetrics()
		{
			// Returns the live list, not a copy, so callers also see entries added after this
			// call.
			return _instancesStatistics;
		}

		/// <summary>
		/// Reset instances metrics
		/// </summary>
		public void ResetInstancesMetrics()
		{
			// A new list is assigned rather than clearing the old one, so a list obtained earlier
			// from GetInstancesMetrics keeps its contents.
			_instancesStatistics = new List<InstancesStatistic>();
		}

		/// <summary>
		/// Gets the application services.
		/// </summary>
		/// <param name="services">The services.</param>
		/// <param name="applicationId">The application identifier.</param>
		/// <returns></returns>
		internal static List<BizTalkService> GetApplicationServices(List<BizTalkService> services, int applicationId)
		{
			// Returns a new list of the services whose ApplicationId matches, in input order; a
			// null services list makes the LINQ call throw ArgumentNullException.
			return services.Where(s => s.ApplicationId == applicationId).ToList();
		}

		/// <summary>
		/// Gets the unique name and count.
		/// </summary>
		/// <param name="result">The result.</param>
		/// <param name="resourceName">Name of the resource.</param>
		/// <param name="nameCount">The name count.</param>
		/// <returns></returns>
		private static string GetUniqueNameAndCount(IEnumerable<string> result, string resourceName, out int nameCount)
		{
			var count = 0;
			// Checks the bare name first, then "name [1]", "name [2]" and so on, comparing
			// case-insensitively, until a free form is found; e.g. with "Orch" and "Orch [1]"
			// taken, "orch" stops at count 2 and returns "orch [2]".
			while (result.Any(r => string.Compare(r, resourceName + AppendCount(count), true) == 0))
			{
				count++;
			}

			nameCount = count;

			if (count > 0)
			{
				return $"{resourceName} [{count}]";
			}

			// Null signals that the bare name is free, and the caller then keeps the original
			// name.
			return null;
		}

		/// <summary>
		/// Appends the count.
		/// </summary>
		/// <param name="count">The count.</param>
		/// <returns></returns>
		private static string AppendCount(int count)
		{
			// Count 0 yields no suffix, so the first check tests the bare name.
			if (count > 0)
			{
				return $" [{count}]";
			}

			return string.Empty;
		}

		/// <summary>
		/// Converts the instances to line int dataset.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="history">The history.</param>
		/// <param name="instanceStatus">Instance status.</param>
		/// <returns></returns>
		internal static List<LineDoubleDataSet> ConvertInstancesToLineIntDataSet(string key, List<IStatistic> history, InstanceStatus instanceStatus)
		{
			var dataSets = new List<LineDoubleDataSet>();

			// Null or empty history gives an empty list; otherwise exactly one orange data set
			// labelled with key is returned.
			if (history != null && history.Count > 0)
			{
				var dataSet = new LineDoubleDataSet()
				{
					label = key,
					data = new List<double>()
				};

				dataSet.SetColor(GallerelColor.Orange);

				if (instanceStatus == InstanceStatus.Suspended)
				{
					// Each history entry adds one point in list order; the foreach cast throws
					// InvalidCastException if an entry is not an InstancesStatistic.
					foreach (InstancesStatistic item in history)
					{
						dataSet.data.Add(item.SuspendedResumableInstances);
					}
				}
				else if (instanceStatus == InstanceStatus.SuspendedNotResumable)
				{
					foreach (InstancesStatistic item in history)
					{
						dataSet.data.Add(item.SuspendedNotResumableInstances);
					}
				}

				dataSets.Add(dataSet);
			}

			return dataSets;
		}

		/// <summary>
		/// Gets the physic identifier.
		/// </summary>
		/// <param name="messageContext">The message context.</param>
		/// <param name="contentType">Type of the content.</param>
		/// <param name="prefix">The prefix.</param>
		/// <returns></returns>
		internal static string GetPhysicalId(List<ContextProperty> messageContext, string contentType, string prefix)
		{
			// This is an exact, case-sensitive match; only the message body looks at context
			// properties, and every other part goes straight to the content-type name.
			if (prefix == "body")
			{
				// An MSMQ Label, when present, takes precedence over a received file name and is
				// returned unchanged.
				var propMsmq = messageContext.FirstOrDefault(mc => Strings.Compare(mc.Namespace, "http://schemas.microsoft.com/BizTalk/2003/msmq-properties", true) && Strings.Compare(mc.Property, "Label", true));
				if (propMsmq != null)
				{
					return propMsmq.Value;
				}

				var path = messageContext.FirstOrDefault(mc => Strings.Compare(mc.Namespace, "http://schemas.microsoft.com/BizTalk/2003/file-properties", true) && Strings.Compare(mc.Property, "ReceivedFileName", true));
				if (path != null)
				{
					try
					{
						// Only the file name is kept, so a received path ending in "order.xml"
						// gives "order.xml"; a value with characters invalid in a path throws in
						// .NET Framework and is caught, so the content-type name is used instead.
						return Path.GetFileName(path.Value);
					}
					catch
					{
						// Fall back to a name based on the content type
					}
				}
			}

			var extension = "out";

			// Matching is exact and case-sensitive, so a value with parameters such as "text/xml;
			// charset=utf-8", or a null content type, keeps the default "out".
			switch (contentType)
			{
				case "text/xml":
					extension = "xml";
					break;

				case "application/json":
					extension = "json";
					break;

				case "image/x-compressed":
					extension = "zip";
					break;

				case "application/pdf":
					extension = "pdf";
					break;

				case "application/png":
					extension = "png";
					break;

				case "application/gif":
					extension = "gif";
					break;

				case "application/jpeg":
					extension = "jpeg";
					break;

				case "application/bmp":
					extension = "bmp";
					break;

				case "application/rar":
					extension = "rar";
					break;

				case "image/x-icon":
					extension = "ico";
					break;

				default:
					break;
			}

			// For example, prefix "part1" with "application/json" gives "part1.json", and "body"
			// with an unknown type and no usable context gives "body.out".
			return prefix + "." + extension;
		}

		/// <summary>
		/// Creates the instance resources for application.
		/// </summary>
		/// <param name="applicationId">The application identifier.</param>
		/// <param name="services">The services.</param>
		/// <param name="hasOrchestration">if set to <c>true</c> [has orchestration].</param>
		/// <returns></returns>
		private List<Resource> CreateInstanceResourcesForApplication(int applicationId, List<BizTalkService> services, bool hasOrchestration = true)
		{
			var resources = new List<Resource>();

			try
			{
				// InstancesByService chooses between resources for each service and one set of
				// resources for the whole application.
				if (_settings.InstancesByService)
				{
					CreateResourcesByService(applicationId, services, hasOrchestration, resources);
				}
				else
				{
					CreateResourcesForApplication(applicationId, hasOrchestration, resources);
				}
			}
			catch (Exception ex)
			{
				// Any exception is logged and swallowed, so the caller receives whatever resources
				// were added before the failure, possibly an empty list.
				LogError("Exception occurred while creating resources for service instances.", ex);
			}

			return resources;
		}

		/// <summary>
		/// Creates resources by service.
		/// </summary>
		private void CreateResourcesByService(int applicationId, List<BizTalkService> services, bool hasOrchestration, List<Resource> resources)
		{
			// Only orchestration names are tracked, so duplicate detection never involves receive
			// or send ports.
			var orchestrationNames = new List<string>();

			// Sorting by name and then by descending version gives the highest version of an
			// orchestration its plain name, while older versions get "[1]", "[2]" and so on;
			// services of any other type are skipped.
			foreach (var service in services.OrderBy(s => s.Name).ThenByDescending(s => s.Version))
			{
				if (service.Type == BizTalkCategories.Orchestration)
				{
					ProcessOrchestrationService(service, orchestrationNames, applicationId, hasOrchestration, resources);
				}
				else if (service.Type == BizTalkCategories.ReceivePort)
				{
					AddReceivePortResources(service, applicationId, resources);
				}
				else if (service.Type == BizTalkCategories.SendPort)
				{
					AddSendPortResources(service, applicationId, resources);
				}
			}
		}

		/// <summary>
		/// Processes orchestration service and ensures unique naming.
		/// </summary>
		private void ProcessOrchestrationService(BizTalkService service, List<string> orchestrationNames, int applicationId, bool hasOrchestration, List<Resource> resources)
		{
			// Names are checked against those already taken in this pass, including renamed forms,
			// so a third version is compared against both "Name" and "Name [1]".
			var newName = GetUniqueNameAndCount(orchestrationNames, service.Name, out var count);
			if (newName != null)
			{
				// NewName is set on the caller's service object, so the renamed form stays on it
				// after this method returns.
				service.NewName = newName;
				orchestrationNames.Add(newName);
			}
			else
			{
				orchestrationNames.Add(service.Name);
			}

			AddOrchestrationResources(service, applicationId, hasOrchestration, resources);
		}

		/// <summary>
		/// Adds resources for orchestrations.
		/// </summary>
		private void AddOrchestrationResources(BizTalkService service, int applicationId, bool hasOrchestration, List<Resource> resources)
		{
			// Each enabled threshold adds one resource, up to six per orchestration; the
			// dehydrated resource also requires hasOrchestration, while the others ignore it.
			if (_settings.SuspendedInstancesThreshold.Enabled)
			{
				resources.Add(CreateResource(service.GetName("Suspended instance(s) (resumable)"), BizTalkCategories.Orchestration_SuspendedInstanceResumable, applicationId, "SUSPENDED_INSTANCES_RESUMABLE"));
			}

			if (_settings.DehydratedInstancesThreshold.Enabled && hasOrchestration)
			{
				resources.Add(CreateResource(service.GetName("Dehydrated orchestration instance(s)"), BizTalkCategories.Orchestration_Dehydrated, applicationId, "DEHYDRATED_ORCHESTRATION_INSTANCES"));
			}

			if (_settings.ActiveInstancesThreshold.Enabled)
			{
				resources.Add(CreateResource(service.GetName("Active instance(s)"), BizTalkCategories.Orchestration_Active, applicationId, "ACTIVE_INSTANCES"));
			}

			if (_settings.ScheduledInstancesThreshold.Enabled)
			{
				resources.Add(CreateResource(service.GetName("Scheduled instance(s)"), BizTalkCategories.Orchestration_Scheduled, applicationId, "SCHEDULED_INSTANCES"));
			}

			if (_settings.ReadyToRunInstancesThreshold.Enabled)
			{
				resources.Add(CreateResource(service.GetName("Ready to run instance(s)"), BizTalkCategories.Orchestration_ReadyToRun, applicationId, "READYTORUN_INSTANCES"));
			}

			if (_settings.RetryingInstancesThreshold.Enabled)
			{
				resources.Add(CreateResource(service.GetName("Retrying instance(s)"), BizTalkCategories.Orchestration_Retrying, applicationId, "RETRYING_INSTANCES"));
			}
		}
	}
}
