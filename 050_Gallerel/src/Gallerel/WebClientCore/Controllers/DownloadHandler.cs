/*
 * Builds file downloads for the web client: a cached JSON document looked up by key, a zip of
 * event message bodies fetched one by one from the API, an export whose stream and file name come
 * back from a POST, and CSV text for flow search results. For a batch zip, each event first needs
 * its flow event details and then its body stream. Failures are logged and the event is skipped,
 * except a 404 on the body, which still adds an entry with no reader. CSV output takes three calls
 * on one StringWriter: BeginCSV writes the header row and returns the writer, AppendCSV adds the
 * event rows, and DownloadCSV turns the text into a file. The set of reported missing event
 * details belongs to the controller instance, so a warning repeats only when a new instance is
 * used.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common.Generic;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Helpers;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Processes;
using CsvHelper;
using CsvHelper.Configuration;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Api.v4.FlowEventDetails;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Log;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Gallerel.WebClientCore.Controllers
{
	public class DownloadHandler : Controller
	{
		private const string TABDELIMITER = "\t";
		private readonly ILogger<DownloadHandler> _logger;
		private readonly GetDataService _getDataService;
		/// <summary>
		/// Event detail names already warned about, compared ignoring case; HashSet.Add returns
		/// false for a name already present, so each missing name is logged only once for this
		/// instance.
		/// </summary>
		private readonly HashSet<string> _reportedMissingEventDetails = new(StringComparer.OrdinalIgnoreCase);

		public DownloadHandler(ILogger<DownloadHandler> logger, GetDataService getDataService)
		{
			_logger = logger;
			_getDataService = getDataService;
		}

		[HttpGet]
		[Authorize(Policy = "Authenticated")]
		public ActionResult Download(string file)
		{
			Cache cache = new();
			// A null result means nothing is stored under this key, either because it was never
			// stored or because it is no longer there, and that case gets the 404 partial view.
			var downloadModel = (DownloadModel)cache.Get(file);

			if (downloadModel == null)
			{
				ViewBag.Message = "The file '" + file + "' could not be found any more, download must begin within 60 seconds";
				ViewBag.StatusCode = 404;
				Response.StatusCode = 404;

				return PartialView("Error/404");
			}
			else
			{
				// The Data string is turned into a stream and always served as application/json,
				// under the stored file name whatever its extension.
				return File(Strings.GenerateStreamFromString(downloadModel.Data), "application/json", downloadModel.Filename);
			}
		}

		public async Task<ActionResult> DownloadAsync(DownloadBatch batch)
		{
			// Every API URL below needs the log view id, so without one nothing can be fetched and
			// an empty result is returned.
			if (!batch.LogView.LogViewId.HasValue)
			{
				_logger.LogError("Batch download is missing log view id");
				return new EmptyResult();
			}

			var logViewId = batch.LogView.LogViewId.Value;
		var messageDict = new List<EventMessageBodyStream>();

			foreach (EventItem messageActionItem in batch.Messages)
			{
				// Built before the try so that every catch block can include it in its log entry.
				var requestUri = $"api/LogEvents/Body?logViewId={logViewId}&eventId={messageActionItem.EventId}&logDatabaseId={messageActionItem.LogDatabaseId}";
				try
				{
				// Details are fetched first; if they come back null the event is skipped and its
				// body is never requested.
				var multiStackKeyDataApiCollection = await _getDataService.GetDataInApiCollection(
					$"api/Search/FlowEvent?logViewId={logViewId}&eventId={messageActionItem.EventId}&logDatabaseId={messageActionItem.LogDatabaseId}");
				var flowEvent = multiStackKeyDataApiCollection?.ToObject<FlowEventDetailsEvent>();

				if (flowEvent == null)
				{
					_logger.LogWarning(
						"Flow event details were not found for event {eventId} in log database {logDatabaseId}; skipping batch download item",
						messageActionItem.EventId,
						messageActionItem.LogDatabaseId);
					continue;
				}

				// This inner try catches only a 404 from the body request; any other
				// HttpRequestException goes to the outer handler, which logs it and drops the
				// event.
				try
				{
					var (contentType, fileName, _, stream) = await _getDataService.GetDataAsStreamAsync(requestUri);

					if (stream == null)
					{
						_logger.LogError(
							"Received an empty message body stream for event {eventId} in log database {logDatabaseId} from {requestUri}",
							messageActionItem.EventId,
							messageActionItem.LogDatabaseId,
							requestUri);
						continue;
					}

					// The reader wraps the open response stream and is read later, when
					// MessagePackageStream builds the zip.
					var streamReader = new StreamReader(stream);
					messageDict.Add(new EventMessageBodyStream
					{
						Event = flowEvent,
						StreamReader = streamReader,
						ContentType = contentType,
						FileName = fileName
					});
				}
				catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
				{
					_logger.LogWarning(
						ex,
						"Message body was not found for event {eventId} in log database {logDatabaseId} using {requestUri}",
						messageActionItem.EventId,
						messageActionItem.LogDatabaseId,
						requestUri);

					// A missing body does not drop the event: it is still packaged, with a null
					// reader, a null content type and an empty file name.
					messageDict.Add(new EventMessageBodyStream
					{
						Event = flowEvent,
						StreamReader = null,
						ContentType = null,
						FileName = string.Empty
					});

					continue;
				}
			}
			catch (HttpRequestException ex)
			{
				_logger.LogError(
					ex,
					"Error preparing batch download for event {eventId} in log database {logDatabaseId} using {requestUri}",
						messageActionItem.EventId,
						messageActionItem.LogDatabaseId,
						requestUri);
				}
				catch (Exception ex)
				{
					_logger.LogError(
						ex,
						"Unexpected error preparing batch download for event {eventId} in log database {logDatabaseId} using {requestUri}",
						messageActionItem.EventId,
						messageActionItem.LogDatabaseId,
						requestUri);
				}
			}

			// This count is zero when batch.Messages was empty or when every event was skipped by
			// the checks and catches above.
			if (messageDict.Count == 0)
			{
				_logger.LogWarning(
					"Batch download did not produce any downloadable messages for log view {logViewId}",
					logViewId);
				return new EmptyResult();
			}

			var dateTime = DateTime.Now;
			// The zip name uses local time as year-month-day, then hours, minutes and seconds with
			// no separators, and it is passed through CleanFileName along with the log view name.
			return File(MessageActions.MessagePackageStream(messageDict, batch.UseOriginalFilenames), "application/zip", MessageActions.CleanFileName($"SearchResult-{batch.LogView.Name}-{dateTime:yyyy-MM-dd HHmmss}.zip"));
		}

		// Substitutes the Artifact Renaming property to it's Name if left blank
		public static string ArtifactRenamingOrName(IRepositoryItem item)
		{
			// A renaming made only of whitespace counts as blank, so Name is returned instead.
			if (!string.IsNullOrWhiteSpace(item.ArtifactRenaming))
			{
				return item.ArtifactRenaming;
			}

			return item.Name;
		}

		internal async Task<ActionResult> ExportEventsAsync(DownloadBatch batch)
		{
			// LogViewId is nullable; a null value interpolates as an empty string, so the query
			// parameter is sent with no value.
			var url = $"api/message/ExportEvents?logViewId={batch.LogView.LogViewId}";

			// The selected messages are serialized with Newtonsoft.Json as the POST body, and the
			// response stream is passed straight through to the client.
			var (stream, headers) = await _getDataService.PostDataAsStreamAsync(url, Newtonsoft.Json.JsonConvert.SerializeObject(batch.Messages));
			string filename = "";
			string contentType = headers["Content-Type"];
			string contentDisposition = headers["Content-Disposition"];
				
			if (contentDisposition != null)
			{
				ContentDispositionHeaderValue contentDispositionHeaderValue = ContentDispositionHeaderValue.Parse(contentDisposition);
				// The RFC 5987 encoded FileNameStar is preferred; the plain FileName is parsed
				// with its surrounding quotes, so they are stripped before use.
				if (!string.IsNullOrEmpty(contentDispositionHeaderValue.FileNameStar))
				{
					filename = contentDispositionHeaderValue.FileNameStar;
				}
				else if (!string.IsNullOrEmpty(contentDispositionHeaderValue.FileName))
				{
					filename = contentDispositionHeaderValue.FileName.Replace("\"", "");
				}
			}

		// When there is no Content-Disposition header, the file is returned with an empty file
		// name.
		return File(stream, contentType, filename);
	}

	// BeginCSV Writes the headers and returns a csv that can be added events to
	internal CsvWriter BeginCSV(FlowSearchResultViewModel model, StringWriter csvString, string delimiter = ";")
		{
			// The delimiter defaults to a semicolon; the current culture is given to CsvHelper for
			// anything it formats.
			var config = new CsvConfiguration(CultureInfo.CurrentCulture)
			{
				Delimiter = delimiter
			};

			// With leaveOpen set to false, disposing this CsvWriter also disposes csvString.
			var csv = new CsvWriter(csvString, config, false);

			// Write columns
			foreach (DisplayField displayField in model.Columns)
			{
				// Header names come from GetColumnName in the same column order that
				// CSVLogFlowSearchResultRow uses, so headers and data fields line up.
				csv.WriteField(GetColumnName(displayField));
			}

			csv.NextRecord();

			return csv;
		}

		// Adds events to csv where the FlowSearchResultViewModel is a result of a Flow Search
		internal void AppendCSV(FlowSearchResultViewModel model, CsvWriter csv)
		{
			// Search result group by?
			if (model.IsSearchResultGroupBy)
			{
				// The running index counts events across all groups: with groups of 3 and 2
				// events, the first starts at 0 and the second at 3.
				var index = 0;

				// Write rows
				foreach (FlowSearchResultGroupBy flowSearchOperationsItemGroup in model.SearchResultGroupBy)
				{
					CSVLogFlowSearchResultGroup(csv, new FlowSearchResultGroupViewModel
					{
						LogView = model.LogView,
						Columns = model.Columns,
						Group = flowSearchOperationsItemGroup,
						GroupByField = model.GroupByField,
						IndexStart = index,
						IsPrintMode = true,
					});

					index += flowSearchOperationsItemGroup.Events.Count;
				}
			}
			else
			{
				var index = 0;

				// Write rows
				foreach (FlowSearchResultEvent flowSearchOperationsItem in model.SearchResult)
				{
					// Without grouping, every event gets group 0 and consecutive indexes 0, 1, 2
					// and so on.
					CSVLogFlowSearchResultRow(csv, new FlowSearchResultRowViewModel
					{
						LogView = model.LogView,
						Columns = model.Columns,
						Event = flowSearchOperationsItem,
						FlowSearchGroup = 0, // It does not matter for group # in CSV download
						Index = index++,
						IsPrintMode = true,
					});
				}
			}
		}

		// DownloadCSV exports the CSVString as a Stream
		internal ActionResult DownloadCSV(StringWriter csvString)
		{
			// A new GUID in the name keeps every download name distinct.
			string filename = "SearchResult-" + Guid.NewGuid() + ".csv";

			MemoryStream streamCSV = new();
			// Encoding.GetBytes writes no byte order mark, so the file is plain UTF-8 text sent as
			// text/plain.
			var csvTmp = Encoding.UTF8.GetBytes(csvString.ToString());
			streamCSV.Write(csvTmp, 0, csvTmp.Length);
			// Rewinding is required: after Write the position is at the end, and the file result
			// would otherwise read nothing.
			streamCSV.Seek(0, SeekOrigin.Begin);

			return File(streamCSV, "text/plain", filename); //Returning file
		}

		private static string GetColumnName(DisplayField displayField)
		{
			// A non-blank renaming wins over the type's own name; an unsupported column type
			// throws, and since BeginCSV calls this for every column, that aborts the whole
			// export.
			if (!string.IsNullOrWhiteSpace(displayField.ArtifactRenaming))
			{
				return displayField.ArtifactRenaming;
			}

			if (displayField.DisplayFieldType == DisplayFieldType.EventDetail)
			{
				return displayField.EventDetail.DisplayName;
			}

			if (displayField.DisplayFieldType == DisplayFieldType.EventComment)
			{
				return displayField.EventComment.DisplayName;
			}

			if (displayField.DisplayFieldType == DisplayFieldType.SearchField)
			{
				return displayField.SearchField.Name;
			}

			if (displayField.DisplayFieldType == DisplayFieldType.Repository)
			{
				return displayField.Repository.DisplayName;
			}

			throw new NotImplementedException($"CSV support for column of type: {displayField.DisplayFieldType} is not implemented");
		}

		private void CSVLogFlowSearchResultRow(CsvWriter csv, FlowSearchResultRowViewModel model)
		{
			foreach (DisplayField column in model.Columns)
			{
				// Starts empty so that every column writes a field, even when no branch matches,
				// which keeps each row as wide as the header.
				var row = "";

				if (column.DisplayFieldType == DisplayFieldType.EventDetail)
				{
					// Names are matched case-sensitively against this fixed list; any other name
					// falls through to the lookup by name near the end.
					if (column.EventDetail.Name == "LogDateTime")
					{
						// Converted to UTC with milliseconds and a trailing Z, the same format
						// FormatCsvValue uses for dates.
						row = model.Event.LogDateTime.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss.fffZ");
					}
					else if (column.EventDetail.Name == "LogStatusId")
					{
						row = $"{model.Event.LogStatusId}";

						if (model.Event.LogStatusCode != null)
						{
							// A description is put before the id, so id 5 with description "X"
							// becomes "X (5)".
							row = model.Event.LogStatusCode.Description + " (" + row + ")";
						}
					}
					else if (column.EventDetail.Name == "ProcessingState")
					{
						row = NameHelper.GetProcessingStateText(model.Event.ProcessingState);
					}
					else if (column.EventDetail.Name == "EndPointDirection")
					{
						row = NameHelper.GetDirectionText((Direction)model.Event.EndpointDirection);
					}
					else if (column.EventDetail.Name == "EventDirection")
					{
						row = NameHelper.GetEventDirectionText(model.Event.EventDirection);
					}
					else if (column.EventDetail.Name == "SequenceNo")
					{
						row = $"{model.Event.SequenceNo}";
					}
					else if (column.EventDetail.Name == "EndPointName")
					{
						row = model.Event.EndpointName;
					}
					else if (column.EventDetail.Name == "EndPointURI")
					{
						row = model.Event.EndpointUri;
					}
					else if (column.EventDetail.Name == "EventNumber")
					{
						row = $"{model.Event.EventNumber}";
					}
					else if (column.EventDetail.Name == "LocalInterchangeId")
					{
						// LocalInterchangeId
						if (model.Event.LocalInterchangeId.HasValue)
						{
							row = $"{model.Event.LocalInterchangeId.Value}";
						}
						else
						{
							row = "";
						}
					}
					else if (column.EventDetail.Name == "AgentSourceId")
					{
						if (model.Event.EndPoint != null)
						{
							// This column shows the endpoint's log agent name, not an id, and
							// stays empty when the event has no EndPoint.
							row = model.Event.EndPoint.LogAgent.Name;
						}
					}
					else if (column.EventDetail.Name == "LogText")
					{
						if (!string.IsNullOrWhiteSpace(row = model.Event.LogText))
						{
							row = model.Event.LogText;
						}
					}
					else if (column.EventDetail.Name == "OriginalMessageTypeName")
					{
						row = model.Event.OriginalMessageTypeName;
					}
					else if (column.EventDetail.Name == "ProcessName")
					{
						row = model.Event.ProcessName;
					}
					else if (column.EventDetail.Name == "ProcessingMachineName")
					{
						row = model.Event.ProcessingMachineName;
					}
					else if (column.EventDetail.Name == "ProcessingModuleName")
					{
						row = model.Event.ProcessingModuleName;
					}
					else if (column.EventDetail.Name == "ProcessingModuleType")
					{
						row = model.Event.ProcessingModuleType;
					}
					else if (column.EventDetail.Name == "ProcessingTime")
					{
						// A null value gives an empty field; otherwise the value is formatted by
						// the MsToSec extension.
						row = model.Event.ProcessingTime == null ? "" : model.Event.ProcessingTime.Value.MsToSec(false);
					}
					else if (column.EventDetail.Name == "Size")
					{
						row = model.Event.Size.HasValue ? model.Event.Size.Value.SizeToTGMK(false) : "";
					}
					else if (column.EventDetail.Name == "ApplicationInterchangeId")
					{
						row = model.Event.ApplicationInterchangeId;
					}
					else if (column.EventDetail.Name == "ServiceInstanceActivityId")
					{
						row = $"{model.Event.ServiceInstanceActivityId}";
					}
					else if (column.EventDetail.Name == "ServiceInstanceSequenceNo")
					{
						row = $"{model.Event.ServiceInstanceSequenceNo}";
					}
					else if (column.EventDetail.Name == "MessageGuid")
					{
						if (model.Event.MessageGuid.HasValue)
						{
							row = $"{model.Event.MessageGuid.Value}";
						}
						else
						{
							row = "";
						}
					}
					else if (column.EventDetail.Name == "EventId")
					{
						row = $"{model.Event.EventId}";
					}
					else if (model.Event.TryGetEventDetailValue(column.EventDetail.Name, out var propertyValue))
					{
						row = FormatCsvValue(propertyValue);
					}
					else
					{
						row = string.Empty;
						// The column is still written empty, but the warning is logged only the
						// first time each name is missed.
						if (_reportedMissingEventDetails.Add(column.EventDetail.Name))
						{
							_logger.LogWarning(
								"CSV export: Event Detail '{eventDetailName}' ('{eventDetailDisplayName}') has no matching property on {eventType}. The column is exported empty. Log View {logViewId}.",
								column.EventDetail.Name,
								column.EventDetail.DisplayName,
								model.Event.GetType().Name,
								model.LogView?.LogViewId);
						}
					}
				}
				else if (column.DisplayFieldType == DisplayFieldType.SearchField)
				{
					if (model.Event.SearchFieldValues != null)
					{
						// All values of this search field on the event are joined with " | "; with
						// no values the field stays empty.
						row = CSVSearchFieldValues(column.SearchField, model.Event.SearchFieldValues, " | ");
					}
				}
				else if (column.DisplayFieldType == DisplayFieldType.EventComment)
				{
					if (column.EventComment.Name == "Created")
					{
						// Comment values are joined with "|", without spaces, and the "u" format
						// gives UTC like yyyy-MM-dd HH:mm:ssZ; Comments is enumerated without a
						// null check, so it must be non-null for comment columns.
						row = string.Join("|", model.Event.Comments.Select(e => e.Created.ToUniversalTime().ToString("u")).ToList());
					}
					else if (column.EventComment.Name == "CreatedBy")
					{
						row = string.Join("|", model.Event.Comments.Select(e => e.CreatedBy).ToList());
					}
					else if (column.EventComment.Name == "Text")
					{
						row = string.Join("|", model.Event.Comments.Select(e => e.Text).ToList());
					}
					else if (column.EventComment.Name == "TextLatest")
					{
						// Only the first comment in the list is used, and the field stays empty
						// when there are no comments.
						var comment = model.Event.Comments.FirstOrDefault();

						if (comment != null)
						{
							row = comment.Text;
						}
					}
				}
				else if (column.DisplayFieldType == DisplayFieldType.Repository)
				{
					if (column.Repository.Name == "EndPoint")
					{
						// The repository item's renaming or name is used when it exists; otherwise
						// the raw endpoint name logged on the event is used.
						row = model.Event.EndPoint != null ? ArtifactRenamingOrName(model.Event.EndPoint) : model.Event.EndpointName;
					}
					else if (column.Repository.Name == "MessageType")
					{
						row = model.Event.MessageType != null ? ArtifactRenamingOrName(model.Event.MessageType) : model.Event.OriginalMessageTypeName;
					}
					else if (column.Repository.Name == "Integrations")
					{
						row = ArtifactRenamingOrNameList(model.Event.Integrations);
					}
					else if (column.Repository.Name == "Services")
					{
						row = ArtifactRenamingOrNameList(model.Event.Services);
					}
					else if (column.Repository.Name == "Contracts")
					{
						row = ArtifactRenamingOrNameList(model.Event.Contracts);
					}
					else if (column.Repository.Name == "Systems")
					{
						row = ArtifactRenamingOrNameList(model.Event.Systems);
					}
				}

				csv.WriteField(row);
			}

			csv.NextRecord();
		}

		private static string FormatCsvValue(object? value)
		{
			// A DateTime whose Kind is Unspecified is treated as local time by ToUniversalTime;
			// values of other types use their own ToString.
			return value switch
			{
				null => string.Empty,
				DateTimeOffset dateTimeOffset => dateTimeOffset.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss.fffZ"),
				DateTime dateTime => dateTime.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss.fffZ"),
				_ => value.ToString()
			};
		}

		private string CSVSearchFieldValues(SearchField searchField, List<SearchFieldValue> searchFieldValues, string v)
		{
			var retVal = new StringBuilder();
			var isFirst = true;

			// Only values whose SearchFieldId matches this field are kept, with the separator
			// written between them and never before the first.
			foreach (SearchFieldValue sfv in searchFieldValues.Where(sfv => sfv.SearchFieldId == searchField.SearchFieldId))
			{
				if (!isFirst)
				{
					retVal.Append(v);
				}
				else
				{
					isFirst = false;
				}

				retVal.Append(sfv.Value);
			}

			return retVal.ToString();
		}

		// Appends the names in the collection seperated by " | "
		private static string ArtifactRenamingOrNameList(IEnumerable<IRepositoryItem> items)
		{
			StringBuilder sb = new();

			// A null collection yields an empty string rather than an error.
			if (items != null)
			{
				var isFirst = true;

				foreach (IRepositoryItem item in items)
				{
					if (!isFirst)
					{
						sb.Append(" | ");
					}
					else
					{
						isFirst = false;
					}

					sb.Append(ArtifactRenamingOrName(item));
				}
			}

			return sb.ToString();
		}

		private void CSVLogFlowSearchResultGroup(CsvWriter csv, FlowSearchResultGroupViewModel model)
		{

			// The group header holds four fields: the first event's time, the group's name values,
			// its duration and the event count written as "# n".
			string[] groupHeader = new[]
			{
				model.LogDateTimeOfFirstEvent(true),
				model.GetGroupNameValuesString(),
				model.GetGroupDurationTimeString(false),
				$"# {model.Group.Events.Count}"
			};

			// With 6 columns the header writes its 4 values and then 2 empty fields; with 2
			// columns all 4 values are still written, making this row wider than the data rows.
			var headerWidth = Math.Max(model.Columns.Count, groupHeader.Length);
			for (int i = 0; i < headerWidth; i++)
			{
				// Pad left over columns with empty strings so that the header row keeps the same width as data rows.
				csv.WriteField(i < groupHeader.Length ? groupHeader[i] : string.Empty);
			}
			csv.NextRecord();

		// Continues the running index from the start value AppendCSV computed, so numbering
		// carries on across groups.
		var index = model.IndexStart;

		foreach (FlowSearchResultGroupByEvent flowSearchOperationsItemGroup in model.Group.Events)
		{
			CSVLogFlowSearchResultRow(csv, new FlowSearchResultRowViewModel
			{
				LogView = model.LogView,
				Columns = model.Columns,
				Event = flowSearchOperationsItemGroup,
				FlowSearchGroup = (int)model.Group.GroupNumber,
				Index = index++,
				IsPrintMode = model.IsPrintMode,
			});
		}
	}
}
}
