/*
 * Builds the JSON form definition for the log file parser's remote configuration and returns it
 * from GetSchema, the only public method. The form has four tabs: correlated events, content
 * files, applications and settings. The two log-file tabs are repeatable lists whose rows are
 * built by RepeatPathsSchema. Its flag chooses the event layout (start and end match tabs) or the
 * content-file layout (one match tab, child folder and per-line date options). Field keys are
 * property paths such as "Match.MatchDate" that bind into each row's object. Default objects
 * passed to each repeat seed new rows. No state is kept between calls, so every call builds and
 * serializes a fresh tree.
 */
using Newtonsoft.Json;

using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.MonitoringAgent.LogFileParser.Models.RemoteConfiguration;
using Gallerel.MonitoringAgent.LogFileParser.Models.Settings;
using LogFileEventsStaticValues = Gallerel.MonitoringAgent.LogFileEvents.Helpers.LogFileEventsStaticValues;

using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.LogFileParser.Helpers
{
	/// <summary>
	/// Stateless helper: every builder creates new schema objects, so the returned JSON never
	/// depends on earlier calls.
	/// </summary>
	public static class RemoteConfigJsonHelper
	{
		/// <summary>
		/// Builds each tab's content, adds the tabs to one tab container, and serializes the whole
		/// form, values included, to a single JSON string.
		/// </summary>
		public static string GetSchema()
		{
			// The values object supplies the lookup lists that select fields read through
			// $AutoField.values, such as CultureInfoList and IncludeFileByTime. The schema list
			// starts empty and only receives the tab container at the end.
			var form = new AutoFieldsContainer
			{
				values = new LogFileEventsStaticValues(),
				schema = []
			};

			// Tabs appear in the order of the AddSchemaInContainer calls below, not the order
			// their content is built.
			SchemaContainers schemaContainer = new(ContainerType.tab);

			// Both log-file repeats are built through RepeatPathsSchema; only the flag passed
			// inside these builders makes their row layouts differ.
			var repeatSchemaLog = GetLogFileEventsSchemaRepeat();
			var repeatSchemaLogFile = GetContentLogFileSchemaRepeat();

			// Tab titles are HTML with {{...}} bindings. The count reads
			// $AutoField.this.LogFileEvents.length, so it only works while the repeat key stays
			// "LogFileEvents".
			schemaContainer.AddSchemaInContainer("tabLogFileEvents", @"<i class=""far fa-fw fa-list-check"" title=""Use this configuration to Monitor Log Files with a correlation set""></i>Correlated Events ({{$AutoField.this.LogFileEvents.length}})", repeatSchemaLog);
			schemaContainer.AddSchemaInContainer("tabLogFile", @"<i class=""far fa-fw fa-file-lines"" title=""Use this configuration to perform content-based Monitoring of Log Files""></i>Content File ({{$AutoField.this.LogFiles.length}})", repeatSchemaLogFile);
			// The count here relies on the "Applications" key given in RepeatApplications.
			schemaContainer.AddSchemaInContainer("tabApplication", @"<i class=""far fa-fw fa-box-open"" title=""Manage the set of Applications""></i>Applications ({{$AutoField.this.Applications.length}})", RepeatApplications());
			// The bug icon is shown only while the "Debug" checkbox from GetSettings is checked;
			// renaming that key breaks this binding.
			schemaContainer.AddSchemaInContainer("tabSettings", @"<i class=""far fa-fw fa-gears"" title=""Manage settings""></i> <span ng-show=""$AutoField.this.Debug""><i class=""far fa-fw fa-bug text-warning"" title=""Debug is enabled""></i></span> Settings", GetSettings());

			// Only one container is added, so the whole form is this single tab set.
			form.AddSchema(schemaContainer);

			// The serialized string is the full form, schema tree and lookup values together;
			// nothing is cached.
			return JsonConvert.SerializeObject(form);
		}

		/// <summary>
		/// Content-file repeat keyed "LogFiles". Each row is laid out by RepeatPathsSchema with the
		/// flag left false. The LogFile object is the starting value of a new row. Time spans use
		/// TimeSpan's d.hh:mm:ss text, so "1.00:00:00" is one day. The MatchDate pattern captures a
		/// timestamp such as "2019-05-17T13:37:00.123+02:00" as group 1. MatchValue "#([0-9]{1,})"
		/// turns "#42" into "42".
		/// </summary>
		private static SchemaRepeat GetContentLogFileSchemaRepeat()
		{
			return new SchemaRepeat("LogFiles",
				 "Content File Configurations",
				 "List of configurations in use to Monitor text-based files on content",
				 RepeatPathsSchema(),
				 new LogFile
				 {
					 Enabled = true,
					 ApplicationId = 0,
					 Name = "Name (change me)",
					 Description = string.Empty,
					 WarningTimeSpan = "0.00:00:00",
					 ErrorTimeSpan = "0.00:00:00",
					 Folder = @"C:\temp",
					 IncludeChildFolder = false,
					 Filter = string.Empty,
					 IncludeFileByTime = IncludeFileByTime.Modified,
					 IncludeFileTimeSpan = "1.00:00:00",
					 IsDateMatch = false,
					 Match = new RegexMatch
					 {
						 LineContains = "Match to",
						 MatchDate = @"([0-9]{4}-[0-9]{2}-[0-9]{2}[T\s]?[0-9]{2}:[0-9]{2}:[0-9]{2}\.[0-9]{3}(\+[0-9]{2}:[0-9]{2})?)",
						 MatchDateGroups = "1",
						 MatchValue = @"#([0-9]{1,})",
						 MatchValueGroups = "1",
						 ErrorIfOnLine = string.Empty
					 }
				 }
			);
		}

		/// <summary>
		/// Correlated-event repeat keyed "LogFileEvents", using the event layout. Defaults warn
		/// after 10 minutes and error after 20. Start and end defaults share the date and value
		/// patterns and differ only in LineContains. That text picks the start and end lines, while
		/// the captured "#number" value is what the two matches compare. Unlike LogFile, this
		/// default has no IncludeChildFolder or IsDateMatch, matching the event layout, which omits
		/// those fields.
		/// </summary>
		private static SchemaRepeat GetLogFileEventsSchemaRepeat()
		{
			return new SchemaRepeat("LogFileEvents",
				 "Correlated Events Configurations",
				 "List of configurations in use to Monitor text-based files for correlated events",
				 RepeatPathsSchema(isLogFileEvent: true),
				 new LogFileEvent
				 {
					 Enabled = true,
					 ApplicationId = 0,
					 Name = "Name (change me)",
					 Description = string.Empty,
					 WarningTimeSpan = "0.00:10:00",
					 ErrorTimeSpan = "0.00:20:00",
					 Folder = @"C:\temp",
					 Filter = string.Empty,
					 IncludeFileByTime = IncludeFileByTime.Modified,
					 IncludeFileTimeSpan = "1.00:00:00",
					 StartMatch = new RegexMatch
					 {
						 LineContains = "Start to",
						 MatchDate = @"([0-9]{4}-[0-9]{2}-[0-9]{2}[T\s]?[0-9]{2}:[0-9]{2}:[0-9]{2}\.[0-9]{3}(\+[0-9]{2}:[0-9]{2})?)",
						 MatchDateGroups = "1",
						 MatchValue = @"#([0-9]{1,})",
						 MatchValueGroups = "1",
						 ErrorIfOnLine = string.Empty
					 },
					 EndMatch = new RegexMatch
					 {
						 LineContains = "End of",
						 MatchDate = @"([0-9]{4}-[0-9]{2}-[0-9]{2}[T\s]?[0-9]{2}:[0-9]{2}:[0-9]{2}\.[0-9]{3}(\+[0-9]{2}:[0-9]{2})?)",
						 MatchDateGroups = "1",
						 MatchValue = @"#([0-9]{1,})",
						 MatchValueGroups = "1",
						 ErrorIfOnLine = string.Empty
					 }
				 }
			);
		}

		/// <summary>
		/// Applications repeat. New rows start with ApplicationId 1, the lowest value the ID
		/// field's Min of 1 accepts.
		/// </summary>
		private static SchemaRepeat RepeatApplications()
		{
			return new SchemaRepeat("Applications",
				"Applications",
				"The Application concept provides a way to group related configurations",
				RepeatApplicationsSchema(),
				new Application
				{
					ApplicationId = 1,
					Name = string.Empty,
					Description = string.Empty
				}
			);
		}

		/// <summary>
		/// Lays out each application as an accordion panel holding ID, name and description.
		/// </summary>
		private static List<ISchema> RepeatApplicationsSchema()
		{
			List<ISchema> schema = [];

			SchemaContainers repeatContainer = new(ContainerType.accordion);

			// Min 1 and Max int.MaxValue reject zero and negative IDs. The message describes the
			// ID as unique, though no uniqueness check appears here.
			schema.Add(new SchemaInputAttrMsgs(
				"ApplicationId",
				FieldType.number,
				"Application ID",
				"A positive unique ID, this number must be greater than 0 (zero)",
				new AttributeRequiredMaxMin { Min = 1, Max = int.MaxValue, Required = true },
				new MessageRequired { Required = "Unique positive id (integer) for the Application" }
			));

			// NOT AS TEXTAREA
			schema.Add(new SchemaInputAttrMsgs(
				"Name",
				FieldType.text,
				"Name",
				"Name of the Application",
				new AttributeRequired { Required = true },
				new MessageRequired { Required = "Enter a unique name for the Application" }
			));

			// SHOW AS TEXTAREA
			schema.Add(new SchemaInput("Description", FieldType.textarea, "Description", "A short user-friendly description about the Application"));

			// Panel header binds the ID and name of the row at $index, so it depends on the
			// "Applications" repeat key.
			repeatContainer.AddSchemaInContainer("accordionServer", "{{$AutoField.this.Applications[$index].ApplicationId}}: {{$AutoField.this.Applications[$index].Name}}", schema);

			// Wrapped in a one-element list because SchemaRepeat takes its row layout as a list of
			// schemas.
			var repeatSchema = new List<ISchema>
			{
				repeatContainer
			};

			return repeatSchema;
		}

		/// <summary>
		/// Settings tab fields are plain, not a repeat, so their keys bind at the top level of the
		/// configuration.
		/// </summary>
		private static List<ISchema> GetSettings()
		{
			// The CultureInfo select uses ng-options syntax "(key) as value for (key,value) in
			// ...", which stores the key of the chosen CultureInfoList entry as the field value.
			List<ISchema> schema =
			[
				// Input, text
				new SchemaInputAttrMsgs(
					"Environment",
					FieldType.text,
					"Environment",
					"The name for the type of Environment (e.g Test/Prod/QA)",
					new AttributeRequired { Required = true },
					new MessageRequired { Required = "Environment name is required" }
				),
				// Check-box (bool)
				new SchemaCheckbox("Debug", "Debug", "When checked, the monitor agent writes detailed debug information to the local log file. This option is disabled by default"),
				// Combo-box (enum/Format)
				new SchemaSelect("CultureInfo", "Culture Information", "Cultural information defines the date and time format used when displaying the date and time", "(key) as value for (key,value) in $AutoField.values.CultureInfoList")
			];

			return schema;
		}

		/// <summary>
		/// Builds the Time options tab. Clear Date Time, the file time select and File time span
		/// are shared by both layouts; the per-line date fields are added for content files only.
		/// The IncludeFileByTime select stores "(key*1)", which turns the key into a number. The
		/// three values given to AttributeIfOnSelect for File time span are produced with
		/// GetHashCode on the enum members, so they only match if they equal what that select
		/// stores.
		/// </summary>
		private static List<ISchema> GetTimeOptionsTabContent(bool isLogFileEvent)
		{
			// --------------------------------- TAB FILES : Time Options ---------------------------------
			var dateTimeClear = new List<ISchema>
			{
				new SchemaInput(
						"ClearDateTime",
						FieldType.text,
						"Clear Date Time",
						"Ignore issues that occurred before this time. Exclude files with an older created/modified time according to the 'File time option' setting and whether the files should include a date time. in ISO 8601 format (UTC or with date time offset) (yyyy-mm-ddThh:MM:ss.ms+/-timezoneoffset, for example '2019-05-17T13:37:00.123+02:00')"
					),
				new SchemaSelect("IncludeFileByTime", "File time option", "Select the time option for files to be included for evaluation (using the time from the file system)", "(key*1) as value for (key,value) in $AutoField.values.IncludeFileByTime"),
			};

			// 'File time span' needs to match show on those options above
			dateTimeClear.Add(new SchemaInputAttrMsgs(
					"IncludeFileTimeSpan",
					FieldType.text,
					"File time span", "Time span subtracted from 'Clear Date Time' to include older files that otherwise would have been excluded",
					new AttributeIfOnSelect(
						"IncludeFileByTime",
						IncludeFileByTime.MatchDate.GetHashCode().ToString(),
						IncludeFileByTime.Modified.GetHashCode().ToString(),
						IncludeFileByTime.Created.GetHashCode().ToString()),
					new MessageRequired { Required = "File time span is required" }
				)
			);

			// Only content files get per-line dates. Their Match.* keys bind into LogFile.Match,
			// which has no match tab fields apart from LineContains.
			if (!isLogFileEvent)
			{
				// IsDateMatch Check-box (bool)
				dateTimeClear.Add(new SchemaCheckbox("IsDateMatch", "Lines have a DateTime", "When checked, you can use the Clear operation to ignore previous errors on a line by line basis. Otherwise, the Clear operation applies to each file"));
				// Hidden and not required while IsDateMatch is false, so a content file without
				// line dates passes validation with this field empty.
				dateTimeClear.Add(new SchemaInputAttrMsgs(
						"Match.MatchDate",
						FieldType.text,
						"Match date",
						"Enter the RegEx to extract the date and time (according to the format in the log file)",
						new AttrHideRequiredOnCheckbox("IsDateMatch==false"),
						new MessageRequired { Required = "Match Date, is required" }
					)
				);
				// Follows the same IsDateMatch==false rule as Match date, so both date fields
				// appear and become required together.
				dateTimeClear.Add(new SchemaInputAttrMsgs(
						"Match.MatchDateGroups",
						FieldType.text,
						"Matched date groups",
						@"The RegEx match group numbers, or named groups (comma separated list). E.g. '^([0-9]{4}-[0-9]{2}-[0-9]{2}[T\s]?[0-9]{2}:[0-9]{2}:[0-9]{2}\.[0-9]{3}(\+[0-9]{2}:[0-9]{2})?)', use number 1",
						new AttrHideRequiredOnCheckbox("IsDateMatch==false"),
						new MessageRequired { Required = "Matched group is required" }
					)
				);
				// Uses the opposite condition (IsDateMatch==true) to show the optional format. The
				// empty required message goes with the field being optional.
				dateTimeClear.Add(new SchemaInputAttrMsgs(
						"Match.DateTimeFormat",
						FieldType.text,
						"Date Time Format (Optional)",
						"Enter the Date Time format to use in the conversion to a DateTime, i.e yyyy-MM-dd HH:mm:ss.fffZ",
						new AttributeShowOnCheckbox("IsDateMatch==true"),
						new MessageRequired { Required = string.Empty }
					)
				);
				// Built as SchemaInputAttrMsgs with FieldType.checkbox rather than SchemaCheckbox
				// so it can carry the IsDateMatch show condition.
				dateTimeClear.Add(new SchemaInputAttrMsgs(
						"Match.UseAgentTimeZone",
						FieldType.checkbox,
						"Use Agent time zone",
						"Use this setting when the date and time lack the UTC 'Z' indicator or offset. When checked, assume the date-time is in the same time zone as the agent. Otherwise, assume the date-time is UTC",
						new AttributeShowOnCheckbox("IsDateMatch==true"),
						new MessageRequired { Required = string.Empty }
					)
				);
			}

			// Returns the shared fields first, then the content-file-only fields when they were
			// added.
			return dateTimeClear;
		}

		/// <summary>
		/// Returns a single accordion whose panel for each row holds a tab set. The tabs are
		/// General and Path, then Start and End Match for events or Match for content files, then
		/// Time options. The flag switches the $AutoField paths between LogFileEvents and LogFiles,
		/// so it must agree with the repeat it is passed to.
		/// </summary>
		private static List<ISchema> RepeatPathsSchema(bool isLogFileEvent = false)
		{
			SchemaContainers repeatContainer = new(ContainerType.accordion);

			SchemaContainers pathContainer = new(ContainerType.tab);

			// The General tab is the same for both layouts; only its header binding differs.
			var generalTabSchema = GetGeneralTabDefaultSchema();

			// Add correct "GENERAL TAB" Header as per "Log file (content)" or "Log File Event (message/event correlation)"
			if (isLogFileEvent)
			{
				// The ban icon shows while the row's Enabled is false. The path names the
				// LogFileEvents array, hence the separate branch.
				pathContainer.AddSchemaInContainer("tabGeneral", @"<span ng-show=""!$AutoField.this.LogFileEvents[$index].Enabled""><i class=""far fa-fw fa-ban text-danger"" title=""Disabled""></i></span><span><span><i class=""far fa-fw fa-gear "" title=""General settings""></i></span> General", generalTabSchema);
			}
			else
			{
				// Same header bound to the LogFiles array for content-file rows.
				pathContainer.AddSchemaInContainer("tabGeneral", @"<span ng-show=""!$AutoField.this.LogFiles[$index].Enabled""><i class=""far fa-fw fa-ban text-danger"" title=""Disabled""></i></span><span><span><i class=""far fa-fw fa-gear "" title=""General settings""></i></span> General", generalTabSchema);
			}

			// FILES
			var filesTabSchema = GetPathTabDefaultSchema(isLogFileEvent);

			// Path tab fields differ by layout; see GetPathTabDefaultSchema.
			pathContainer.AddSchemaInContainer("tabFiles", @"<span><i class=""far fa-fw fa-folder-open "" title=""Folder and file settings""></i></span> Path", filesTabSchema);

			if (isLogFileEvent)
			{
				// MATCH
				var startSchemaMatch = GetStartSchemaMatch(nameof(LogFileEvent.StartMatch));
				// nameof(LogFileEvent.StartMatch) makes the keys "StartMatch.LineContains" and so
				// on, so renaming the property changes the keys too.
				pathContainer.AddSchemaInContainer("tabStartMatch", @"<span><i class=""far fa-fw fa-arrow-from-left "" title=""Start match options""></i></span> Start Match", startSchemaMatch);

				var endSchemaMatch = GetEndSchemaMatch(nameof(LogFileEvent.EndMatch));
				// Keys are prefixed with "EndMatch." in the same way, except the two time-span
				// thresholds, which stay top-level.
				pathContainer.AddSchemaInContainer("tabEndMatch", @"<span><i class=""far fa-fw fa-arrow-to-right "" title=""End match options""></i></span> End Match", endSchemaMatch);
				// Panel title shows the disabled icon and the row's Name from LogFileEvents.
				repeatContainer.AddSchemaInContainer("accordionPath", @"<span ng-show=""!$AutoField.this.LogFileEvents[$index].Enabled""><i class=""far fa-fw fa-ban text-danger"" title=""Disabled""></i></span><span>{{$AutoField.this.LogFileEvents[$index].Name}}", pathContainer);
			}
			else
			{
				// MATCH
				var filterSchemaMatch = GetLogFileSchemaMatch(nameof(LogFile.Match));
				// Content files get one Match tab keyed under "Match.", matching LogFile.Match.
				pathContainer.AddSchemaInContainer("tabMatch", @"<span><i class=""far fa-fw fa-arrow-from-left "" title=""Match options""></i></span> Match", filterSchemaMatch);
				// Panel title bound to LogFiles rows.
				repeatContainer.AddSchemaInContainer("accordionPath", @"<span ng-show=""!$AutoField.this.LogFiles[$index].Enabled""><i class=""far fa-fw fa-ban text-danger"" title=""Disabled""></i></span><span>{{$AutoField.this.LogFiles[$index].Name}}", pathContainer);
			}

			// TIME OPTIONS
			pathContainer.AddSchemaInContainer("tabTimeOptions", @"<span><i class=""far fa-fw fa-calendar-circle-minus "" title=""Options related to the time in use including files and/or content""></i></span> Time options", GetTimeOptionsTabContent(isLogFileEvent));

			// A one-element list, as SchemaRepeat expects.
			var repeatSchema = new List<ISchema>
			{
				repeatContainer
			};

			return repeatSchema;
		}

		/// <summary>
		/// Both layouts require Folder and offer an optional RegEx Filter. Only content files add
		/// Include child folders and the child folder filter.
		/// </summary>
		private static List<ISchema> GetPathTabDefaultSchema(bool isLogFileEvent)
		{
			List<ISchema> filesSchema;

			// For content files, the child folder filter is shown only when the IncludeChildFolder
			// checkbox is checked.
			if (!isLogFileEvent)
			{
				filesSchema =
				[
					new SchemaInputAttrMsgs(
						nameof(IPath.Folder),
						FieldType.text,
						"Folder",
						"The folder where to look for log files to monitor. Provide a valid path that the agent can reach",
						new AttributeRequired { Required = true },
						new MessageRequired { Required = "Folder is required" }
					),
					new SchemaInput(
						nameof(IPath.Filter),
						FieldType.text,
						"Filter",
						"To get a specific type of files, enter a matching RegEx-based expression"
					),

					// Check-box (bool)
					new SchemaCheckbox("IncludeChildFolder", "Include child folders", "When checked, include content in child folders"),
					new SchemaInputAttr(
						"ChildFolderRegexFilter",
						FieldType.text,
						"Child folder filter",
						"To get specific child folders, enter a matching RegEx-based expression",
						new AttributeShowOnCheckbox("IncludeChildFolder")
					)
				];
			}
			else
			{
				// Event layout: folder and filter only, matching the LogFileEvent default, which
				// has no IncludeChildFolder.
				filesSchema =
				[
					new SchemaInputAttrMsgs(
						nameof(IPath.Folder),
						FieldType.text,
						"Folder",
						"The folder where to look for log files to monitor. Provide a valid path that the agent can reach",
						new AttributeRequired { Required = true },
						new MessageRequired { Required = "Folder is required" }
					),
					new SchemaInput(
						nameof(IPath.Filter),
						FieldType.text,
						"Filter",
						"To get a specific type of file, enter a matching RegEx-based expression"
					)
				];
			}

			return filesSchema;
		}

		/// <summary>
		/// General tab fields: Enabled checkbox, required display name, optional description, then
		/// a required ApplicationId added by the extension below.
		/// </summary>
		private static List<ISchema> GetGeneralTabDefaultSchema()
		{
			List<ISchema> generalSchema =
			[
				// Check-box (bool)
				new SchemaCheckbox("Enabled", "Enabled", "When checked, this Monitoring configuration is active")
			];

			generalSchema.Add(
				new SchemaInputAttrMsgs(
					nameof(IValidation.Name),
					FieldType.text,
					"Display name",
					"A user-friendly name for this Monitoring configuration",
					new AttributeRequired { Required = true },
					new MessageRequired { Required = "Display name is required" }
				)
			);

			// SHOW AS TEXTAREA
			generalSchema.Add(new SchemaInput("Description", FieldType.textarea, "Description", "The user-friendly short description for this Monitoring configuration"));

			// Called without a parent name, so the key stays plain "ApplicationId" and binds on
			// the row itself.
			generalSchema.AddApplicationIdSchema();

			return generalSchema;
		}

		/// <summary>
		/// Start match fields, each key prefixed with propertyName plus a dot. LineContains,
		/// MatchDate, MatchDateGroups, MatchValue and MatchValueGroups are required. DateTimeFormat
		/// is marked not required, and the time zone checkbox and ErrorIfOnLine carry no rule.
		/// </summary>
		private static List<ISchema> GetStartSchemaMatch(string propertyName)
		{
			List<ISchema> matchSchema =
			[
				new SchemaInputAttrMsgs(
				propertyName + ".LineContains",
				FieldType.text,
				"Line contains",
				"Enter the RegEx to check if the line contains a match, 'X' start to check for date, value and error(s)",
				new AttributeRequired { Required = true },
				new MessageRequired { Required = "Line Contains, is required" }),
				new SchemaInputAttrMsgs(
				propertyName + ".MatchDate",
				FieldType.text, "Match date",
				"Enter the RegEx to extract the date and time (according to the format in the log file)",
				new AttributeRequired { Required = true },
				new MessageRequired { Required = "Match Date, is required" }
				),
				new SchemaInputAttrMsgs(
				   propertyName + ".DateTimeFormat",
				   FieldType.text,
				   "Date Time Format (Optional)",
				   "Enter the Date Time format to use in the conversion to a DateTime, i.e yyyy-MM-dd HH:mm:ss.fffZ",
				   new AttributeRequired { Required = false },
				   new MessageRequired { Required = string.Empty }
				),
				new SchemaInputAttrMsgs(
				propertyName + ".MatchDateGroups",
				FieldType.text,
				"Matched date groups",
				@"The RegEx match group numbers, or named groups (comma-separated list). E.g. '^([0-9]{4}-[0-9]{2}-[0-9]{2}[T\s]?[0-9]{2}:[0-9]{2}:[0-9]{2}\.[0-9]{3}(\+[0-9]{2}:[0-9]{2})?)', use number 1",
				new AttributeRequired { Required = true },
				new MessageRequired { Required = "Matched group is required" }),

			new SchemaCheckbox(
				propertyName + ".UseAgentTimeZone",
				"Use Agent time zone",
				"Use this setting when the date and time lack the UTC 'Z' indicator or offset. When checked, assume the date-time is in the same time zone as the agent. Otherwise, assume the date-time is UTC"),
			new SchemaInputAttrMsgs(
				propertyName + ".MatchValue",
				FieldType.text,
				"Match value",
				"Enter the RegEx to extract the value to be used to compare with the 'End Match'",
				new AttributeRequired { Required = true },
				new MessageRequired { Required = "Match Value, is required" }
			),
			new SchemaInputAttrMsgs(
				propertyName + ".MatchValueGroups",
				FieldType.text,
				"Matched value groups",
				"The RegEx match should group the specified numbers, or named groups (comma-separated list). E.g. 'Loading value '([0-9A-Z]{1,})', use number 1",
				new AttributeRequired { Required = true },
				new MessageRequired { Required = "Matched value groups, is required" }
				),
			new SchemaInput(
				propertyName + ".ErrorIfOnLine",
				FieldType.text,
				"Error, if found on line",
				"If the line contains a RegEx match 'X' issue the error alert")
			];

			return matchSchema;
		}

		/// <summary>
		/// Content files get only LineContains here. Their date fields live on the Time options
		/// tab, and LogFile's MatchValue fields have no input in this form.
		/// </summary>
		private static List<ISchema> GetLogFileSchemaMatch(string propertyName)
		{
			List<ISchema> matchSchema =
			[
				new SchemaInputAttrMsgs(
				propertyName + ".LineContains",
				FieldType.text,
				"Line contains",
				"Enter the RegEx, to check if the line contains a match, 'X' start to check for date, value and error(s)",
				new AttributeRequired { Required = true },
				new MessageRequired { Required = "Line Contains, is required" })
			];

			return matchSchema;
		}

		/// <summary>
		/// Same fields as the start match plus WarningTimeSpan and ErrorTimeSpan. Those two use
		/// nameof without the prefix, so they bind to the LogFileEvent row even though they appear
		/// on the End Match tab.
		/// </summary>
		private static List<ISchema> GetEndSchemaMatch(string propertyName)
		{
			List<ISchema> matchSchema =
			[
				new SchemaInputAttrMsgs(
				propertyName + ".LineContains",
				FieldType.text, "Line contains",
				"Enter the RegEx to check if the line contains a match, 'X' start to check for date, value and error(s)",
				new AttributeRequired { Required = true },
				new MessageRequired { Required = "Line Contains is required" }),
				new SchemaInputAttrMsgs(
				propertyName + ".MatchDate",
				FieldType.text, "Match date",
				"Enter the RegEx to extract the date and time (according to the format in the log file)",
				new AttributeRequired { Required = true },
				new MessageRequired { Required = "Match Date is required" }
				),
				new SchemaInputAttrMsgs(
				   propertyName + ".DateTimeFormat",
				   FieldType.text,
				   "Date Time Format (Optional)",
				   "Enter the Date Time format to use in the conversion to a DateTime, i.e yyyy-MM-dd HH:mm:ss.fffZ",
				   new AttributeRequired { Required = false },
				   new MessageRequired { Required = string.Empty }
				),
				new SchemaInputAttrMsgs(
				propertyName + ".MatchDateGroups",
				FieldType.text,
				"Matched date groups",
				@"The RegEx match group numbers, or named groups (comma separated list). E.g. '^([0-9]{4}-[0-9]{2}-[0-9]{2}[T\s]?[0-9]{2}:[0-9]{2}:[0-9]{2}\.[0-9]{3}(\+[0-9]{2}:[0-9]{2})?)', use number 1",
				new AttributeRequired { Required = true },
				new MessageRequired { Required = "Matched group is required" }),

			new SchemaCheckbox(
				propertyName + ".UseAgentTimeZone",
				"Use Agent time zone",
				"Use this setting when the date and time lack the UTC 'Z' indicator or offset. When checked, assume the date-time is in the same time zone as the agent. Otherwise, assume the date-time is UTC"),
			new SchemaInputAttrMsgs(
				propertyName + ".MatchValue",
				FieldType.text,
				"Match value",
				"Enter the RegEx to extract the value to be used to compare 'Start Match' value with the 'End Match' value",
				new AttributeRequired { Required = true },
				new MessageRequired { Required = "Match Value is required" }
			),
			new SchemaInputAttrMsgs(
				propertyName + ".MatchValueGroups",
				FieldType.text,
				"Matched value groups",
				"The RegEx match should group the specified numbers, or named groups (comma separated list). E.g. 'Loading value '([0-9A-Z]{1,})', use number 1",
				new AttributeRequired { Required = true },
				new MessageRequired { Required = "Matched group is required" }
				),
			new SchemaInput(
				propertyName + ".ErrorIfOnLine",
				FieldType.text,
				"Error, if found on line",
				"If the line contains a RegEx match 'X' issue the error alert"
			),

			// WarningTimeSpan SETTING - Warning if File event is longer than expected.
			new SchemaInputAttrMsgs(
				nameof(LogFileEvent.WarningTimeSpan),
				FieldType.text,
				"Warning Time Span",
				"Issue the warning alert, if the matching event (Match End) did not happen within this threshold",
				new AttributeRequired { Required = true },
				new MessageRequired { Required = string.Empty }
			),

			// ErrorTimeSpan SETTING - Error if File event is longer than expected.
			new SchemaInputAttrMsgs(
				nameof(LogFileEvent.ErrorTimeSpan),
				FieldType.text,
				"Error Time Span",
				"Issue the error alert, if the matching event (Match End) did not happen within this threshold",
				new AttributeRequired { Required = true },
				new MessageRequired { Required = string.Empty }
			)
			];

			return matchSchema;
		}

		/// <summary>
		/// Adds Application ids Schema ID
		/// </summary>
		/// <param name="schema">The schema.</param>
		/// <param name="parrentObjectName">Name of the parrent object.</param>
		private static void AddApplicationIdSchema(this List<ISchema> schema, string parrentObjectName = null)
		{
			// Without a parent name the key is plain; with parent "Foo" it becomes
			// "Foo.ApplicationId". A null, empty or whitespace name leaves no prefix.
			var appendText = string.Empty;

			if (!string.IsNullOrWhiteSpace(parrentObjectName))
			{
				appendText = parrentObjectName + ".";
			}

			// Only required here, with no minimum, unlike the Applications tab, which enforces Min
			// 1; the link to an existing application is described in the help text but not
			// checked.
			schema.Add(
					new SchemaInputAttrMsgs(
						appendText + nameof(IValidation.ApplicationId),
						FieldType.number,
						"Application ID",
						"Associate this configuration with an Application. Ensure the ID is matching an entry in the Applications collection",
						new AttributeRequired { Required = true },
						new MessageRequired { Required = "Application ID is required" }
					)
				);
		}
	}
}
