/*
 * Turns one lazily loaded search result group into the pieces a view renders: its event count, its
 * duration, a tooltip title, a header timestamp and readable labels for the values the group was
 * formed by. Group supplies the count, the first and last log times and the grouped values, while
 * GroupByField supplies one display field per value, matched by position. Duration, title and
 * header time all come from the group's first and last log times. The label methods HTML-encode
 * plain values and replace ProcessingState and EndPointDirection values with icons or text when
 * they parse as their enums.
 */
using Microsoft.AspNetCore.Html;

using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Api.v4;
using FlowSearchResult = Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Helpers;

using System.Collections.Generic;

namespace Gallerel.WebClientCore.Models
{
    public class FlowSearchResultLazyGroupViewModel
    {
        public long IndexStart { get; set; }
        public LogView LogView { get; set; }
        public List<DisplayField> Columns { get; set; }
        public FlowSearchResult.FlowSearchResultLazyGroupBy Group { get; set; }
        public List<DisplayField> GroupByField { get; set; }
        public bool? DisplayGroupSummary { get; set; }
        public string SearchJson { get; set; }
        public bool? GroupHeaderLastEvent { get; set; }

        /// <summary>
        /// The count is a number, so it is wrapped as markup without encoding.
        /// </summary>
        public HtmlString GetGroupCount()
        {
            return new(Group.NumberOfEvents.ToString());
        }

        /// <summary>
        /// SearchJson is written verbatim, with no HTML encoding.
        /// </summary>
        public HtmlString GetSearchJson()
        {
            return new(this.SearchJson);
        }

        /// <summary>
        /// Duration is LastLogDateTime minus FirstLogDateTime. The title (tooltip) form keeps the
        /// exact span, while the inline form passes it through TimeSpans.Floor first. A
        /// single-event group has no duration, so it gets a greyed N/A inline or an explanatory
        /// sentence in the title.
        /// </summary>
        public HtmlString GetGroupDurationTime(bool isTitle)
        {
            if (Group.NumberOfEvents > 1)
            {
                var ts = this.GetTimeDifference();

                if (!isTitle)
                {
                    ts = TimeSpans.Floor(ts, 1); // Show Readable only when it's "low", otherwise just ".Totalxxx" to be in sync with Chart
                }

                return new(TimeSpans.ToReadableString(ts, displayFormat: default));
            }

            if (!isTitle)
            {
                return new("<span class=\"text-black-20\">N/A</span>"); // No duration time since it is a single event
            }

            return new HtmlString($"Not applicable since only one event exists in the group");
        }

        /// <summary>
        /// Returns the round-trip ("o") timestamp that heads the group: the last event's time only
        /// when GroupHeaderLastEvent is true, and the first event's time when it is false or null.
        /// </summary>
        public string LogDateTimeOfFirstEvent()
        {
            if (GroupHeaderLastEvent.HasValue)
            {
                if (GroupHeaderLastEvent.Value)
                {
                    return Group.LastLogDateTime.ToString("o");
                }
            }

            return Group.FirstLogDateTime.ToString("o");
        }

        /// <summary>
        /// Each quadruple brace in these interpolated strings emits a literal double brace. The
        /// output therefore holds template expressions such as
        /// {{nCommon.fromOffsetToLocalFormatted('…')}} for the client to evaluate, fed with the
        /// universal ("u") form of the log time. Lines are joined with a newline, and the
        /// elapsed-time line is added only for groups of more than one event, using the unfloored
        /// title duration.
        /// </summary>
        public HtmlString GetGroupTitle()
        {
            List<string> title =
                [
                    $"From: {{{{nCommon.fromOffsetToLocalFormatted('{Group.FirstLogDateTime:u}')}}}} (UTC: {{{{nCommon.fromOffsetToUTCFormatted('{Group.FirstLogDateTime:u}')}}}})",
                    $"To: {{{{nCommon.fromOffsetToLocalFormatted('{Group.LastLogDateTime:u}')}}}} (UTC: {{{{nCommon.fromOffsetToUTCFormatted('{Group.LastLogDateTime:u}')}}}})"
                ];

            if (Group.NumberOfEvents > 1)
            {
                title.Add($"Elapsed time: {GetGroupDurationTime(true)}");
            }

            return new HtmlString(string.Join("\n", title));
        }

        /// <summary>
        /// Get Period of Time for the Group
        /// </summary>
        /// <returns></returns>
        public TimeSpan GetTimeDifference()
        {
            var dateBeginX = Group.FirstLogDateTime;
            var dateEndX = Group.LastLogDateTime;

            // The span is negative if the last log time precedes the first.
            var time = dateEndX.Subtract(dateBeginX);

            return time;
        }

        /// <summary>
        /// Display the groupby value(s) 
        /// </summary>
        /// <returns></returns>
        public HtmlString GetGroupByValues()
        {
            // Without a group or any grouped values, the label is the literal N/A.
            if (this.Group != null && this.Group.Values != null && this.Group.Values.Count > 0)
            {
                // Values are paired with fields by position only when both lists have the same
                // length; otherwise they are encoded and joined with no field-specific rendering.
                // Example: values ["Error", "Order"] with a ProcessingState field and a search
                // field give the ProcessingState icon, " | ", then Order.
                if (this.GroupByField != null && this.GroupByField.Count == Group.Values.Count)
                {
                    string value = "";

                    for (var i = 0; i < this.GroupByField.Count; i++)
                    {
                        if (i > 0)
                        {
                            value += " | ";
                        }

                        var isSpecialCase = false;

                        if (this.GroupByField[i].DisplayFieldType == Libraries.Model.Config.DisplayFieldType.EventMetadataType)
                        {
                            if (this.GroupByField[i].EventDetail.Name == "ProcessingState")
                            {
                                // Enum.TryParse accepts an enum name or a numeric string. A value
                                // that fails to parse falls through to plain encoded text.
                                var isPSValid = Enum.TryParse(this.Group.Values[i], out Libraries.Model.Log.ProcessingState processingState);

                                if (isPSValid)
                                {
                                    isSpecialCase = true;
                                    value += processingState.GetProcessingStateIcon();
                                }
                            }
                            else if (this.GroupByField[i].EventDetail.Name == "EndPointDirection")
                            {
                                var isDirectionValid = Enum.TryParse(this.Group.Values[i], out Direction direction);

                                if (isDirectionValid)
                                {
                                    isSpecialCase = true;
                                    value += direction.GetDirectionIcon();
                                }
                            }
                        }

                        if (!isSpecialCase)
                        {
                            // Plain values are HTML-encoded, unlike the icon markup added above.
                            value += System.Web.HttpUtility.HtmlEncode(this.Group.Values[i]);
                        }
                    }

                    return new HtmlString(value);
                }
                else
                {
                    var values = string.Join(" | ", this.Group.Values.Select(s => System.Web.HttpUtility.HtmlEncode(s)));

                    return new HtmlString(values);
                }
            }
            else
            {
                return new HtmlString("N/A");
            }
        }

        /// <summary>
        /// Display the groupby value(s) - format: name(s) = value(s)
        /// </summary>
        /// <returns></returns>
        public HtmlString GetGroupNameValues(bool asText = false, bool realNames = false)
        {
            // Only GroupByField drives the loop, and Group.Values is read at the same index, so
            // Values must hold at least as many entries as there are fields. With no fields, the
            // label is N/A.
            if (this.GroupByField != null && this.GroupByField.Count > 0)
            {
                var value = "";
                var fieldIndex = 0;

                foreach (var field in this.GroupByField)
                {
                    if (fieldIndex > 0)
                    {
                        value += " | ";
                    }

                    var isSpecialCase = false;

                    if (field.DisplayFieldType == Libraries.Model.Config.DisplayFieldType.EventMetadataType)
                    {
                        if (field.EventDetail.Name == "ProcessingState")
                        {
                            var isPSValid = Enum.TryParse(this.Group.Values[fieldIndex], out Libraries.Model.Log.ProcessingState processingState);

                            if (isPSValid)
                            {
                                isSpecialCase = true;

                                // With asText the result is "Label: text". Otherwise the label
                                // goes through AngularSafeHtml.NonBindable, followed by an "="
                                // badge and the state icon.
                                var psLabel = GetEnumFieldLabel(field, realNames);

                                value +=
                                    asText
                                        ? $"{psLabel}: {NameHelper.GetProcessingStateText(processingState)}"
                                        : $"{AngularSafeHtml.NonBindable(psLabel)} <span class=\"badge badge-secondary\">=</span> {processingState.GetProcessingStateIcon()}";
                            }
                        }
                        else if (field.EventDetail.Name == "EndPointDirection")
                        {
                            var isDirectionValid = Enum.TryParse(this.Group.Values[fieldIndex], out Direction direction);

                            if (isDirectionValid)
                            {
                                isSpecialCase = true;

                                var directionLabel = GetEnumFieldLabel(field, realNames);

                                value +=
                                    asText
                                        ? $"{directionLabel}: {NameHelper.GetDirectionText(direction)}"
                                        : $"{AngularSafeHtml.NonBindable(directionLabel)} <span class=\"badge badge-secondary\">=</span> {direction.GetDirectionIcon()}";

                            }
                        }
                    }

                    if (!isSpecialCase)
                    {
                        var prefix = "";

                        // Label precedence: ArtifactRenaming when it is non-blank and realNames is
                        // false; otherwise the display name for the field's type. A field type
                        // outside these three gets an empty label. The non-short-circuit |
                        // evaluates both operands, which has no side effects here.
                        if (string.IsNullOrWhiteSpace(field.ArtifactRenaming) | realNames)
                        {
                            if (field.DisplayFieldType == Libraries.Model.Config.DisplayFieldType.EventMetadataType)
                            {
                                prefix += System.Web.HttpUtility.HtmlEncode(field.EventDetail.DisplayName);
                            }
                            else if (field.DisplayFieldType == Libraries.Model.Config.DisplayFieldType.SearchDimensionType)
                            {
                                prefix += System.Web.HttpUtility.HtmlEncode(field.SearchField.Name);
                            }
                            else if (field.DisplayFieldType == Libraries.Model.Config.DisplayFieldType.EventCommentType)
                            {
                                prefix += System.Web.HttpUtility.HtmlEncode(field.EventComment.DisplayName);
                            }
                        }
                        else
                        {
                            prefix += System.Web.HttpUtility.HtmlEncode(field.ArtifactRenaming);
                        }

                        if (asText)
                        {
                            prefix += ": ";
                        }
                        else
                        {
                            prefix += " <span class=\"badge badge-secondary\">=</span> ";
                        }

                        // The value is HTML-encoded even in text mode, so characters such as &
                        // appear as entities in the returned text.
                        prefix += System.Web.HttpUtility.HtmlEncode(this.Group.Values[fieldIndex]);

                        // In HTML mode, the whole label-and-value fragment is wrapped by
                        // AngularSafeHtml.NonBindable.
                        value += asText ? prefix : AngularSafeHtml.NonBindable(prefix);
                    }

                    fieldIndex++;
                }

                return new HtmlString(value);
            }
            else
            {
                return new HtmlString("N/A");
            }
        }

        /// <summary>
        /// Uses the same label precedence as GetGroupNameValues: the rename is returned
        /// HTML-encoded, and the EventDetail display name is returned as is.
        /// </summary>
        private static string GetEnumFieldLabel(DisplayField field, bool realNames)
        {
            if (!(string.IsNullOrWhiteSpace(field.ArtifactRenaming) | realNames))
            {
                return System.Web.HttpUtility.HtmlEncode(field.ArtifactRenaming);
            }

            return field.EventDetail.DisplayName;
        }

        /// <summary>
        /// Plain-text form with renamed labels kept, for callers that need a string rather than
        /// markup.
        /// </summary>
        public string GetGroupNameValuesString()
        {
            return this.GetGroupNameValues(asText: true, realNames: false).ToString();
        }

        public bool IsPrintMode { get; set; }
    }
}
