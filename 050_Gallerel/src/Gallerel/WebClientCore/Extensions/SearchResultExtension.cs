using Microsoft.AspNetCore.Html;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Api.v4.FlowEventDetails;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Log;
using Gallerel.WebClientCore.Helpers;
using Gallerel.WebClientCore.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Web;


namespace Gallerel.WebClientCore.Extensions
{
    public static class SearchResultExtension
    {
        public static string LogDateTimeWithUtcOffset(this SearchFieldValue value, Boolean showMilliseconds)
        {
			var logDateTime = LogDateTimeLocal(value.Value);

            if (showMilliseconds)
                return logDateTime.ToString("yyyy-MM-dd HH:mm:ss.fffzzz");

            return logDateTime.ToString("yyyy-MM-dd HH:mm:sszzz");

		}

		public static string LogDateTime(this FlowEventDetailsSearchFieldValue result)
		{
			return LogDateTimeLocal(result.Value).ToString("yyyy-MM-dd HH:mm:ss");
		}

		public static string LogDateTimeWithUtcOffset(this FlowEventDetailsSearchFieldValue value, Boolean showMilliseconds)
		{
			var logDateTime = LogDateTimeLocal(value.Value);

			return logDateTime.ToString(showMilliseconds ? "yyyy-MM-dd HH:mm:ss.fffzzz" : "yyyy-MM-dd HH:mm:sszzz");
		}

		public static string LogDateTime(this SearchFieldValue result)
	    {
		    return LogDateTimeLocal(result.Value).ToString("yyyy-MM-dd HH:mm:ss");
        }

		public static string LogDateTimeWithUtcOffset(this DateTime dateTime, Boolean showMilliseconds)
		{
            if (showMilliseconds)
                return dateTime.ToString("yyyy-MM-dd HH:mm:ss.fffzzz");
            
            return dateTime.ToString("yyyy-MM-dd HH:mm:sszzz");
		}

		public static string LogDateTimeWithUtcOffset(this DateTimeOffset dateTime, Boolean showMilliseconds)
		{
			if (showMilliseconds)
				return dateTime.ToString("yyyy-MM-dd HH:mm:ss.fffzzz");

			return dateTime.ToString("yyyy-MM-dd HH:mm:sszzz");
		}

		public static string LogDateTime(this DateTimeOffset dateTime)
		{
			return dateTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
		}


		public static string LogDateTime(this DateTime dateTime)
		{
			return dateTime.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
		}


		public static string LogDateTimeISO(this DateTime dateTime)
		{
			return dateTime.ToString("o", CultureInfo.InvariantCulture);
		}

		public static string MinuteDateTime(this DateTime dateTime)
		{
			return dateTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm");
		}

		public static HtmlString LogDateTimeWithUtcOffset(this Event result, Boolean showMilliseconds)
        {
            if (showMilliseconds)
                return new HtmlString(result.LogDateTime.ToString("yyyy-MM-dd HH:mm:ss.ffffffzzz"));
            
            return new HtmlString(result.LogDateTime.ToString("yyyy-MM-dd HH:mm:sszzz"));
        }

		public static HtmlString LogDateTimeISO(this Event result)
		{
			return new HtmlString(result.LogDateTime.ToString("o", CultureInfo.InvariantCulture) );
		}

		public static HtmlString LocalLogDateTime(this Event result)
	    {
		    return new HtmlString(result.LogDateTime.LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss"));
        }

		public static String LogDateTime(this Event result)
		{
			return LogDateTimeLocal(result).ToString("yyyy-MM-dd HH:mm:ss");
		}

		private static DateTimeOffset LogDateTimeLocal(Event result)
		{
			return result.LogDateTime.ToLocalTime();
		}

		private static DateTimeOffset LogDateTimeLocal(string result)
		{
			return DateTimeOffset.Parse(result).ToLocalTime();
		}

		private static readonly ConcurrentDictionary<(Type eventType, string property), PropertyInfo> _eventDetailProperties = new ConcurrentDictionary<(Type eventType, string property), PropertyInfo>();

		public static bool TryGetEventDetailValue(this Event logEvent, string eventDetailName, out object value)
		{
			value = null;

			if (logEvent == null || string.IsNullOrWhiteSpace(eventDetailName))
			{
				return false;
			}

			var key = (logEvent.GetType(), eventDetailName);
			var propertyInfo = _eventDetailProperties.GetOrAdd(key, static key =>
			{
				try
				{
					return key.eventType.GetProperty(key.property, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				}
				catch (AmbiguousMatchException)
				{
					return null;
				}
			});

			if (propertyInfo == null || !propertyInfo.CanRead || propertyInfo.GetIndexParameters().Length > 0)
			{
				return false;
			}

			try
			{
				value = propertyInfo.GetValue(logEvent, null);
				return true;
			}
			catch (Exception)
			{
				value = null;
				return false;
			}
		}

		public static LogStatusCodeType GetLogStatusCodeType(this Event logEvent)
		{
			if (logEvent.LogStatusCode != default)
			{
				return logEvent.LogStatusCode.LogStatusCodeType;
			}

			if (logEvent.LogStatusId < 0)
			{
				return LogStatusCodeType.Warning_NotOK;
			}

			if (logEvent.LogStatusId > 0)
			{
				return LogStatusCodeType.Information_OK;
			}

			return LogStatusCodeType.NotSet;
		}

		public static HtmlString ProcessingStateIcon(this Event logEvent, LogStatusCodeType? logStatusCodeType = null, Boolean isPrintMode = false)
		{
			string result;

			if (!isPrintMode)
				result = NameHelper.GetProcessingStateIcon(logEvent.ProcessingState, logStatusCodeType);
			else
				result = $"<span>{NameHelper.GetProcessingStateText(logEvent.ProcessingState)}</span>";

			return new HtmlString(result);
		}

		public static HtmlString ProcessingStateTitle(this Event logEvent, Boolean isPrintMode = false)
		{
			string result;

			if (!isPrintMode)
				result = NameHelper.GetProcessingStateTitle(logEvent.ProcessingState); 
			else
				result = $"<span>{NameHelper.GetProcessingStateTitle(logEvent.ProcessingState) }</span>";

			return new HtmlString(result);
		}


		internal static string GetProcessingStateIcon(this Gallerel.Libraries.Model.Log.ProcessingState processingState)
		{
			return $"<div class=\"d-inline\" ng-bind-html=\"processingStateHelper.getIcon({(int)processingState})\"></div>";
		}

		public static HtmlString EventDirectionIcon(this Event logEvent, LogStatusCodeType? logStatusCodeType = null, Boolean isPrintMode = false)
		{
			var returnString = "";
			var eventDirection = (int?)logEvent.EventDirection;

			if (eventDirection.HasValue )
			{
				if (eventDirection != (int) EventDirection.None)
				{
					if (!isPrintMode)
					{
						eventDirection = (int?)logEvent.EventDirection;
						returnString = GetEventDirectionIcon(eventDirection.Value & (2048 - 1)); // Zero all system bits.
					}
					else
					{
						try
						{
							return new HtmlString(Enum.GetName(typeof(EventDirection), logEvent.EventDirection.Value));
						}
						catch
						{
							return HtmlString.Empty;
						}
					}
				}
			}

			return new HtmlString(returnString);
		}
		internal static string GetEventDirectionIcon(int eventDirection)
		{
			if (eventDirection != 0)
			{
				return $"<div class=\"d-inline\" ng-bind-html=\"eventDirectionHelper.getIcon({eventDirection})\"></div>";
			}
			else
			{
				return ""; //Do not display any information.
			}
			
		}

		/// <summary>
		/// Rename by display profile, link
		/// </summary>
		/// <returns></returns>
		public static HtmlString MessageTypeWithUrlAndArtifactRenaming(this FlowEventDetailsEvent result)
		{
			if (result.MessageType?.ArtifactRenamingOrNameWithUrl() == result.MessageTypeName())
				return result.MessageTypeWithUrl();

			var clearText = $"<span class=\"align-middle\" title=\"{result.MessageType?.Description}\">{result.MessageType?.ArtifactRenaming}</span><span class=\"ml-2 text-wrap break-word font-weight-normal ng-binding badge badge-secondary text-left\"><span class='fa-layers n-icon-1-5'><i class='far fa-font' data-fa-transform='shrink-6 left-8'></i><i class='fas fa-arrow-alt-right' data-fa-transform='shrink-8'></i><i class='far fa-bold' data-fa-transform='shrink-6 right-8'></i></span>{result.MessageType?.Name}</span>";
			return new HtmlString(clearText);
		}

		public static HtmlString MessageTypeName(this FlowEventDetailsEvent result)
		{
			if (result.MessageType == null)
				return new HtmlString(HttpUtility.HtmlEncode(result.OriginalMessageTypeName));

			return result.MessageType.ArtifactRenamingOrName();
		}

		/// <summary>
		/// Check if there is a profile for the MessageType, name is renamed, link if MessageTypeID is not 0.
		/// Else return MessageType Name.
		/// </summary>
		/// <returns></returns>
		public static HtmlString MessageTypeWithUrl(this FlowEventDetailsEvent result)
		{
			if (result.MessageType == null)
				return new HtmlString(HttpUtility.HtmlEncode(result.OriginalMessageTypeName));

			return result.MessageType.ArtifactRenamingOrNameWithUrl();
		}

		public static string DirectionName(this Event result)
		{
			return Enum.GetName(typeof(Direction), result.EndpointDirection);
		}

		public static HtmlString EndPointWithUrl(this FlowEventDetailsEvent result)
		{
			if (result.EndPoint == null)
				return new HtmlString( HttpUtility.HtmlEncode(result.EndpointName));

			return result.EndPoint.ArtifactRenamingOrNameWithUrl();
		}

		public static HtmlString LogAgentWithUrl(this FlowEventDetailsEvent result)
		{
			if (result.LogAgent == null)
			{
				return new HtmlString(HttpUtility.HtmlEncode(result.AgentSourceId));
			}

			return result.LogAgent.ArtifactRenamingOrNameWithUrl();
		}
		
		public static HtmlString ServicesWithUrl(this FlowEventDetailsEvent result)
		{
			return LinkedNameList(result.Services);
		}

		public static HtmlString ContractsWithUrl(this FlowEventDetailsEvent result)
		{
			return LinkedNameList(result.Contracts);
		}

		public static HtmlString IntegrationsWithUrl(this FlowEventDetailsEvent result)
		{
			return LinkedNameList(result.Integrations);
		}

		public static HtmlString SystemsWithUrl(this FlowEventDetailsEvent result)
		{
			return LinkedNameList(result.Systems);
		}

		private static HtmlString LinkedNameList(IEnumerable<IRepositoryItem> items)
		{
			StringBuilder sb = new StringBuilder();

			Boolean isFirst = true;

			foreach (var item in items)
			{
				if (!isFirst)
				{
					sb.Append("<br />");
				}
				else
				{
					isFirst = false;
				}

				sb.Append( item.ArtifactRenamingOrNameWithUrl() );
			}

			return new HtmlString(sb.ToString());
		}

		/// <summary>
		/// Get OriginalMessageTypeName from a log event
		/// </summary>
		/// <returns></returns>
		public static String OriginalMessageTypeName(this Event result)
		{
			if (result == null)
				return String.Empty;

			return result.OriginalMessageTypeName;
		}

		public static HtmlString EventDirectionGroups(this Event result, String addClass)
		{
			var values = new List<EventDirection>
			{
				EventDirection.ReceivedRequest,
				EventDirection.ReceivedResponse,
				EventDirection.ReceivedOneWay,
				EventDirection.SentRequest,
				EventDirection.SentResponse,
				EventDirection.SentOneWay,
				EventDirection.SentOneWayFault,
				EventDirection.ReceivedSentRequest,
				EventDirection.ReceivedResponseSentResponse,
				EventDirection.ReceivedSentOneWayFault,
				EventDirection.ReceivedOneWayFault,
				EventDirection.ReceivedOneWayFaultSentOneWayFault
			};

			values.Reverse();

			string returnString = "";

			foreach (var item in values)
			{
				if (result.EventDirection.Value.HasFlag(item))
				{
					returnString += $"<div class=\"{addClass}\">{GetEventDirectionIcon((-(int)item))}</div>";
				}
			}

			return new HtmlString(returnString);
		}

		/// <summary>
		/// Presents log.Size as a html formatted text.
		/// </summary>
		/// <returns>HtmlString as title</returns>
		public static HtmlString Size(this Event result)
		{
			var clearText = String.Empty;

			if (result == null)
				clearText = "<span class=\"text-black-20\">N/A</span>";
			else if (!result.Size.HasValue)
				clearText = "<span class=\"text-black-20\">N/A</span>";
			else
				clearText = SizeToTGMK(result.Size.Value, true);

			return new HtmlString(clearText);
		}

		public static HtmlString BodySize(this Int64 size, Boolean addTitle = true)
		{
			return new HtmlString(SizeToTGMK(size, addTitle));
		}

		/// <summary>
		/// Presents SearchResult ProcessingTime as a html text.
		/// </summary>
		/// <returns></returns>
		public static HtmlString ProcessingTime(this SearchResult result)
		{
			if (result.Event == null)
				return new HtmlString("<span class=\"text-black-20\">N/A</span>");

			if (!result.Event.ProcessingTime.HasValue)
				return new HtmlString("<span class=\"text-black-20\">N/A</span>");


			return new HtmlString(MsToSec(result.Event.ProcessingTime.Value,true));
		}

		/// <summary>
		/// Presents the event ProcessingTime as a html text.
		/// </summary>
		/// <returns>HtmlString as title</returns>
		public static HtmlString ProcessingTime(this Event logEvent)
		{
			return new HtmlString(logEvent.ProcessingTime.HasValue
				? MsToSec(logEvent.ProcessingTime.Value, true)
				: null);
		}
		public static String LogText(this FlowEventDetailsEvent result, int numberOfMaxChars, string suffix= "...")
        {
            var text = result.LogText;
            if (text.Count() > numberOfMaxChars)
                return text.Substring(0, numberOfMaxChars - 1) + suffix;
            else
                return text;
        }

		public static Boolean ShowFindRelatedSearchField(this FlowEventViewModel model, int searchFieldId)
		{
			if (model.DisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.SearchField && df.SearchField.SearchFieldId == searchFieldId) )
			{
				return true;
			}

			return false;
		}

		public static Boolean ShowFindRelatedEventDetails(this FlowEventViewModel model, string eventDetailName)
		{
			// Special code for: ApplicationInterchangeId, LocalInterchangeId

			if (model.HasDisplayField("LocalInterchangeId", eventDetailName))
			{
				if (model.FlowEvent.LocalInterchangeId.HasValue)
				{
					return true;
				}
			}
			else if (model.HasDisplayField("ApplicationInterchangeId", eventDetailName))
			{
				if (!string.IsNullOrWhiteSpace(model.FlowEvent.ApplicationInterchangeId))
				{
					return true;
				}
			}
			else if (model.HasDisplayField("ServiceInstanceActivityId", eventDetailName))
			{
				if (model.FlowEvent.ServiceInstanceActivityId != Guid.Empty)
				{
					return true;
				}
			}
			else if (model.HasDisplayField("LogText", eventDetailName))
			{
				if (!string.IsNullOrWhiteSpace(model.FlowEvent.LogText))
				{
					return true;
				}
			}

			return false;
		}

		public class AdditionalFieldValueViewModel
		{
			public Boolean IsDivider { get; set; }
			public Boolean HasFindRelated { get; set; }
			public Boolean UseReadMore { get; set; }

            public String Name { get; set; }
			public String DisplayName { get; set; }
			public String ArtifactRenaming { get; set; }
			public HtmlString Value { get; set; }
			public String FindRelatedValue { get; set; }
			public String Title { get; set; }
			public Boolean Hidden { get; set; }
		}

		public static async Task<List<AdditionalFieldValueViewModel>> GetAdditionalFieldValues(this FlowEventViewModel model, CommonApiHelper commonApiHelper)
        {
            List<AdditionalFieldValueViewModel> result = new List<AdditionalFieldValueViewModel>();

            var idName = "Gallerel";

            if (await model.FlowEvent.IsLogAgentBizTalkLogAgent(commonApiHelper))
            {
                idName = "BizTalk";
            }

            HtmlString ToHtml(string s)
            {
                return new HtmlString(s);
            }

            HtmlString ToEncodedHtml(string s)
            {
                return ToHtml(HttpUtility.HtmlEncode(s));
            }

            string GetArtifactRenaming(string itemName)
            {
                var df = model.DisplayFields.FirstOrDefault(f => f.DisplayFieldType == DisplayFieldType.EventDetail && f.EventDetail.Name == itemName);

                if (df != null && !String.IsNullOrWhiteSpace(df.ArtifactRenaming))
                {
                    return df.ArtifactRenaming;
                }

                return null;
            }

            result.AddRange(new List<AdditionalFieldValueViewModel>
                    {
                        new AdditionalFieldValueViewModel { DisplayName = "Ids", IsDivider = true },
	                    new AdditionalFieldValueViewModel { Title = "Sequence Number for this event in the Gallerel Log Database", DisplayName = "Gallerel #", ArtifactRenaming = GetArtifactRenaming("SequenceNo"), Name="SequenceNo", Value = ToHtml(model.FlowEvent.SequenceNo.ToString()), FindRelatedValue = model.FlowEvent.SequenceNo.ToString(), HasFindRelated = model.LogView.IsSystemProperty || model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "SequenceNo")  },
	                    new AdditionalFieldValueViewModel { Title = "Event Id in " + idName, DisplayName = "Event Id", ArtifactRenaming = GetArtifactRenaming("EventId"), Name="EventId", Value = ToHtml(model.FlowEvent.EventId.ToString()), FindRelatedValue = model.FlowEvent.EventId.ToString(), HasFindRelated = model.LogView.IsSystemProperty ||  model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "EventId")},
	                    new AdditionalFieldValueViewModel { Title = "Message Id in " + idName, DisplayName = "Message Id", ArtifactRenaming = GetArtifactRenaming("MessageGuid"), Name="MessageGuid", Value = model.FlowEvent.MessageId(),  FindRelatedValue = model.FlowEvent.MessageGuid?.ToString(), HasFindRelated =model.LogView.IsSystemProperty ||   model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "MessageGuid") },
	                    new AdditionalFieldValueViewModel { DisplayName = "Event Number", ArtifactRenaming = GetArtifactRenaming("EventNumber"), Name="EventNumber", Value = ToHtml(model.FlowEvent.EventNumber.ToString()), FindRelatedValue = model.FlowEvent.EventNumber.ToString(), HasFindRelated = model.LogView.IsSystemProperty ||   model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "EventNumber") },
	                    new AdditionalFieldValueViewModel { DisplayName = "Service Instance Sequence Number", ArtifactRenaming = GetArtifactRenaming("ServiceInstanceSequenceNo"), Name="ServiceInstanceSequenceNo", Value = ToHtml(model.FlowEvent.ServiceInstanceSequenceNo.ToString()), FindRelatedValue = model.FlowEvent.ServiceInstanceSequenceNo.ToString(), HasFindRelated = model.LogView.IsSystemProperty || model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "ServiceInstanceSequenceNo") },
	                }
                    );

            result.AddRange(new List<AdditionalFieldValueViewModel>
            {
                new AdditionalFieldValueViewModel { DisplayName = "Process / Server", IsDivider = true },
                new AdditionalFieldValueViewModel { DisplayName = "Processing machine", ArtifactRenaming = GetArtifactRenaming("ProcessingMachineName"), Name="ProcessingMachineName", Value = ToEncodedHtml(model.FlowEvent.ProcessingMachineName), FindRelatedValue =  model.FlowEvent.ProcessingMachineName, HasFindRelated =  model.LogView.IsSystemProperty || model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "ProcessingMachineName") },
                new AdditionalFieldValueViewModel { DisplayName = "Process", ArtifactRenaming = GetArtifactRenaming("ProcessName"), Name="ProcessName",    Value = ToEncodedHtml(model.FlowEvent.ProcessName), FindRelatedValue =  model.FlowEvent.ProcessName, HasFindRelated =  model.LogView.IsSystemProperty || model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "ProcessName") },
                new AdditionalFieldValueViewModel { DisplayName = "Processing module", ArtifactRenaming = GetArtifactRenaming("ProcessingModuleName"),    Name="ProcessingModuleName", Value = ToEncodedHtml(model.FlowEvent.ProcessingModuleName), FindRelatedValue =  model.FlowEvent.ProcessingModuleName, HasFindRelated =  model.LogView.IsSystemProperty || model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "ProcessingModuleName") },
                new AdditionalFieldValueViewModel { DisplayName = "Processing type", ArtifactRenaming = GetArtifactRenaming("ProcessingModuleType"), Name="ProcessingModuleType",    Value = ToEncodedHtml(model.FlowEvent.ProcessingModuleType), FindRelatedValue =  model.FlowEvent.ProcessingModuleType, HasFindRelated =  model.LogView.IsSystemProperty || model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "ProcessingModuleType") },
                new AdditionalFieldValueViewModel { DisplayName = "Processing time", ArtifactRenaming = GetArtifactRenaming("ProcessingTime"),    Name="ProcessingTime", Value = model.FlowEvent.ProcessingTime(), FindRelatedValue =  model.FlowEvent.ProcessingTime?.ToString(), HasFindRelated =  model.LogView.IsSystemProperty || model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "ProcessingTime") },
                new AdditionalFieldValueViewModel { DisplayName = "Processing user", ArtifactRenaming = GetArtifactRenaming("ProcessingUser"),    Name="ProcessingUser",   Value = ToEncodedHtml(model.FlowEvent.ProcessingUser), FindRelatedValue =  model.FlowEvent.ProcessingUser, HasFindRelated =  model.LogView.IsSystemProperty || model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "ProcessingUser") }
            });

            result.AddRange(new List<AdditionalFieldValueViewModel>
                    {
				        new AdditionalFieldValueViewModel { DisplayName = "Correlation", IsDivider = true },
                        new AdditionalFieldValueViewModel { DisplayName = "Local interchange id", ArtifactRenaming = GetArtifactRenaming("LocalInterchangeId"), Name="LocalInterchangeId", Value = model.FlowEvent.LocalInterchangeId(), FindRelatedValue =  model.FlowEvent.LocalInterchangeId?.ToString(), HasFindRelated =  model.LogView.IsSystemProperty || model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "LocalInterchangeId") },
                        new AdditionalFieldValueViewModel { DisplayName = "Application interchange id", ArtifactRenaming = GetArtifactRenaming("ApplicationInterchangeId"), Name="ApplicationInterchangeId", Value = model.FlowEvent.ApplicationInterchangeId(), FindRelatedValue = model.FlowEvent.ApplicationInterchangeId, HasFindRelated =  model.LogView.IsSystemProperty ||  model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "ApplicationInterchangeId")},
                        new AdditionalFieldValueViewModel { DisplayName = "Service instance activity id", ArtifactRenaming = GetArtifactRenaming("ServiceInstanceActivityId"), Name="ServiceInstanceActivityId", Value = model.FlowEvent.ServiceInstanceActivityId(), FindRelatedValue = model.FlowEvent.ServiceInstanceActivityId.ToString(), HasFindRelated = model.LogView.IsSystemProperty ||  model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "ServiceInstanceActivityId")}
                    }
            );

            result.AddRange(new List<AdditionalFieldValueViewModel>
            {
                new AdditionalFieldValueViewModel { DisplayName = "Log Text", IsDivider = true},
                
                new AdditionalFieldValueViewModel { DisplayName = "Log text", ArtifactRenaming = GetArtifactRenaming("LogText"), Name="LogText", Value = ToEncodedHtml(model.FlowEvent.LogText), FindRelatedValue = model.FlowEvent.LogText, UseReadMore = true, HasFindRelated =  model.LogView.IsSystemProperty ||  model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "LogText")},
            });

            result.AddRange(new List<AdditionalFieldValueViewModel>
            {
                new AdditionalFieldValueViewModel { DisplayName = "Information", IsDivider = true },
                new AdditionalFieldValueViewModel { DisplayName = "Message Type Name", ArtifactRenaming = GetArtifactRenaming("MessageTypeName"), Name="MessageTypeName", Value = model.FlowEvent.MessageType?.ArtifactRenamingOrName() , FindRelatedValue =  model.FlowEvent.MessageType?.Name, HasFindRelated =  model.LogView.IsSystemProperty ||  model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "MessageTypeName") },
                new AdditionalFieldValueViewModel { DisplayName = "Original Message Type Name", ArtifactRenaming = GetArtifactRenaming("OriginalMessageTypeName"), Name="OriginalMessageTypeName",  Value = ToEncodedHtml(model.FlowEvent.OriginalMessageTypeName?.ToString()), FindRelatedValue = model.FlowEvent.OriginalMessageTypeName, HasFindRelated = model.LogView.IsSystemProperty ||  model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "OriginalMessageTypeName") },
                new AdditionalFieldValueViewModel { DisplayName = "End Point Name", ArtifactRenaming = GetArtifactRenaming("EndPointName"), Name="EndPointName",  Value = ToEncodedHtml(model.FlowEvent.EndpointName), FindRelatedValue =  model.FlowEvent.EndpointName, HasFindRelated = model.LogView.IsSystemProperty ||  model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "EndPointName") },
                new AdditionalFieldValueViewModel { DisplayName = "End Point URI", ArtifactRenaming = GetArtifactRenaming("EndPointUri"), Name="EndPointURI",  Value = ToEncodedHtml(model.FlowEvent.EndpointUri?.ToString()), FindRelatedValue =  model.FlowEvent.EndpointUri, HasFindRelated =  model.LogView.IsSystemProperty ||  model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "EndPointUri") },
            });

            if (model.HiddenAdditionalFieldValues != null && !model.LogView.IsSystemProperty )
            {
                for (int index = result.Count - 1; index >= 0; index--)
                {
                    var item = result[index];

                    if (item.Name != null)
                        if (!model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && Strings.Compare(df.EventDetail.Name, item.Name, true)) &&
                            model.HiddenAdditionalFieldValues.ContainsKey(item.Name))
                    {
                        if (model.HiddenAdditionalFieldValues[item.Name] == "hide")
                        {
                            result.RemoveAt(index);
                        }
                        else if (model.HiddenAdditionalFieldValues[item.Name] == "mask")
                        {
                            item.Hidden = true;
                            item.Value = null;
                        }
                    }
                }
            }

            return result;
        }

		private static bool HasDisplayField(this FlowEventViewModel model, string forField, string eventDetailName)
		{
			return Strings.Compare(forField, eventDetailName) && model.DisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && Strings.Compare(df.EventDetail.Name, eventDetailName));
		}

		public static HtmlString EndPointDirection_FindRelated(this FlowEventDetailsEvent result)
		{
			var returnValue = $"'{Base64Encode((long)result.EndpointDirection)}'";
			return new HtmlString("{checked:false,value:" + returnValue + "}");
		}

		public static HtmlString LocalInterchangeId_FindRelated(this FlowEventDetailsEvent result)
		{
			var returnValue = result == null || !result.LocalInterchangeId.HasValue
				? "null"
				: $"'{Base64Encode(result.LocalInterchangeId.ToString())}'";


			return new HtmlString("{checked:false,value:" + returnValue + "}");
		}

		public static HtmlString ApplicationInterchangeId_FindRelated(this FlowEventDetailsEvent result)
		{
			var returnValue = result != null && !string.IsNullOrWhiteSpace(result.ApplicationInterchangeId)
				? $"'{Base64Encode(result.ApplicationInterchangeId)}'"
				: "null";


			return new HtmlString("{checked:false,value:" + returnValue + "}");
		}

		public static HtmlString ServiceInstanceActivityId_FindRelated(this FlowEventDetailsEvent result)
		{
			var returnValue = result != null && result.ServiceInstanceActivityId != Guid.Empty
				? $"'{Base64Encode(result.ServiceInstanceActivityId.ToString())}'"
				: "null";


			return new HtmlString("{checked:false,value:" + returnValue + "}");
		}

		public static HtmlString LogText_FindRelated(this FlowEventDetailsEvent result)
		{
			var returnValue = result != null && !string.IsNullOrWhiteSpace(result.LogText)
				? $"'{Base64Encode(result.LogText)}'"
				: "null";

			return new HtmlString("{checked:false,value:" + returnValue + "}");
		}


		private static string Base64Encode(long value)
		{
			return Base64Encode($"{value}");
		}

		private static string Base64Encode(string plainText)
		{
			if (plainText == null)
				return null;

			var plainTextBytes = Encoding.UTF8.GetBytes(plainText);

			return Convert.ToBase64String(plainTextBytes);
		}

		public static HtmlString LocalInterchangeId(this FlowEventDetailsEvent result)
		{
			return new HtmlString(result == null || !result.LocalInterchangeId.HasValue
				? ""
				: result.LocalInterchangeId.ToString());
		}

		public static HtmlString ApplicationInterchangeId(this FlowEventDetailsEvent result)
		{
			return new HtmlString(result != null && !String.IsNullOrWhiteSpace(System.Web.HttpUtility.HtmlEncode(result.ApplicationInterchangeId))
				? System.Web.HttpUtility.HtmlEncode(result.ApplicationInterchangeId)
				: "");
		}

		public static HtmlString ServiceInstanceActivityId(this FlowEventDetailsEvent result)
		{
			return new HtmlString(result != null && result.ServiceInstanceActivityId != Guid.Empty
				? result.ServiceInstanceActivityId.ToString()
				: "");
		}

		public static HtmlString MessageId(this FlowEventDetailsEvent result)
		{
			return new HtmlString(result == null || (!result.MessageGuid.HasValue || result.MessageGuid.Value == Guid.Empty) ? "" : result.MessageGuid.Value.ToString());
		}

		public static async Task<bool> IsLogAgentBizTalkLogAgent(this FlowEventDetailsEvent result, CommonApiHelper commonApiHelper)
		{
			if (result.LogAgent != null)
			{
				var resp = await commonApiHelper.IsLogAgentBizTalkLogAgent(result.LogAgent.LogAgentValueId);
				
                return resp;
			}

			return false;
		}

		internal static String MsToSec(this Int32 miliseconds, Boolean addTitle)
		{
			var returnValue = String.Empty;

			if (addTitle)
				returnValue = $"<span title=\"Processing time : {miliseconds} ms\">";

			if (miliseconds > 1000)
			{
				returnValue += ($"{Math.Round(miliseconds / 1000f, 1)} s");
			}
			else
			{
				returnValue += ($"{miliseconds} ms");
			}

			if (addTitle)
				returnValue += "</span>";

			return returnValue;
		}

		internal static String SizeToTGMK(this Int32 size, Boolean addTitle) => SizeToTGMK((Int64)size, addTitle);

		internal static String SizeToTGMK(this Int64 size, Boolean addTitle)
		{
			var returnValue = String.Empty;

			if (addTitle)
				returnValue = $"<span title=\"Size : {InsertSpaceEvert3FromEnd(size.ToString())} bytes\">";

			returnValue += $"{Libraries.Common.Generic.Doubles.ConvertByteSizeToString(size, 1)}";

			if (addTitle)
				returnValue += "</span>";


			return returnValue;
		}

		private static String InsertSpaceEvert3FromEnd(String s)
		{
			if (s.Length - 3 > 0)
				return InsertSpaceEvert3FromEnd(s[..^3]) + " " + s[^3..];
			else
				return s;
		}

		public static HtmlString ToJson(this FlowEventDetailsSearchField sf)
		{
			var valuesAsJson = "[]";

			if (sf.SearchFieldValues != null && sf.SearchFieldValues.Count > 0)
			{
				var values = sf.SearchFieldValues.Select(sfv => "{Value:\"" + JsonSafe(sfv.Value ?? "") + "\"}");

				var body = values.Aggregate((current, next) => current + "," + next);

				valuesAsJson = "[" + body + "]";
			}

			return new HtmlString(valuesAsJson);
		}

		public static HtmlString LinksToJson(this FlowEventDetailsSearchField sf)
		{
			var valuesAsJson = "[]";

			if (sf.SearchFieldLinks != null && sf.SearchFieldLinks.Count > 0)
			{
				var values = sf.SearchFieldLinks.Select(sfl =>
					$"{{name:\"{JsonSafe(sfl.Name ?? "")}\",description:\"{JsonSafe(sfl.Description ?? "")}\",link:\"{JsonSafe(sfl.WebSite ?? "")}\"}}");

				var body = values.Aggregate((current, next) => current + "," + next);

				valuesAsJson = "[" + body + "]";
			}

			return new HtmlString(valuesAsJson);
		}

        public static String JsonSafe(string text)
        {
            return text.Replace("\\", "\\\\").Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ").Replace("'", "\\'").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;");
        }


		public static HtmlString ShowCustomField(this CustomValue customvalue, Microsoft.AspNetCore.Mvc.IUrlHelper IUrlHelper)
		{
			string returnString;

			string link = "";

			if (customvalue.ValueType.CustomFieldTypeId.GetValueOrDefault() == (int)Services.CustomFieldTypes.File)
			{
				link = Microsoft.AspNetCore.Mvc.UrlHelperExtensions.Action(IUrlHelper, "File", "CustomValues", new { customValueId = customvalue.CustomValueId.Value } );

				if (customvalue.IsContentTypeWebSafeImage())
				{
					returnString = $"<div class=\"custom-value-thumb\"><img class=\"customFieldImage\" src=\"{link}\"></div>";

					returnString = $"<a target=\"_blank\" href=\"{link}\">{returnString}</a>" +
					               $"<br />Filename: " +
					               $"<a target=\"_blank\" href=\"{link}\">{HttpUtility.HtmlEncode(customvalue.Value)} <sup><i class=\"far fa-external-link\"></i></sup></a>";
				}
				else
				{
					returnString = HttpUtility.HtmlEncode(customvalue.Value);

					returnString = $"Filename: " +
								   $"<a target=\"_blank\" href=\"{link}\" title=\"Download file\">{returnString} <sup><i class=\"fa fa-download\"></i></sup></a>";
				}
			}
			else
			{
				returnString = HttpUtility.HtmlEncode(customvalue.Value);

				if (!String.IsNullOrEmpty(customvalue.WebSite) && !(Uri.TryCreate(customvalue.WebSite, UriKind.Absolute, out var webSite) && webSite.Scheme != Uri.UriSchemeHttp && webSite.Scheme != Uri.UriSchemeHttps && !webSite.IsFile))
				{
					link = HttpUtility.HtmlAttributeEncode(customvalue.WebSite);

					returnString = $"<a target=\"_blank\" href=\"{link}\">{returnString} <sup><i class=\"far fa-external-link\"></i></sup></a>";
				}
				else
				{
					returnString ??= "";
				}
			}
			
			return new HtmlString(returnString);
		}
	}
}
