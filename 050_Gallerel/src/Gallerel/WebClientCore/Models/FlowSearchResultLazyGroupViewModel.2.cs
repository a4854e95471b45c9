/*
 * Supplies the display pieces for one lazily loaded group of a grouped flow search: event count,
 * duration, a From/To tooltip, the header timestamp and the group's values joined with " | ".
 * Group.Values is paired by position with GroupByField. ProcessingState and EndPointDirection
 * event-detail fields are shown as icons or text when their value parses to the enum. Methods
 * return HtmlString, so Razor writes their output unchanged, and each method HTML-encodes names
 * and values itself. Most methods read Group without a null check; only GetGroupByValues tests it.
 */
using Microsoft.AspNetCore.Html;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Gallerel.Libraries.Authorization;
using Gallerel.Libraries.Common.Extensions.Generic;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Model.Preferences;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Extensions.Generic;
using Gallerel.WebClientCore.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using static Gallerel.Libraries.Model.Api.v4.FlowSearchResult.FlowSearchResult;

namespace Gallerel.WebClientCore.Models
{
    public class FlowSearchResultLazyGroupViewModel
    {
        public long IndexStart { get; set; }
        public LogView LogView { get; set; }
        public List<DisplayField> Columns { get; set; }        
        public FlowSearchResultLazyGroupBy Group { get; set; }
        public List<DisplayField> GroupByField { get; set; }
        public bool? DisplayGroupSummary { get; set; }
        public string SearchJson { get; set; }
        public bool? GroupHeaderLastEvent { get; set; }


        public HtmlString GetGroupCount()
        {
            return new HtmlString(Group.NumberOfEvents.ToString());
        }
        /// <summary>
        /// Wraps SearchJson without encoding, so it reaches the page exactly as set.
        /// </summary>
        public HtmlString GetSearchJson()
        {
            return new HtmlString(SearchJson);
        }

        /// <summary>
        /// isTitle true keeps the full duration for tooltips, which GetGroupTitle relies on; false
        /// floors it with TimeSpans.Floor(duration, 1) for the compact label. A group of one event
        /// has no duration and gets an N/A marker or an explanatory sentence instead.
        /// </summary>
        public HtmlString GetGroupDurationTime(bool isTitle)
        {
            if (Group.NumberOfEvents > 1)
            {
                var duration = GetTimeDifference();

                if (!isTitle)
                    duration = TimeSpans.Floor(duration, 1); // Floor to integer

                return new HtmlString(TimeSpans.ToReadableString(duration, 0, TimeSpans.DisplayFormat.Short));
            }
            else
            {
                if (!isTitle)
                    return new HtmlString("<span class=\"text-black-20\">N/A</span>");
                else
                    return new HtmlString("Not applicable since only one event exists in the group");
            }
        }

        /// <summary>
        /// Despite the name, this returns the group's last log time when GroupHeaderLastEvent is
        /// true, and the first log time when it is false or unset. Both use the round-trip "o"
        /// format.
        /// </summary>
        public string LogDateTimeOfFirstEvent()
        {
            // Backwards compatibility with old integrations.
            if(GroupHeaderLastEvent.HasValue)
                if (GroupHeaderLastEvent.Value)
                    return Group.LastLogDateTime.ToString("o"); // Last log date time.

            return Group.FirstLogDateTime.ToString("o"); // First log date time.
        }

        /// <summary>
        /// Builds a newline-separated tooltip. The quadruple braces in the interpolated strings
        /// emit literal {{ and }}, so the text holds expressions such as
        /// {{nCommon.fromOffsetToLocalFormatted('...')}} for the client to evaluate, with each time
        /// passed in the "u" format. The elapsed-time line appears only for groups with more than
        /// one event.
        /// </summary>
        public HtmlString GetGroupTitle()
        {
            var texts = new List<string>() {
                $"From: {{{{nCommon.fromOffsetToLocalFormatted('{Group.FirstLogDateTime:u}')}}}} (UTC: {{{{nCommon.fromOffsetToUTCFormatted('{Group.FirstLogDateTime:u}')}}}})",
                $"To: {{{{nCommon.fromOffsetToLocalFormatted('{Group.LastLogDateTime:u}')}}}} (UTC: {{{{nCommon.fromOffsetToUTCFormatted('{Group.LastLogDateTime:u}')}}}})"
            };

            if (Group.NumberOfEvents > 1)
                texts.Add($"Elapsed time: {GetGroupDurationTime(true)}");

            return new HtmlString(string.Join("\n", texts));
        }
        /// <summary>
        /// The span from the group's first to its last log time, used by GetGroupDurationTime.
        /// </summary>
        public TimeSpan GetTimeDifference()
        {
            var startTime = Group.FirstLogDateTime;
            var endTime = Group.LastLogDateTime;
            var diff = endTime.Subtract(startTime);

            return diff;
        }
        /// <summary>
        /// Shows only the values, without field names. When GroupByField matches Group.Values in
        /// count, enum fields become icons and other values are encoded and passed through
        /// NonBindable; otherwise every value is just encoded and joined. Example: a
        /// ProcessingState field and a text field with values "Q" and "a&lt;b", where "Q" does not
        /// parse, give "Q | a&amp;lt;b". Missing or empty values give "N/A".
        /// </summary>
        public HtmlString GetGroupByValues()
        {
            if (Group != null && Group.Values != null && Group.Values.Count > 0)
            {
                // The count check keeps index i within Group.Values; a mismatch or a null
                // GroupByField falls through to the plain join below.
                if(GroupByField != null && GroupByField.Count == Group.Values.Count)
                {
                    // Loop and keep Name
                    string values = "";
                    for(int i = 0; i < GroupByField.Count; i++)
                    {
                        if (i > 0)
                            values += " | ";

                        bool isEnumHandled = false;

                        // Handle enums with icons for ProcessingState and Direction
                        if (GroupByField[i].DisplayFieldType == DisplayFieldType.EventDetail)
                        {
                            if (GroupByField[i].EventDetail.Name == "ProcessingState")
                            {
                                // Enum.TryParse also accepts numeric strings. A value that does
                                // not parse leaves isEnumHandled false and is shown as encoded
                                // text.
                                if (Enum.TryParse(Group.Values[i], out ProcessingState processingState))
                                {
                                    isEnumHandled = true;
                                    values += processingState.GetProcessingStateIcon();
                                }
                            }
                            else if (GroupByField[i].EventDetail.Name == "EndPointDirection")
                            {
                                if (Enum.TryParse(Group.Values[i], out Direction direction))
                                {
                                    isEnumHandled = true;
                                    values += direction.GetDirectionIcon();
                                }
                            }
                        }

                        // Standard HTML encoding for non-enum fields
                        if (!isEnumHandled)
                        {
                            values += HttpUtility.HtmlEncode(Group.Values[i]).NonBindable();
                        }
                    }
                    return new HtmlString(values);
                }

                // Standard HTML encoding for all values
                var valuesString = string.Join(" | ", Group.Values.Select(s => HttpUtility.HtmlEncode(s)));
                return new HtmlString(valuesString);
            }
            return new HtmlString("N/A");
        }
        /// <summary>
        /// Renders each group-by field as a label and value, joined by " | ". asText gives "Label:
        /// value", with names and values still HTML-encoded; otherwise it gives "Label = value"
        /// with a badge for the equals sign, and each part goes through NonBindable. realNames
        /// forces the configured display name even when ArtifactRenaming is set. Group.Values is
        /// indexed by position without a count check, so it needs at least as many entries as
        /// GroupByField. No fields gives "N/A".
        /// </summary>
        public HtmlString GetGroupNameValues(bool asText = false, bool realNames = false)
        {
            if (GroupByField != null && GroupByField.Count > 0)
            {
                string values = "";
                var counter = 0;
                foreach (DisplayField groupByField in GroupByField)
                {
                    if (counter > 0)
                        values += " | ";

                    bool isEnumHandled = false;

                    // Handle enums with icons for ProcessingState and Direction
                    if (groupByField.DisplayFieldType == DisplayFieldType.EventDetail)
                    {
                        if (groupByField.EventDetail.Name == "ProcessingState")
                        {
                            if (Enum.TryParse(Group.Values[counter], out ProcessingState processingState))
                            {
                                isEnumHandled = true;
                                var fieldName = GetEnumFieldLabel(groupByField, realNames);
                                if (asText)
                                {
                                    // Plain text - use descriptive text representation instead of icon
                                    values += fieldName + ": " + NameHelper.GetProcessingStateText(processingState);
                                }
                                else
                                {
                                    // HTML with icons
                                    values += "" + fieldName.NonBindable() + " <span class=\"badge badge-secondary\">=</span> " + processingState.GetProcessingStateIcon();
                                }
                            }
                        }
                        else if (groupByField.EventDetail.Name == "EndPointDirection")
                        {
                            if (Enum.TryParse(Group.Values[counter], out Direction direction))
                            {
                                isEnumHandled = true;
                                var fieldName = GetEnumFieldLabel(groupByField, realNames);
                                if (asText)
                                {
                                    // Plain text - use descriptive text representation instead of icon
                                    values += fieldName + ": " + NameHelper.GetDirectionText(direction);
                                }
                                else
                                {
                                    // HTML with icons
                                    values += "" + fieldName.NonBindable() + " <span class=\"badge badge-secondary\">=</span> " + direction.GetDirectionIcon();
                                }
                            }
                        }
                    }

                    // Standard HTML encoding for non-enum fields
                    if (!isEnumHandled)
                    {
                        var valuesString = "";
                        // The single | evaluates both sides. The renaming is used only when it is
                        // not blank and realNames is false, and field types other than the three
                        // below get no label.
                        if (string.IsNullOrWhiteSpace(groupByField.ArtifactRenaming) | realNames)
                        {
                            if (groupByField.DisplayFieldType == DisplayFieldType.EventDetail)
                                valuesString += HttpUtility.HtmlEncode(groupByField.EventDetail.DisplayName);

                            else if (groupByField.DisplayFieldType == DisplayFieldType.SearchField)
                                valuesString += HttpUtility.HtmlEncode(groupByField.SearchField.Name);

                            else if (groupByField.DisplayFieldType == DisplayFieldType.Comment)
                                valuesString += HttpUtility.HtmlEncode(groupByField.EventComment.DisplayName);
                        }
                        else
                            valuesString += HttpUtility.HtmlEncode(groupByField.ArtifactRenaming);

                        if (asText)
                            valuesString += ": "; // No need to wrap in NonBindable when just showing text.
                        else
                            valuesString += " <span class=\"badge badge-secondary\">=</span> ";

                        // The value is HTML-encoded in both text and HTML mode.
                        valuesString += HttpUtility.HtmlEncode(Group.Values[counter]);

                        values += asText ? valuesString : valuesString.NonBindable();
                    }

                    counter++;
                }
                return new HtmlString(values);
            }
            return new HtmlString("N/A");
        }

        /// <summary>
        /// Uses ArtifactRenaming unless it is blank or realNames is set, and otherwise
        /// EventDetail.DisplayName, so it suits only EventDetail fields.
        /// </summary>
        private static string GetEnumFieldLabel(DisplayField field, bool realNames)
        {
            if (string.IsNullOrWhiteSpace(field.ArtifactRenaming) | realNames)
                return HttpUtility.HtmlEncode(field.EventDetail.DisplayName);

            return HttpUtility.HtmlEncode(field.ArtifactRenaming);
        }

        /// <summary>
        /// Text form that keeps configured renamings; the result is still HTML-encoded.
        /// </summary>
        public string GetGroupNameValuesString()
        {
            return GetGroupNameValues(true).ToString();
        }

        public bool IsPrintMode { get; set; }
    }
}
