/*
 * Builds the JSON form schema that a front end renders to edit the file-folder agent's remote
 * configuration. GetSchema creates a root tab set with these tabs: SMB/Windows, NFS, SFTP, FTP,
 * Applications, Categories, general and secret-management Settings, and an AI diagnostics tab from
 * a shared builder. Each builder returns a list of schema nodes nested in tab containers,
 * accordions and repeats bound to dotted property paths, and the result is serialized with
 * Newtonsoft.Json. The nested attribute classes write AngularJS-style ngShow and ngRequired
 * expressions over $data, so fields appear or become required from checkbox or select values.
 * StaticValues supplies the option dictionaries that select option strings reach by name under
 * $AutoField.values. Only the static default objects outlive a call; every other node is built
 * fresh each time.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.FileFolder.Settings;
using Gallerel.Agent.FileFolder.Settings.Configurations;
using Gallerel.Libraries.Agent.AutoFields;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Containers;
using Gallerel.Libraries.Agent.AutoFields.Containers.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Messages.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.Libraries.SettingsProtection;
using Serilog.Events;
using SchemaContainers = Gallerel.Libraries.Agent.AutoFields.Schemas.SchemaContainers;
using System.Linq.Expressions;
using System.Security.Cryptography.X509Certificates;

namespace Gallerel.Agent.FileFolder.Services;

/// <summary>
/// The string GetSchema returns describes the editing form and its option lists; it carries no
/// configured settings values.
/// </summary>
public class RemoteConfigJsonService
	: Libraries.Agent.Abstractions.IRemoteConfigJsonService
{
	/// <summary>
	/// Shared default objects passed to each SchemaRepeat as its defaultValue for new entries. They
	/// are created once when the type is initialized and serialized on every GetSchema call, so
	/// mutating one would change every later schema.
	/// </summary>
	private static readonly SmbFolderConfiguration SmbFolderDefault = SmbFolderConfiguration.CreateDefault();
	private static readonly FtpLocationConfiguration FtpLocationDefault = FtpLocationConfiguration.CreateDefault();
	private static readonly SshLocationConfiguration SshLocationDefault = SshLocationConfiguration.CreateDefault();
	private static readonly NfsLocationConfiguration NfsLocationDefault = NfsLocationConfiguration.CreateDefault();

	/// <summary>
	/// Default for a new row in each protocol's SchedulingIntervals repeat, built in
	/// GetSchedulingTab.
	/// </summary>
	private static readonly ScheduleInterval ScheduleIntervalDefault = ScheduleInterval.CreateDefault();

	/// <summary>
	/// Blank child-folder defaults for the exclude and include lists. Name and Expression start
	/// empty and IgnoreCase false, while the Name and Expression inputs built for these lists are
	/// marked required.
	/// </summary>
	private static readonly ExcludeChildFolder ExcludeChildFolderDefault = new ExcludeChildFolder { Name = string.Empty };
	private static readonly ExcludeChildFolderRegEx ExcludeChildFolderRegExDefault = new ExcludeChildFolderRegEx { Expression = string.Empty, IgnoreCase = false };
	private static readonly IncludeChildFolderRegEx IncludeChildFolderRegExDefault = new IncludeChildFolderRegEx { Expression = string.Empty, IgnoreCase = false };

	/// <summary>
	/// Applications and categories start with id -1. The id inputs in GetApplicationsTab and
	/// GetCategoriesTab demand a minimum of 1, so a newly added entry fails that check until a real
	/// id is typed in.
	/// </summary>
	private static readonly ApplicationConfig ApplicationDefault = new ApplicationConfig { ApplicationId = -1, Name = string.Empty, Description = string.Empty };
	private static readonly CategoryConfig CategoryDefault = new CategoryConfig { CategoryId = -1, Name = string.Empty, Description = string.Empty };

	// Test id prefix used for form inputs: e.g "ff-tabs-root" or "ff-settings-environment".
	private const string TestIdPrefix = "ff-";

	// Backslash-separated UNC/DFS-style example.
	private const string IncludeExampleBackslash = "\\\\failed$";
	// Forward-slash FTP/SSH-style example.
	private const string IncludeExampleForwardSlash = "/failed$";
	// Relative NFS-style example.
	private const string IncludeExampleRelative = "(?:^|\\\\)failed$";

	// Shared per-protocol exclude path descriptions with folder-name-format guidance.
	private const string ExcludeFolderPathDescriptionSmb = "The full path of the folder to exclude, exactly as the agent sees it (matched case-insensitively). Example: '\\\\server\\share\\app\\archive'. Do not end with a trailing '\\'.";
	/// <summary>
	/// Each protocol gets its own wording because separators and root handling differ. The chosen
	/// string is passed to RepeatExcludeChildFoldersSchema and becomes the Folder path input's help
	/// text.
	/// </summary>
	private const string ExcludeFolderPathDescriptionFtp = "The full path of the folder to exclude, including the root path (matched case-insensitively). Example: '/data/archive'. Do not end with a trailing '/'.";
	private const string ExcludeFolderPathDescriptionSsh = "The full path of the folder to exclude, including the root path (matched case-insensitively). Example: '/upload/archive'. Do not end with a trailing '/'.";
	private const string ExcludeFolderPathDescriptionNfs = "The path of the folder to exclude, relative to the exported root folder. Example: 'ABC\\archive'. NFS matches this value as text anywhere in the path, so 'ABC\\archive' also excludes a folder such as 'oldABC\\archive-copy', and a plain name like 'archive' excludes every folder whose path contains it.";

	/// <summary>
	/// Builds the shared help text for the include-by-regex lists by splicing in a protocol
	/// example. With IncludeExampleForwardSlash the text reads "...for example '/failed$' counts
	/// files in every 'failed' folder...". The same example goes to
	/// RepeatIncludeChildFoldersRegExSchema, so the list help and its Expression input quote the
	/// same pattern.
	/// </summary>
	private static string IncludeChildFoldersByRegExDescription(string example)
		=> "Optional. When one or more expressions are set, only files inside matching folders are counted. Every other folder is still searched, so matching folders nested deeper are still found - for example '" + example + "' counts files in every 'failed' folder at any level while ignoring files in the folders above them. Leave the list empty to count files in all included folders.";

	// SchemaRepeat with an optional test id.
	public class SchemaRepeatWithTestId : SchemaRepeat
	{
		/// <summary>
		/// Lower-case property with no JsonProperty attribute, so the default Newtonsoft contract
		/// writes it as "testId" beside the base fields. It is null when the caller passes no id.
		/// </summary>
		public string testId { get; set; }

		/// <summary>
		/// Forwards every argument except the test id to SchemaRepeat unchanged.
		/// </summary>
		public SchemaRepeatWithTestId(string repeatProperty, string label, string description, List<ISchema> children, object defaultValue, string testId = null)
			: base(repeatProperty, label, description, children, defaultValue)
		{
			this.testId = testId;
		}
	}

	// SchemaContainers with an optional test id.
	public class SchemaContainersWithTestId : SchemaContainers
	{
		public string testId { get; set; }

		/// <summary>
		/// Used for the three tab containers built in GetSchema, GetGlobalSettings and
		/// GetSecretManagementFields. Each passes TestIdPrefix plus a fixed suffix.
		/// </summary>
		public SchemaContainersWithTestId(ContainerType containerType, string testId = null)
			: base(containerType)
		{
			this.testId = testId;
		}
	}

	// SchemaInputAttrMsgs with a test id.
	public class SchemaInputAttrMsgsWithTestId : SchemaInputAttrMsgs
	{
		public string testId { get; set; }

		/// <summary>
		/// Here the test id is a required parameter. Callers pass it by name for the general
		/// settings inputs, the per-source polling interval and the certificate inputs.
		/// </summary>
		public SchemaInputAttrMsgsWithTestId(string property, FieldType fieldType, string label, string description, IAttribute attr, IMessage msgs, string testId)
			: base(property, fieldType, label, description, attr, msgs)
		{
			this.testId = testId;
		}
	}

	// SchemaCheckboxOverride with a test id.
	public class SchemaCheckboxOverrideWithTestId : SchemaCheckboxOverride
	{
		public string testId { get; set; }

		/// <summary>
		/// Checkbox variant used for the auto-generate certificate flag and for UseLazyLoading; the
		/// test id is its only addition to SchemaCheckboxOverride.
		/// </summary>
		public SchemaCheckboxOverrideWithTestId(string property, string label, string description, string testId)
			: base(property, label, description)
		{
			this.testId = testId;
		}
	}

	/// <summary>
	/// Accordion section that carries its own visibility attribute. In this file only
	/// AddMultipleDaysSchemaForIntervalType uses it: the day checkboxes appear when the schedule
	/// Type select holds the multiple-days value.
	/// </summary>
	public class SchemaAccordionAttributeShowOnSelect : SchemaAcordion
	{
		public IAttribute attr { get; set; }

		public SchemaAccordionAttributeShowOnSelect(string property, string name, string select, string selectValue)
			: base(property, name)
		{
			// The select property name and the value are handed straight to AttributeShowOnSelect.
			// The value arrives as text made from the enum's integer.
			this.attr = new AttributeShowOnSelect(select, selectValue);
		}
	}

	/// <summary>
	/// Visibility and the required rule both follow an OR of two checkboxes.
	/// GetSshAuthenticationTab uses it for the user name, so the name is shown and required when
	/// either password login or private-key login is enabled.
	/// </summary>
	public class AttributeShowRequiredOnCheckboxsOr : IAttribute
	{
		[Newtonsoft.Json.JsonProperty("ngShow")]
		public string NgShow { get; set; }

		[Newtonsoft.Json.JsonProperty("ngRequired")]
		public string NgRequired { get; set; }

		[Newtonsoft.Json.JsonProperty("ngFocus")]
		public string NgFocus { get; set; }

		public AttributeShowRequiredOnCheckboxsOr(string checkbox1, string checkbox2)
		{
			// Serialized as an empty ngFocus value. It is the only attribute class here with this
			// property.
			this.NgFocus = string.Empty;
			// For UseUsernamePasswordEnabled and UsePrivateKeyEnabled this yields
			// "$data.UseUsernamePasswordEnabled || $data.UsePrivateKeyEnabled", evaluated by the
			// form against $data.
			this.NgShow = $"$data.{checkbox1} || $data.{checkbox2}";
			// Reusing the show expression makes the field required exactly while it is visible, so
			// a hidden field is never flagged as required.
			this.NgRequired = this.NgShow;
		}
	}

	/// <summary>
	/// Combines the checkbox-driven show and required rule with numeric bounds. MaxFilesToList
	/// passes max 50 and min 1. With ReturnAllFileNames checked, 0 or 51 is out of range; with it
	/// unchecked the field is hidden and not required.
	/// </summary>
	public class AttrShowRequiredMaxMinOnCheckbox : IAttribute
	{
		[Newtonsoft.Json.JsonProperty("ngShow")]
		public string NgShow { get; set; }

		[Newtonsoft.Json.JsonProperty("ngRequired")]
		public string NgRequired { get; set; }

		[Newtonsoft.Json.JsonProperty("max")]
		public long Max { get; set; }

		[Newtonsoft.Json.JsonProperty("min")]
		public long Min { get; set; }

		/// <summary>
		/// Max comes before min in the parameter list. GetSizeFilter, for example, passes
		/// (checkbox, long.MaxValue, 0).
		/// </summary>
		public AttrShowRequiredMaxMinOnCheckbox(string checkbox, long max, long min)
		{
			this.NgShow = $"$data.{checkbox}";
			this.NgRequired = this.NgShow;
			this.Max = max;
			this.Min = min;
		}
	}

	/// <summary>
	/// Plain show-and-require on one checkbox. The property name goes into the expression as-is, so
	/// nested paths work: "Impersonation.Enabled" gives "$data.Impersonation.Enabled".
	/// </summary>
	public class AttrShowRequiredOnCheckbox : IAttribute
	{
		[Newtonsoft.Json.JsonProperty("ngShow")]
		public string NgShow { get; set; }

		[Newtonsoft.Json.JsonProperty("ngRequired")]
		public string NgRequired { get; set; }

		public AttrShowRequiredOnCheckbox(string checkbox)
		{
			this.NgShow = $"$data.{checkbox}";
			this.NgRequired = this.NgShow;
		}
	}

	/// <summary>
	/// Show-only rule on a numeric select value, with no required part.
	/// </summary>
	public class AttrShowOnSelectValue : IAttribute
	{
		[Newtonsoft.Json.JsonProperty("ngShow")]
		public string NgShow { get; set; }

		public AttrShowOnSelectValue(string property, int value)
		{
			// GetNfsBasicTab passes (Version, 4), giving "$data.Version==4", so the NFS Port input
			// appears only for NFSv4.
			this.NgShow = $"$data.{property}=={value}";
		}
	}

	/// <summary>
	/// Inverse of AttrShowOnSelectValue, also show-only.
	/// </summary>
	public class AttrHideOnSelectValue : IAttribute
	{
		[Newtonsoft.Json.JsonProperty("ngShow")]
		public string NgShow { get; set; }

		public AttrHideOnSelectValue(string property, int value)
		{
			// For (Version, 4) the expression is "$data.Version!=4". UsePrivilegedPorts stays
			// visible for v2 and v3 and is hidden for v4.
			this.NgShow = $"$data.{property}!={value}";
		}
	}

	/// <summary>
	/// Option lists for the selects in the schema. Option strings reach them by property name
	/// through $AutoField.values, so each property name here must match the text in its option
	/// string. Several option strings spell the name as a literal, and the compiler does not check
	/// those.
	/// </summary>
	private class StaticValues : IValues
	{
		public Dictionary<string, string> LogLevels { get; }

		public Dictionary<string, string> AiProviders { get; } = new Dictionary<string, string>();

		public Dictionary<string, string> EncryptionAlgorithmList { get; }

		public Dictionary<string, string> CertificateStoreList { get; set; }
		public Dictionary<string, string> CertificateStoreLocationList { get; set; }

		public Dictionary<int,string> CertificateKeySizeList { get; set; }

		/// <summary>
		/// Keys are the stored numbers. JSON object keys are always strings, so option strings use
		/// "(key*1)" to turn them back into numbers: "2" becomes 2 for Modified.
		/// </summary>
		public Dictionary<int, string> TimeEvaluationType { get; } = new Dictionary<int, string>
		{
			{ 1, "Created" },
			{ 2, "Modified" },
		};


		/// <summary>
		/// Values for the FTP Encryption mode select; the select stores the key (0, 1 or 2), not
		/// the label.
		/// </summary>
		public Dictionary<int, string> EncryptionModeList { get; } = new Dictionary<int, string>
		{
			{ 0, "None" },
			{ 1, "Implicit" },
			{ 2, "Explicit" },
		};

		/// <summary>
		/// Keys are not in numeric order: the passive choices (0, 2, 3, 4) come before the active
		/// ones (1, 5, 6). The select stores the key rather than the position, so reordering
		/// entries leaves saved values unchanged, but changing a key does not.
		/// </summary>
		public Dictionary<int, string> FtpDataConnectionTypeList { get; } = new Dictionary<int, string>
		{
			{ 0, "Auto Passive" },
			{ 2, "PASV" },
			{ 3, "PASVEX" },
			{ 4, "EPSV" },
			{ 1, "Auto Active" },
			{ 5, "PORT" },
			{ 6, "EPRT" }
		};

		/// <summary>
		/// Keys for the SFTP Proxy type select. 0 ("None") is the choice the proxy tab's help text
		/// calls the default.
		/// </summary>
		public Dictionary<int, string> ProxyTypes { get; } = new Dictionary<int, string>
		{
			{ 0, "None" },
			{ 1, "Socks4" },
			{ 2, "Socks5" },
			{ 3, "Http" }
		};

		/// <summary>
		/// Numbering matches System.DayOfWeek, where Sunday is 0 and Monday 1. Sunday is only
		/// listed last here; its key stays 0.
		/// </summary>
		public Dictionary<int, string> DayOfWeek { get; } = new Dictionary<int, string>
		{
			{ 1, "Monday" },
			{ 2, "Tuesday" },
			{ 3, "Wednesday" },
			{ 4, "Thursday" },
			{ 5, "Friday" },
			{ 6, "Saturday" },
			{ 0, "Sunday" }
		};

		/// <summary>
		/// GetSchedulesDaysSettingsTab compares the selected number with ScheduleType values to
		/// decide which schedule inputs are shown.
		/// </summary>
		public Dictionary<int, string> ScheduleIntervalType { get; } = new Dictionary<int, string>
		{
			{ 0, "Single range" },
			{ 1, "Multiple Days" }
		};

		/// <summary>
		/// Stored as 0 or 1 by the NFS Encoding select through "(key*1)".
		/// </summary>
		public Dictionary<int, string> NfsEncodingList { get; } = new Dictionary<int, string>
		{
			{ 0, "ASCII" },
			{ 1, "UTF-8" }
		};

		/// <summary>
		/// Keys are the version numbers themselves, so the show and hide rules in the NFS tabs can
		/// compare against the literal 4.
		/// </summary>
		public Dictionary<int, string> NfsVersionList { get; } = new Dictionary<int, string>
		{
			{ 2, "v2" },
			{ 3, "v3" },
			{ 4, "v4" }
		};

		/// <summary>
		/// Only LogLevels, AiProviders, EncryptionAlgorithmList and the certificate lists are
		/// filled here; the others use property initializers. LogLevels, EncryptionAlgorithmList
		/// and CertificateStoreList are keyed by text, and their selects use "key as value" without
		/// numeric conversion.
		/// </summary>
		public StaticValues()
		{
			this.LogLevels = new Dictionary<string, string>();

			// Enum.GetValues returns Serilog's LogEventLevel members in ascending numeric order,
			// Verbose through Fatal. Each name is both key and label, so the stored value is a
			// level name such as "Information".
			foreach (var logLevel in Enum.GetValues(typeof(LogEventLevel)))
			{
				this.LogLevels.Add(logLevel.ToString(), logLevel.ToString());
			}

			this.AiProviders.Add("Azure", "Azure OpenAI");
			this.AiProviders.Add("OpenAI", "OpenAI.com");
			this.AiProviders.Add("Ollama", "Ollama (Local)");

			this.EncryptionAlgorithmList = new Dictionary<string, string>
			{
				{ "AES256-RSA-OAEP", "AES256-RSA-OAEP" },
			};

			this.CertificateStoreList = new Dictionary<string, string>
			{
				{ "WindowsCertificateStore", "Windows Certificate Store" }
			};

			this.CertificateStoreLocationList = new Dictionary<string, string>
			{
				{ "CurrentUser", "Current User" },
				{ "LocalMachine", "Local Machine" }
			};

			// Key sizes in bits for the certificate Key Size select. It uses "(key*1)", so
			// choosing 3072 stores the number 3072 rather than the text.
			this.CertificateKeySizeList = new Dictionary<int, string>
			{
				{ 2048, "2048 - Minimum recommended" },
				{ 3072, "3072 - Good balance of security/performance" },
				{ 4096, "4096 - High security" },
				{ 7680, "7680 - Very high security (uncommon)" },
				{ 8192, "8192 - Maximum practical size" },
				{ 15360, "15360 - Extremely rare, mostly theoretical" },
			};

		}
	}

	public AgentSettingsModel AgentSettingsModel { get; internal set; }

	/// <summary>
	/// Builds the whole form on each call: fresh StaticValues for the option lists, one root tab
	/// container holding eight tabs, then serialization of the container. Nothing is cached between
	/// calls.
	/// </summary>
	public string GetSchema()
	{
		AutoFieldsContainer fields = new AutoFieldsContainer();

		fields.values = new StaticValues();
		fields.schema = new List<ISchema>();

		SchemaContainersWithTestId tabStructure = new SchemaContainersWithTestId(ContainerType.Tabs, TestIdPrefix + "tabs-root");

		// Each tab label counts entries with an interpolation such as
		// {{$AutoField.this.Settings.Monitoring.Folders.length}}. That path must match the repeat
		// path used inside the tab's builder, or the count no longer tracks the list.
		tabStructure.AddSchemaInContainer("tabSmbWindows", "<span><i class=\"far fa-fw fa-folders\" title=\"SMB shares and Windows folder monitoring\"></i></span> SMB/Windows ({{$AutoField.this.Settings.Monitoring.Folders.length}})", GetSmbWindowsTab());
		tabStructure.AddSchemaInContainer("tabNfs", "<span><i class=\"fas fa-fw fa-folders\" title=\"NFS shares monitoring\"></i></span> NFS ({{$AutoField.this.Settings.Monitoring.NfsLocations.length}})", GetNfsTab());
		tabStructure.AddSchemaInContainer("tabSsh", "<span><i class=\"far fa-fw fa-file-certificate\" title=\"SFTP folder monitoring\"></i></span> SFTP (SSH) ({{$AutoField.this.Settings.Monitoring.SshLocations.length}})", GetSshTab());
		tabStructure.AddSchemaInContainer("tabFtp", "<span><i class=\"far fa-fw fa-file-export\" title=\"FTP folder monitoring\"></i></span> FTP/FTPS ({{$AutoField.this.Settings.Monitoring.FtpLocations.length}})", GetFtpTab());
		tabStructure.AddSchemaInContainer("tabApplication", "<span><i class=\"far fa-fw fa-box-open\" title=\"List of Applications to group by\"></i></span> Applications ({{$AutoField.this.Settings.Monitoring.Applications.length}})", GetApplicationsTab());
		tabStructure.AddSchemaInContainer("tabCategory", "<span><i class=\"far fa-fw fa-folder\" title=\"List of Categories to group by\"></i></span> Categories ({{$AutoField.this.Settings.Monitoring.Categories.length}})", GetCategoriesTab());

		// The bug icon shows only while $AutoField.this.Debug is truthy. That flag is read from
		// the edited data; no field in this schema defines it.
		tabStructure.AddSchemaInContainer("tabSettings", "<span ng-show=\"$AutoField.this.Debug\" title=\"Debug enabled\"><i class=\"far fa-fw fa-bug text-warning\"></i></span> <span><i class=\"far fa-fw fa-gear\" title=\"General settings\"></i></span> Settings", GetGlobalSettings());
		// Both the label and the fields of the AI diagnostics tab come from the shared
		// AiDiagnosticsSchemaBuilder; this file only places the tab.
		tabStructure.AddSchemaInContainer("tabAIDiagnostics", Libraries.Agent.AutoFields.AiDiagnosticsSchemaBuilder.GetTabLabel(), Libraries.Agent.AutoFields.AiDiagnosticsSchemaBuilder.GetSchema());

		fields.schema.Add(tabStructure);

		// Serialized with JsonConvert.SerializeObject and no explicit settings. Newtonsoft uses
		// each node's runtime type, so testId from the WithTestId subclasses and attr on the
		// accordion subclass appear even though the lists are typed as ISchema.
		return Newtonsoft.Json.JsonConvert.SerializeObject(fields);
	}

	/// <summary>
	/// Builds the SMB/Windows tab as one SchemaRepeat over Settings.Monitoring.Folders. Each entry
	/// renders as an accordion whose body is the header fields followed by an inner tab set. The
	/// NFS, SFTP and FTP builders repeat this shape, differing in their inner tabs and in lacking
	/// the CategoryId header field.
	/// </summary>
	private List<ISchema> GetSmbWindowsTab()
	{
		// Header fields above the inner tabs, with paths relative to the repeated entry, such as
		// "Name" for Folders[i].Name. CategoryId appears only for SMB entries; its help text
		// treats 0 as no pairing and 1 or more as an existing category.
		var test = new List<ISchema>
		{
			new SchemaCheckbox("Enabled", "Enabled", "When checked, include this configuration entry in the Monitoring"),
			new SchemaInputAttrMsgs("Name", FieldType.Text, "Display name", "A user-friendly name for this configuration, which also serves as the Resource name in Monitor Views", new AttributeRequired()
			{
				Required = true
			}, new MessageRequired()
			{
				Required = $"Display name is Required"
			}),
			new SchemaInput("Description", FieldType.TextArea, "Description", "A short, user-friendly description of this configuration entry"),
			new SchemaInputAttrMsgs("ApplicationId", FieldType.Integer, "Application ID", "To effectively organize this configuration entry by Application Name in Monitor Views, kindly provide the ID of an existing Application entry. Your input is essential for streamlined management and clarity.", new AttributeRequired()
			{
				Required = true
			}, new MessageRequired()
			{
				Required = $"Application Id is required"
			}),
			new SchemaInputAttrMsgs("CategoryId", FieldType.Integer, "Category ID", "To organize this entry by Category Name in Monitor Views, kindly provide the ID of an existing Category. Enter 0 to skip pairing; otherwise supply an ID of 1 or greater.", new AttributeRequired()
			{
				Required = true
			}, new MessageRequired()
			{
				Required = $"Category ID is required"
			}),
			new SchemaGuid("ConfigurationId", "Configuration ID", "Unique identifier for this configuration entry. Used internally to track which configuration produced which resource.", "",
				true,
				new AttributeRequired()
				{
					Required = true
				},
				new MessageRequired()
				{
					Required = $"Configuration ID is required"
				}),
		};

		// Inner containers for "accordions" accordion content
		SchemaContainers tabContent = new SchemaContainers(ContainerType.Tabs);
		// The inner tab container is appended to the header list before its tabs are filled. The
		// list holds the container object itself, so tabs added afterwards still end up inside the
		// accordion.
		test.Add(tabContent);

		tabContent.AddSchemaInContainer("tabConfig", "<span><i class=\"far fa-fw fa-gear\" title=\"Basic settings\"></i></span> Basic", GetSmbWindowsBasicTab());
		tabContent.AddSchemaInContainer("tabAdvanced", "<span><i class=\"far fa-fw fa-gears\" title=\"Advanced settings\"></i></span> Advanced", GetSmbWindowsAdvancedTab());
		// SMB passes true, so its thresholds start with the Time evaluation type select; SFTP and
		// FTP pass false.
		tabContent.AddSchemaInContainer("tabThresholds", "<span><i class=\"far fa-fw fa-square-sliders\" title=\"Thresholds\"></i></span> Thresholds", GetThresholdsTab(useTimeEvaluationType: true));
		// Unlike the other inner tabs, scheduling needs the repeat path, because its label and
		// nested accordions build absolute $AutoField.this paths from it. The name "smb-folder"
		// becomes the polling input's test id "ff-smb-folder-interval".
		AddSchedulingTab(tabContent, "Settings.Monitoring.Folders", $"{nameof(SmbFolderConfiguration.IntervalInSeconds)}", "smb-folder");
		// The green check appears when impersonation or network credentials is enabled on this
		// entry; $index is the entry's position in the Folders repeat.
		tabContent.AddSchemaInContainer("tabAuthentication", "<span title=\"Authentication settings\"><i class=\"far fa-fw fa-user-secret\"></i></span><span ng-show=\"$AutoField.this.Settings.Monitoring.Folders[$index].Impersonation.Enabled||$AutoField.this.Settings.Monitoring.Folders[$index].NetworkCredential.Enabled\" title=\"Authentication is Active\"><i class=\"fas fa-fw fa-check-circle text-success\"></i></span> Authentication", GetSmbWindowsAuthenticationTab());

		SchemaContainers tabs = new SchemaContainers(ContainerType.accordion);

		// The label shows a red ban icon for disabled entries and the entry's display name after
		// "Path:". An entry with no name shows only "Path: ".
		tabs.AddSchemaInContainer("accordionPath", "<span ng-show=\"!$AutoField.this.Settings.Monitoring.Folders[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Path: {{$AutoField.this.Settings.Monitoring.Folders[$index].Name}}", test);

		// SmbFolderDefault is passed as the repeat's defaultValue. The accordion container is the
		// repeat's only child.
		return new List<ISchema>
		{
			new SchemaRepeat("Settings.Monitoring.Folders", "Folder configurations:", "List of Windows/SMB folder configuration entries to include in the Monitoring",
				new List<ISchema> { tabs }, SmbFolderDefault)
		};
	}

	/// <summary>
	/// Basic SMB inputs: the DFS flag, the required Folder path and an optional file-name filter
	/// that its help text says is a regular expression.
	/// </summary>
	private static List<ISchema> GetSmbWindowsBasicTab() =>
	[
		new SchemaCheckbox(nameof(SmbFolderConfiguration.IsDFSShare), "Is DFS share", "When selected, the specified folder is recognized as a DFS share. If this is a DFS file share, you can include a path with sub folders directly in the Folder input field"),
		new SchemaInputAttrMsgs(nameof(SmbFolderConfiguration.Folder), FieldType.Text, "Folder", "Specify the folder that you want to monitor. Please provide a valid path that is reachable from the monitoring agent. You can use local file system paths, UNC paths, and DFS relative paths (note that this requires the 'Is DFS Share' option to be checked and a registered DFS root to be established). Additionally, you can choose to include subfolders by adjusting the relevant setting in the 'Advanced' tab", new AttributeRequired
		{
			Required = true
		}, new MessageRequired
		{
			Required = "Folder is Required"
		}),
		new SchemaInput(nameof(SmbFolderConfiguration.Filter), FieldType.Text, "File name filter", "Limit the results to files that match the provided filter ('NOTE': the format should be in RegEx)"),
	];

	/// <summary>
	/// Advanced SMB tab: the size filter inputs come first, then file-name listing, child-folder
	/// inclusion and the three child-folder lists. Each list is a SchemaRepeat whose rows come from
	/// a shared Repeat* builder, called with this tab's repeat path so row labels can address the
	/// right entry.
	/// </summary>
	private List<ISchema> GetSmbWindowsAdvancedTab()
	{
		var schema = new List<ISchema>();

		schema.AddRange(GetSizeFilter());

		schema.Add(new SchemaCheckbox(nameof(SmbFolderConfiguration.ReturnAllFileNames),
			"Return all file names in the Log Text for the Resource",
			"NOTE: Enabling this option can affect bandwidth and performance for large number of outdated files"));
		// Max files to list is shown and required only while ReturnAllFileNames is checked, with
		// bounds 1 to 50, matching the "Max 50" in its help text.
		schema.Add(new SchemaInputAttrMsgs(nameof(SmbFolderConfiguration.MaxFilesToList), FieldType.Integer, "Max files to list",
			"Maximum number of file names to include in the Log Text (Max 50)",
			new AttrShowRequiredMaxMinOnCheckbox(nameof(SmbFolderConfiguration.ReturnAllFileNames), 50, 1),
			new MessageRequired()
			{
				Required = "Required: Write the maximum number of files to list."
			}));

		schema.Add(new SchemaCheckbox(nameof(SmbFolderConfiguration.IncludeChildFolders), "Include child folders",
			"When checked, include files in subfolders not excluded by any of the exclude child folder filters"));

		// Passing ExcludeFolderPathDescriptionSmb puts the UNC example into the Folder path help
		// text; the other protocols pass their own description to the same builder.
		schema.Add(new SchemaRepeat(nameof(SmbFolderConfiguration.ExcludeChildFolders), "Exclude child folders",
			"List of child folders to exclude from monitoring if the 'Include child folders' option is checked",
			RepeatExcludeChildFoldersSchema("Settings.Monitoring.Folders", ExcludeFolderPathDescriptionSmb), ExcludeChildFolderDefault));

		schema.Add(new SchemaRepeat(nameof(SmbFolderConfiguration.ExcludeChildFoldersByRegEx), "Exclude child folders By RegEx",
			"List of matched child folders to exclude from monitoring if the 'Include child folders' option is checked. Do not include the root path in the filter.",
			RepeatExcludeChildFoldersRegExSchema("Settings.Monitoring.Folders"), ExcludeChildFolderRegExDefault));

		// The backslash example suits SMB paths. The pattern \\failed$ matches a path ending in a
		// backslash followed by "failed", such as \\server\share\in\failed.
		schema.Add(new SchemaRepeat(nameof(SmbFolderConfiguration.IncludeChildFoldersByRegEx), "Include child folders By RegEx",
			IncludeChildFoldersByRegExDescription(IncludeExampleBackslash),
			RepeatIncludeChildFoldersRegExSchema("Settings.Monitoring.Folders", IncludeExampleBackslash), IncludeChildFolderRegExDefault));

		return schema;
	}

	/// <summary>
	/// Two independent credential blocks. Each checkbox gates only its own user and password inputs
	/// through AttrShowRequiredOnCheckbox, so the form lets both blocks be enabled at once.
	/// </summary>
	private static List<ISchema> GetSmbWindowsAuthenticationTab() =>
	[
		new SchemaCheckbox("Impersonation.Enabled", "Use Windows impersonation", "When checked, access the folder with the impersonated Windows account"),
		new SchemaInputAttrMsgs("Impersonation.DomainUser", FieldType.Text, "Domain User", "The name of the Windows user account. Format: DOMAIN\\User", new AttrShowRequiredOnCheckbox("Impersonation.Enabled"), new MessageRequired()
		{
			Required = "Domain User is Required."
		}),
		new SchemaInputAttrMsgs("Impersonation.Password", FieldType.Password, "Password", "Specify the password with which to authenticate the domain user", new AttrShowRequiredOnCheckbox("Impersonation.Enabled"), new MessageRequired()
		{
			Required = "Domain Password is Required."
		}),

		new SchemaCheckbox("NetworkCredential.Enabled", "Use network credentials", "When checked, access the folder with the network credential"),
		new SchemaInputAttrMsgs("NetworkCredential.DomainUser", FieldType.Text, "Network User", "The name of the user account. Common formats: 'User', 'DOMAIN\\User' or 'HOST\\User'", new AttrShowRequiredOnCheckbox("NetworkCredential.Enabled"), new MessageRequired()
		{
			Required = "Network User is Required."
		}),
		new SchemaInputAttrMsgs("NetworkCredential.Password", FieldType.Password, "Password", "Specify the password with which to authenticate the network user", new AttrShowRequiredOnCheckbox("NetworkCredential.Enabled"), new MessageRequired()
		{
			Required = "Network Password is Required."
		})
	];

	/// <summary>
	/// NFS counterpart of GetSmbWindowsTab, bound to Settings.Monitoring.NfsLocations; its header
	/// has no CategoryId field.
	/// </summary>
	private List<ISchema> GetNfsTab()
	{
		var test = new List<ISchema>
		{
			new SchemaCheckbox("Enabled", "Enabled", "When checked, include this configuration entry in the Monitoring"),
			new SchemaInputAttrMsgs("Name", FieldType.Text, "Display name", "A user-friendly name for this configuration, which also serves as the Resource name in Monitor Views", new AttributeRequired()
			{
				Required = true
			}, new MessageRequired()
			{
				Required = $"Display name is Required"
			}),
			new SchemaInput("Description", FieldType.TextArea, "Description", "A short, user-friendly description of this configuration entry"),
			new SchemaInputAttrMsgs("ApplicationId", FieldType.Integer, "Application ID", "To effectively organize this configuration entry by Application Name in Monitor Views, kindly provide the ID of an existing Application entry. Your input is essential for streamlined management and clarity.", new AttributeRequired()
			{
				Required = true
			}, new MessageRequired()
			{
				Required = $"Application Id is required"
			}),
			new SchemaGuid("ConfigurationId", "Configuration ID", "Unique identifier for this configuration entry. Used internally to track which configuration produced which resource.", "",
				true,
				new AttributeRequired()
				{
					Required = true
				},
				new MessageRequired()
				{
					Required = $"Configuration ID is required"
				}),
		};

		// Inner containers for "accordions" accordion content
		SchemaContainers tabContent = new SchemaContainers(ContainerType.Tabs);
		test.Add(tabContent);

		tabContent.AddSchemaInContainer("tabNFSConfig", "<span title=\"Basic settings\"><i class=\"far fa-fw fa-gear\"></i></span> Basic", GetNfsBasicTab());
		tabContent.AddSchemaInContainer("tabNFSAdvanced", "<span title=\"Advanced settings\"><i class=\"far fa-fw fa-gears\"></i></span> Advanced", GetNfsAdvancedTab());
		tabContent.AddSchemaInContainer("tabNFSThresholds", "<span title=\"Thresholds\"><i class=\"far fa-fw fa-square-sliders\"></i></span> Thresholds", GetThresholdsTab(useTimeEvaluationType: true));
		// "nfs-location" yields the polling input test id "ff-nfs-location-interval", and the
		// scheduling paths are built from Settings.Monitoring.NfsLocations.
		AddSchedulingTab(tabContent, "Settings.Monitoring.NfsLocations", $"{nameof(NfsLocationConfiguration.IntervalInSeconds)}", "nfs-location");
		// The check icon appears when UseIdEnabled or Windows impersonation is enabled, the two
		// switches in GetNfsAuthenticationTab.
		tabContent.AddSchemaInContainer("tabNFSAuthentication", "<span ng-show=\"$AutoField.this.Settings.Monitoring.NfsLocations[$index].UseIdEnabled || $AutoField.this.Settings.Monitoring.NfsLocations[$index].Impersonation.Enabled\" title=\"Authentication is Active\"><i class=\"fas fa-fw fa-check-circle text-success\"></i></span><span title=\"Authentication settings\"><i class=\"far fa-fw fa-user-secret\"></i></span>Authentication", GetNfsAuthenticationTab());

		SchemaContainers tabs = new SchemaContainers(ContainerType.accordion);

		tabs.AddSchemaInContainer("accordionNFSPath", "<span ng-show=\"!$AutoField.this.Settings.Monitoring.NfsLocations[$index].Enabled\" title=\"Disabled\"><i class=\"far fa-fw fa-ban text-danger\"></i></span> Path: {{$AutoField.this.Settings.Monitoring.NfsLocations[$index].Name}}", test);

		return new List<ISchema>
		{
			new SchemaRepeat("Settings.Monitoring.NfsLocations", "NFS configurations:", "List of NFS file share configuration entries to include in the Monitoring",
				new List<ISchema> { tabs }, NfsLocationDefault)
		};
	}

	/// <summary>
	/// The Version select stores 2, 3 or 4 through "(key*1)". The Port input depends on that number
	/// being exactly 4. It only shows: it has no required rule and its message is empty.
	/// </summary>
	private static List<ISchema> GetNfsBasicTab() =>
	[
		new SchemaInputAttrMsgs(nameof(NfsLocationConfiguration.Host), FieldType.Text, "Host", "The server address (DNS name or IP-address)", new AttributeRequired
		{
			Required = true
		}, new MessageRequired()
		{
			Required = "Host is Required"
		}),
		new SchemaInputAttrMsgs(nameof(NfsLocationConfiguration.Folder), FieldType.Text, "Folder", "The NFS folder to monitor. Provide a valid NFS location reachable from the monitoring agent", new AttributeRequired
		{
			Required = true
		}, new MessageRequired()
		{
			Required = "Folder is Required"
		}),
		new SchemaSelect(nameof(NfsLocationConfiguration.Version), "Version for the NFS", "The NFS version number to use for connection", "(key*1) as value for (key,value) in $AutoField.values.NfsVersionList"),
		new SchemaInputAttrMsgs(nameof(NfsLocationConfiguration.Port), FieldType.Integer, "Port", "TCP port of the NFS server. Only applicable for NFSv4. If left empty, the default port 2049 is used.",
			new AttrShowOnSelectValue(nameof(NfsLocationConfiguration.Version), 4), new MessageRequired()),
		new SchemaInput(nameof(NfsLocationConfiguration.Filter), FieldType.Text, "Filter", "Include only files matching the provided filter (Note: RegEx format)"),
	];

	private List<ISchema> GetNfsAdvancedTab()
	{
		// Encoding stores 0 for ASCII or 1 for UTF-8. UsePrivilegedPorts is a checkbox with an
		// attribute that hides it when Version is 4.
		var schema = new List<ISchema>
		{
			new SchemaSelect(nameof(NfsLocationConfiguration.Encoding), "Encoding for the NFS", "The encoding used to connect", "(key*1) as value for (key,value) in $AutoField.values.NfsEncodingList"),
			new SchemaCheckboxAttr(nameof(NfsLocationConfiguration.UsePrivilegedPorts), FieldType.checkbox, "Use privileged ports", "When checked, the connections use dynamic ports from 665 to 1024. Not applicable for NFS V4.", new AttrHideOnSelectValue(nameof(NfsLocationConfiguration.Version), 4))
		};

		schema.AddRange(GetSizeFilter());

		schema.Add(new SchemaCheckbox(nameof(NfsLocationConfiguration.IncludeChildFolders), "Include child folders", "Enable this option to include all sub-folders. You can exclude specific child folders by adding them to any of the 'Exclude Child Folders' lists"));

		schema.Add(new SchemaRepeat(nameof(NfsLocationConfiguration.ExcludeChildFolders), "Exclude child folders",
			"List of child folders to exclude (The 'Include child folders' option must be checked)",
			RepeatExcludeChildFoldersSchema("Settings.Monitoring.NfsLocations", ExcludeFolderPathDescriptionNfs), ExcludeChildFolderDefault));

		schema.Add(new SchemaRepeat(nameof(NfsLocationConfiguration.ExcludeChildFoldersByRegEx), "Exclude child folders By RegEx",
			"List of matched child folders to exclude from monitoring if the 'Include child folders' option is checked. Do not include the root path in the filter.",
			RepeatExcludeChildFoldersRegExSchema("Settings.Monitoring.NfsLocations"), ExcludeChildFolderRegExDefault));

		// NFS paths are relative to the export. The pattern (?:^|\\)failed$ matches "failed" at
		// the start of the relative path or after a backslash: "failed" and "ABC\failed" match,
		// "ABCfailed" does not.
		schema.Add(new SchemaRepeat(nameof(NfsLocationConfiguration.IncludeChildFoldersByRegEx), "Include child folders By RegEx",
			IncludeChildFoldersByRegExDescription(IncludeExampleRelative),
			RepeatIncludeChildFoldersRegExSchema("Settings.Monitoring.NfsLocations", IncludeExampleRelative), IncludeChildFolderRegExDefault));

		return schema;
	}

	/// <summary>
	/// The group and user id inputs allow the full int range, negatives included, and are shown and
	/// required only while UseIdEnabled is checked. The Windows impersonation block below works
	/// independently.
	/// </summary>
	private static List<ISchema> GetNfsAuthenticationTab() =>
	[
		new SchemaCheckbox(nameof(NfsLocationConfiguration.UseIdEnabled), "Use Group and User Id", "When checked, access the folder with the impersonated account using the group- and user id"),
		new SchemaInputAttrMsgs(nameof(NfsLocationConfiguration.GroupId), FieldType.Integer, "Group Id", "Group Id to use for connection", attr: new AttrShowRequiredMaxMinOnCheckbox(nameof(NfsLocationConfiguration.UseIdEnabled), int.MaxValue, int.MinValue), msgs: new MessageRequired
		{
			Required = "Group Id is Required"
		}),
		new SchemaInputAttrMsgs(nameof(NfsLocationConfiguration.UserId), FieldType.Integer, "User Id", "User Id to use for connection", attr: new AttrShowRequiredMaxMinOnCheckbox(nameof(NfsLocationConfiguration.UseIdEnabled), int.MaxValue, int.MinValue), msgs: new MessageRequired
		{
			Required = "User Id is Required"
		}),

		new SchemaCheckbox("Impersonation.Enabled", "Impersonate using Windows authentication", "When checked, access the folder with the impersonated Windows account"),
		new SchemaInputAttrMsgs("Impersonation.DomainUser", FieldType.Text, "Domain User", "The name of the Windows user account. Format: DOMAIN\\User", new AttrShowRequiredOnCheckbox("Impersonation.Enabled"), new MessageRequired()
		{
			Required = "Domain User is Required"
		}),
		new SchemaInputAttrMsgs("Impersonation.Password", FieldType.Password, "Password", "Specify the password with which to authenticate the user", new AttrShowRequiredOnCheckbox("Impersonation.Enabled"), new MessageRequired()
		{
			Required = "Password is Required"
		})
	];

	/// <summary>
	/// SFTP tab bound to Settings.Monitoring.SshLocations. Unlike the other protocol tabs it adds a
	/// Proxy inner tab.
	/// </summary>
	private List<ISchema> GetSshTab()
	{
		var test = new List<ISchema>
		{
			new SchemaCheckbox("Enabled", "Enabled", "When checked, include this configuration entry in the Monitoring"),
			new SchemaInputAttrMsgs("Name", FieldType.Text, "Display name", "A user-friendly name for this configuration, which also serves as the Resource name in Monitor Views", new AttributeRequired()
			{
				Required = true
			}, new MessageRequired()
			{
				Required = $"Display name is Required"
			}),
			new SchemaInput("Description", FieldType.TextArea, "Description", "A short, user-friendly description of this configuration entry"),
			new SchemaInputAttrMsgs("ApplicationId", FieldType.Integer, "Application ID", "To effectively organize this configuration entry by Application Name in Monitor Views, kindly provide the ID of an existing Application entry. Your input is essential for streamlined management and clarity.", new AttributeRequired()
			{
				Required = true
			}, new MessageRequired()
			{
				Required = $"Application Id is required"
			}),
			new SchemaGuid("ConfigurationId", "Configuration ID", "Unique identifier for this configuration entry. Used internally to track which configuration produced which resource.", "",
				true,
				new AttributeRequired()
				{
					Required = true
				},
				new MessageRequired()
				{
					Required = $"Configuration ID is required"
				}),
		};

		// Inner containers for "accordions" accordion content
		SchemaContainers tabContent = new SchemaContainers(ContainerType.Tabs);
		test.Add(tabContent);

		tabContent.AddSchemaInContainer("tabSSHConfig", "<span title=\"Basic settings\"><i class=\"far fa-fw fa-gear\"></i></span> Basic", GetSshBasicTab());
		tabContent.AddSchemaInContainer("tabSSHProxy", "<span title=\"Proxy settings\"><i class=\"far fa-fw fa-arrow-alt-to-right\"></i></span> Proxy", GetSshProxyTab());
		tabContent.AddSchemaInContainer("tabSSHAdvanced", "<span title=\"Advanced settings\"><i class=\"far fa-fw fa-gears\"></i></span> Advanced", GetSshAdvancedTab());
		// SFTP passes false, so its thresholds have no Time evaluation type select.
		tabContent.AddSchemaInContainer("tabSSHThresholds", "<span title=\"Thresholds\"><i class=\"far fa-fw fa-square-sliders\"></i></span> Thresholds", GetThresholdsTab(useTimeEvaluationType: false));
		AddSchedulingTab(tabContent, "Settings.Monitoring.SshLocations", $"{nameof(SshLocationConfiguration.IntervalInSeconds)}", "ssh-location");
		// One icon marks username/password use and a second, after the word Authentication, marks
		// private-key use; both flags can be on together.
		tabContent.AddSchemaInContainer("tabSSHAuthentication", "<span ng-show=\"$AutoField.this.Settings.Monitoring.SshLocations[$index].UseUsernamePasswordEnabled\" title=\"This configuration uses a username (and optionally a password) to authenticate\"><i class=\"fas fa-fw fa-check-circle text-success\"></i></span><span title=\"Authentication settings\"><i class=\"far fa-fw fa-user-secret\"></i></span> Authentication <span ng-show=\"$AutoField.this.Settings.Monitoring.SshLocations[$index].UsePrivateKeyEnabled\" title=\"Private Key is used to authenticate\"><i class=\"far fa-file-certificate text-success\"></i></span>", GetSshAuthenticationTab());

		SchemaContainers tabs = new SchemaContainers(ContainerType.accordion);

		tabs.AddSchemaInContainer("accordionSsh", "<span ng-show=\"!$AutoField.this.Settings.Monitoring.SshLocations[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> SFTP: {{$AutoField.this.Settings.Monitoring.SshLocations[$index].Name}}", test);

		return new List<ISchema>
		{
			new SchemaRepeat("Settings.Monitoring.SshLocations", "SFTP (SSH) configurations:", "List of SFTP configuration entries to include in the Monitoring",
				new List<ISchema> { tabs }, SshLocationDefault)
		};
	}

	/// <summary>
	/// Port is required within 1 to 65535, the valid TCP port range. The FTP basic tab and the
	/// proxy port use the same bounds.
	/// </summary>
	private static List<ISchema> GetSshBasicTab() =>
	[
		new SchemaInputAttrMsgs(nameof(SshLocationConfiguration.Host), FieldType.Text, "Host", "The server address (DNS name or IP-address)", new AttributeRequired
		{
			Required = true
		}, new MessageRequired()
		{
			Required = "Host is Required"
		}),
		new SchemaInputAttrMsgs(nameof(SshLocationConfiguration.Port), FieldType.Integer, "Port", "The TCP Port to use when connecting with the SSH service", new AttributeRequiredMaxMin
		{
			Required = true,
			Min = 1,
			Max = 65535
		}, new MessageRequired()
		{
			Required = "Port is Required"
		}),
		new SchemaInputAttrMsgs(nameof(SshLocationConfiguration.Folder), FieldType.Text, "Folder", "The folder/path to monitor", new AttributeRequired
		{
			Required = true
		}, new MessageRequired()
		{
			Required = "Folder is Required"
		}),
		new SchemaInput(nameof(SshLocationConfiguration.Filter), FieldType.Text, "Filter", "Include the files matching the provided filter (Note: RegEx format)"),
	];

	/// <summary>
	/// Host and password are optional (Required = false), and ProxyPort is required within 1 to
	/// 65535. None of these inputs refers to the ProxyType select.
	/// </summary>
	private static List<ISchema> GetSshProxyTab() =>
	[
		new SchemaSelect(nameof(SshLocationConfiguration.ProxyType), "Proxy type", "The type of Proxy setting to use, select 'None' (default) to disable the use of a Proxy", "(key*1) as value for (key,value) in $AutoField.values.ProxyTypes"),
		new SchemaInputAttrMsgs(nameof(SshLocationConfiguration.ProxyHost), FieldType.Text, "Proxy host address", "The Proxy address (DNS name or IP-address)"
			, attr: new AttributeRequired
			{
				Required = false
			}
			, msgs: new MessageRequired()
			{
				Required = "SSH Proxy host is Required"
			}),
		new SchemaInputAttrMsgs(nameof(SshLocationConfiguration.ProxyPort), FieldType.Integer, "Proxy port", "The TCP Port to use when connecting with the Proxy service", new AttributeRequiredMaxMin
		{
			Required = true,
			Min = 1,
			Max = 65535
		}, new MessageRequired()
		{
			Required = "SSH Proxy Port is Required"
		}),
		new SchemaInput(nameof(SshLocationConfiguration.ProxyUsername), FieldType.Text, "User name", "Proxy user name to authenticate with Proxy service"),
		new SchemaInputAttrMsgs(nameof(SshLocationConfiguration.ProxyPassword), FieldType.Password, "Proxy password", "Specify the password with which to authenticate the user", new AttributeRequired
		{
			Required = false
		}, new MessageRequired()
		{
			Required = "Proxy Password is Required"
		}),
	];

	/// <summary>
	/// Advanced SFTP tab: the size filter followed by child-folder inclusion and the three
	/// child-folder lists, all addressed through Settings.Monitoring.SshLocations.
	/// </summary>
	private List<ISchema> GetSshAdvancedTab()
	{
		var schema = new List<ISchema>();

		schema.AddRange(GetSizeFilter());

		schema.Add(new SchemaCheckbox(nameof(SshLocationConfiguration.IncludeChildFolders), "Include child folders",
			"Enable this option to include all subfolders. You can exclude specific child folders by adding them to any of the 'Exclude Child Folders' lists"));

		schema.Add(new SchemaRepeat(nameof(SshLocationConfiguration.ExcludeChildFolders), "Exclude child folders",
			"List of child folders to exclude (The 'Include child folders' option must be checked)",
			RepeatExcludeChildFoldersSchema("Settings.Monitoring.SshLocations", ExcludeFolderPathDescriptionSsh), ExcludeChildFolderDefault));

		schema.Add(new SchemaRepeat(nameof(SshLocationConfiguration.ExcludeChildFoldersByRegEx), "Exclude child folders By RegEx",
			"List of matched child folders to exclude from monitoring if the 'Include child folders' option is checked. Do not include the root path in the filter.",
			RepeatExcludeChildFoldersRegExSchema("Settings.Monitoring.SshLocations"), ExcludeChildFolderRegExDefault));

		// Here nameof only produces the text "IncludeChildFoldersByRegEx". The SFTP entry is
		// addressed by that text, which is also the list name RepeatIncludeChildFoldersRegExSchema
		// writes into its row labels.
		schema.Add(new SchemaRepeat(nameof(SmbFolderConfiguration.IncludeChildFoldersByRegEx), "Include child folders By RegEx",
			IncludeChildFoldersByRegExDescription(IncludeExampleForwardSlash),
			RepeatIncludeChildFoldersRegExSchema("Settings.Monitoring.SshLocations", IncludeExampleForwardSlash), IncludeChildFolderRegExDefault));

		return schema;
	}

	/// <summary>
	/// The user name uses the OR attribute, so either login style needs it. PrivateKey is shown and
	/// required with UsePrivateKeyEnabled. Password and PassPhrase use a show-only attribute with
	/// empty messages, in line with help texts saying they may be left empty.
	/// </summary>
	private static List<ISchema> GetSshAuthenticationTab() =>
	[
		new SchemaCheckbox(nameof(SshLocationConfiguration.UseUsernamePasswordEnabled), "User name and password", "When checked, use a user name (and optionally a password) for the authentication"), new SchemaInputAttrMsgs(nameof(SshLocationConfiguration.Username), FieldType.Text, "User name", "Specify the User name to identify with", new AttributeShowRequiredOnCheckboxsOr(nameof(SshLocationConfiguration.UseUsernamePasswordEnabled), nameof(SshLocationConfiguration.UsePrivateKeyEnabled)), new MessageRequired()
		{
			Required = "The SFTP user name is Required"
		}),
		new SchemaInputAttrMsgs(nameof(SshLocationConfiguration.Password), FieldType.Password, "Password", "Specify the password to authenticate with. Leave empty if the server allows passwordless login.", new AttributeShowOnCheckbox(nameof(SshLocationConfiguration.UseUsernamePasswordEnabled)),
			new MessageRequired()),

		new SchemaCheckbox(nameof(SshLocationConfiguration.UsePrivateKeyEnabled), "Use a Private Key", "When checked, use the Private Key for the authentication"), new SchemaInputAttrMsgs(nameof(SshLocationConfiguration.PrivateKey), FieldType.TextArea, "Private Key", "Specify the Private key to use for the authentication", new AttributeShowRequiredOnCheckbox(nameof(SshLocationConfiguration.UsePrivateKeyEnabled)), new MessageRequired()
		{
			Required = "Private Key is Required"
		}),
		new SchemaInputAttrMsgs(nameof(SshLocationConfiguration.PassPhrase), FieldType.Password, "Passphrase", "When required; Enter the Passphrase for the specified Private Key, otherwise, leave this field empty", new AttributeShowOnCheckbox(nameof(SshLocationConfiguration.UsePrivateKeyEnabled)), new MessageRequired()),
	];

	/// <summary>
	/// FTP/FTPS tab bound to Settings.Monitoring.FtpLocations. Like SFTP, it passes false to
	/// GetThresholdsTab, so it has no time evaluation type select.
	/// </summary>
	private List<ISchema> GetFtpTab()
	{
		var test = new List<ISchema>
		{
			new SchemaCheckbox("Enabled", "Enabled", "When checked, include this configuration entry in the Monitoring"),
			new SchemaInputAttrMsgs("Name", FieldType.Text, "Display name", "A user-friendly name for this configuration, which also serves as the Resource name in Monitor Views", new AttributeRequired()
			{
				Required = true
			}, new MessageRequired()
			{
				Required = $"Display name is Required"
			}),
			new SchemaInput("Description", FieldType.TextArea, "Description", "A short, user-friendly description of this configuration entry"),
			new SchemaInputAttrMsgs("ApplicationId", FieldType.Integer, "Application ID", "To effectively organize this configuration entry by Application Name in Monitor Views, kindly provide the ID of an existing Application entry. Your input is essential for streamlined management and clarity.", new AttributeRequired()
			{
				Required = true
			}, new MessageRequired()
			{
				Required = $"Application Id is required"
			}),
			new SchemaGuid("ConfigurationId", "Configuration ID", "Unique identifier for this configuration entry. Used internally to track which configuration produced which resource.", "",
				true,
				new AttributeRequired()
				{
					Required = true
				},
				new MessageRequired()
				{
					Required = $"Configuration ID is required"
				}),
		};

		// Inner containers for "accordions" accordion content
		SchemaContainers tabContent = new SchemaContainers(ContainerType.Tabs);
		test.Add(tabContent);

		tabContent.AddSchemaInContainer("tabFTPConfig", "<span><i class=\"far fa-fw fa-gear\" title=\"Basic settings\"></i></span> Basic", GetFtpBasicTab());
		tabContent.AddSchemaInContainer("tabFTPAdvanced", "<span><i class=\"far fa-fw fa-gears\" title=\"Advanced settings\"></i></span> Advanced", GetFtpAdvancedTab());
		tabContent.AddSchemaInContainer("tabFTPThresholds", "<span><i class=\"far fa-fw fa-square-sliders\" title=\"Thresholds\"></i></span> Thresholds", GetThresholdsTab(useTimeEvaluationType: false));
		AddSchedulingTab(tabContent, "Settings.Monitoring.FtpLocations", $"{nameof(FtpLocationConfiguration.IntervalInSeconds)}", "ftp-location");
		// This label has no state icon. The FTP user name is always required, and there is no
		// checkbox to reflect.
		tabContent.AddSchemaInContainer("tabFTPAuthentication", "<span><i class=\"far fa-fw fa-user-secret\" title=\"Authentication settings\"></i></span> Authentication", GetFtpAuthenticationTab());

		SchemaContainers tabs = new SchemaContainers(ContainerType.accordion);

		tabs.AddSchemaInContainer("accordionFtp", "<span ng-show=\"!$AutoField.this.Settings.Monitoring.FtpLocations[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> FTP: {{$AutoField.this.Settings.Monitoring.FtpLocations[$index].Name}}", test);

		return new List<ISchema>
		{
			new SchemaRepeat("Settings.Monitoring.FtpLocations", "FTP/FTPS configurations:", "List of FTP/FTPS configuration entries to include in the Monitoring",
				new List<ISchema> { tabs }, FtpLocationDefault)
		};
	}

	/// <summary>
	/// The FTP Folder is the root path, and its help text asks for a trailing "/". The FTP exclude
	/// paths, by contrast, must not end with one.
	/// </summary>
	private static List<ISchema> GetFtpBasicTab() =>
	[
		new SchemaInputAttrMsgs(nameof(FtpLocationConfiguration.Host), FieldType.Text, "Host", "The FTP service address (DNS name or IP-address)", new AttributeRequired
		{
			Required = true
		}, new MessageRequired()
		{
			Required = "Host is Required"
		}),
		new SchemaInputAttrMsgs(nameof(FtpLocationConfiguration.Port), FieldType.Integer, "Port", "The TCP Port to use when connecting with the FTP service", new AttributeRequiredMaxMin
		{
			Required = true,
			Min = 1,
			Max = 65535
		}, new MessageRequired()
		{
			Required = "Port is Required"
		}),
		new SchemaInputAttrMsgs(nameof(FtpLocationConfiguration.Folder), FieldType.Text, "Folder", "The FTP folder/path to monitor (root path in the Monitoring), should have a trailing '/'", new AttributeRequired
		{
			Required = true
		}, new MessageRequired()
		{
			Required = "Folder is Required"
		}),
		new SchemaInput(nameof(FtpLocationConfiguration.Filter), FieldType.Text, "Filter", "Include files matching the provided filter (NOTE: RegEx format)"),
	];

	private List<ISchema> GetFtpAdvancedTab()
	{
		// EncryptionMode stores 0, 1 or 2, and ConnectionMode stores one of the
		// FtpDataConnectionTypeList keys; "(key*1)" makes both numbers.
		var schema = new List<ISchema>
		{
			new SchemaSelect(nameof(FtpLocationConfiguration.EncryptionMode), "Encryption mode", "The type of encryption mode to use for connection", "(key*1) as value for (key,value) in $AutoField.values.EncryptionModeList"),
			new SchemaSelect(nameof(FtpLocationConfiguration.ConnectionMode), "Connection mode", "The type of connection mode to use (most FTP services can connect using the 'Auto Passive' mode)", "(key*1) as value for (key,value) in $AutoField.values.FtpDataConnectionTypeList"),
		};

		schema.AddRange(GetSizeFilter());

		schema.Add(new SchemaCheckbox(nameof(FtpLocationConfiguration.IncludeChildFolders), "Include child folders",
			"Enable this option to include all subfolders. You can exclude specific child folders by adding them to any of the 'Exclude Child Folders' lists"));

		schema.Add(new SchemaRepeat(nameof(FtpLocationConfiguration.ExcludeChildFolders), "Exclude child folders by folder path",
			"List of child folders to exclude (The 'Include child folders' option must be checked)",
			RepeatExcludeChildFoldersSchema("Settings.Monitoring.FtpLocations", ExcludeFolderPathDescriptionFtp), ExcludeChildFolderDefault));

		schema.Add(new SchemaRepeat(nameof(FtpLocationConfiguration.ExcludeChildFoldersByRegEx), "Exclude child folders By RegEx",
			"List of matched child folders to exclude from monitoring if the 'Include child folders' option is checked. Do not include the root path in the filter.",
			RepeatExcludeChildFoldersRegExSchema("Settings.Monitoring.FtpLocations"), ExcludeChildFolderRegExDefault));

		schema.Add(new SchemaRepeat(nameof(SmbFolderConfiguration.IncludeChildFoldersByRegEx), "Include child folders By RegEx",
			IncludeChildFoldersByRegExDescription(IncludeExampleForwardSlash),
			RepeatIncludeChildFoldersRegExSchema("Settings.Monitoring.FtpLocations", IncludeExampleForwardSlash), IncludeChildFolderRegExDefault));

		return schema;
	}

	/// <summary>
	/// The user name is required. The password is marked not required, in line with its help text
	/// about anonymous or passwordless access.
	/// </summary>
	private static List<ISchema> GetFtpAuthenticationTab() =>
	[
		new SchemaInputAttrMsgs(nameof(FtpLocationConfiguration.Username), FieldType.Text, "Username", "Specify the User Name to identify with", new AttributeRequired
		{
			Required = true
		}, new MessageRequired()
		{
			Required = "User is Required"
		}),
		new SchemaInputAttrMsgs(nameof(FtpLocationConfiguration.Password), FieldType.Password, "Password", "Specify the password to authenticate with. Leave empty for anonymous or passwordless access.", new AttributeRequired
		{
			Required = false
		}, new MessageRequired()),
	];

	/// <summary>
	/// Applications are flat entries with no inner tabs. ApplicationId must be 1 or more;
	/// monitoring entries refer to these ids through their own ApplicationId input. Uniqueness is
	/// asked for in the text, but no attribute here checks it.
	/// </summary>
	private List<ISchema> GetApplicationsTab()
	{
		var test = new List<ISchema>
		{
			new SchemaInputAttrMsgs(nameof(ApplicationConfig.ApplicationId), FieldType.Integer, "ApplicationId", "A unique Id, this number must be greater than 0 (zero)", new AttributeRequiredMaxMin()
			{
				Required = true,
				Max = int.MaxValue,
				Min = 1
			}, new MessageRequired()
			{
				Required = "Unique positive id (integer) for the Application"
			}),
			new SchemaInputAttrMsgs(nameof(ApplicationConfig.Name), FieldType.Text, "Name", "Name of the Application", new AttributeRequired
			{
				Required = true
			}, new MessageRequired
			{
				Required = "Enter a unique name for the Application"
			}),
			new SchemaInput(nameof(ApplicationConfig.Description), FieldType.TextArea, "Description", "A brief, user-friendly description of the application."),
		};

		SchemaContainers tabs = new SchemaContainers(ContainerType.accordion);

		// The label reads "id: name": ApplicationId 3 with Name Billing shows "3: Billing", and a
		// fresh entry shows "-1: " from ApplicationDefault.
		tabs.AddSchemaInContainer("accordionsApplication", "{{$AutoField.this.Settings.Monitoring.Applications[$index].ApplicationId}}: {{$AutoField.this.Settings.Monitoring.Applications[$index].Name}}", test);

		return new List<ISchema>
		{
			new SchemaRepeat("Settings.Monitoring.Applications", "Application configurations:", "List of Applications to help Group Monitoring configurations by Application Name",
				[tabs], ApplicationDefault)
		};
	}

	/// <summary>
	/// Same layout as GetApplicationsTab, for Settings.Monitoring.Categories. CategoryId here needs
	/// at least 1, while the SMB entries' CategoryId input accepts 0 for no category, per its help
	/// text.
	/// </summary>
	private List<ISchema> GetCategoriesTab()
	{
		var test = new List<ISchema>
		{
			new SchemaInputAttrMsgs(nameof(CategoryConfig.CategoryId), FieldType.Integer, "CategoryId", "A unique Id for this Category, this number must be a positive integer", new AttributeRequiredMaxMin()
			{
				Required = true,
				Max = int.MaxValue,
				Min = 1
			}, new MessageRequired()
			{
				Required = "Unique positive id (integer) for the Category"
			}),
			new SchemaInputAttrMsgs(nameof(CategoryConfig.Name), FieldType.Text, "Name", "Name of the Category", new AttributeRequired
			{
				Required = true
			}, new MessageRequired
			{
				Required = "Enter a unique name for the Category"
			}),
			new SchemaInput(nameof(CategoryConfig.Description), FieldType.TextArea, "Description", "Description about the Category"),
		};

		SchemaContainers tabs = new SchemaContainers(ContainerType.accordion);

		// Label is "CategoryId: Name"; a new entry starts as "-1: " from CategoryDefault.
		tabs.AddSchemaInContainer("accordionsCategory", "{{$AutoField.this.Settings.Monitoring.Categories[$index].CategoryId}}: {{$AutoField.this.Settings.Monitoring.Categories[$index].Name}}", test);

		return new List<ISchema>
		{
			new SchemaRepeat("Settings.Monitoring.Categories", "Category configurations:", "List of Categories to help Group SMB/Windows Monitoring configurations by Category Name, for example: In/Out/Shared",
				[tabs], CategoryDefault)
		};
	}

	/// <summary>
	/// Per-source interval input: optional, minimum 0, maximum int.MaxValue. Its help text
	/// interpolates the global Settings.Monitoring.IntervalInSeconds live; GetGeneralFields
	/// requires that value to be at least 60.
	/// </summary>
	private SchemaInputAttrMsgsWithTestId GetSourcePollingIntervalField(string setting, string testIdName)
	{
		// The test id joins the prefix, name and suffix: "ssh-location" becomes
		// "ff-ssh-location-interval".
		return new SchemaInputAttrMsgsWithTestId(setting, FieldType.Integer, "Source polling interval", "Polling interval for this source (in seconds). Optional; when set overrides the global polling interval. It should typically be a multiple of (and not lower than) the global setting - {{$AutoField.this.Settings.Monitoring.IntervalInSeconds}} seconds. When scheduling is configured, this determines how often polling occurs within each active scheduling interval.", new AttributeRequiredMaxMin
		{
			Required = false,
			Min = 0,
			Max = int.MaxValue
		}, new MessageRequired(), testId: TestIdPrefix + testIdName + "-interval");
	}

	/// <summary>
	/// Threshold fields shared by all four protocols. The names come from SmbFolderConfiguration
	/// through nameof, which only supplies text, so every protocol's entries are addressed with
	/// these same names. Time spans are free text in days.hours:minutes:seconds form. The count
	/// thresholds are shown and required only with CountEvaluationEnabled, each from 0 to
	/// int.MaxValue.
	/// </summary>
	private static List<ISchema> GetThresholdsTab(bool useTimeEvaluationType)
	{
		var list = new List<ISchema>
		{
			new SchemaInput(nameof(SmbFolderConfiguration.WarningTimeSpan), FieldType.Text, "Warning time span", "The maximum permitted duration before a Warning alert (days.hours:minutes:seconds e.g 7.12:30:59)"),
			new SchemaInput(nameof(SmbFolderConfiguration.ErrorTimeSpan), FieldType.Text, "Error time span", "The maximum permitted duration before an Error alert (days.hours:minutes:seconds e.g 7.12:30:59)"),

			new SchemaCheckbox(nameof(SmbFolderConfiguration.CountEvaluationEnabled), "Enable count evaluation", "When this option is checked, the number of files will be evaluated"),
			new SchemaInputAttrMsgs(nameof(SmbFolderConfiguration.WarningCount), FieldType.Integer, "Warning count", "The Warning threshold for the maximum number of allowed files", new AttrShowRequiredMaxMinOnCheckbox(nameof(SmbFolderConfiguration.CountEvaluationEnabled), int.MaxValue, 0), new MessageRequired
			{
				Required = "Warning count is Required"
			}),
			new SchemaInputAttrMsgs(nameof(SmbFolderConfiguration.ErrorCount), FieldType.Integer, "Error count", "The Error threshold for the maximum number of allowed files", new AttrShowRequiredMaxMinOnCheckbox(nameof(SmbFolderConfiguration.CountEvaluationEnabled), int.MaxValue, 0), new MessageRequired()
			{
				Required = "Error count is Required"
			}),

			new SchemaInput(nameof(SmbFolderConfiguration.SuccessMessage), FieldType.Text, "Success message", "Prefix the 'Log text' for the Resource when the monitoring evaluation is in the OK state"),
			new SchemaInput(nameof(SmbFolderConfiguration.WarningMessage), FieldType.Text, "Warning message", "Prefix the 'Log text' for the Resource when the monitoring evaluation is in the Warning state"),
			new SchemaInput(nameof(SmbFolderConfiguration.ErrorMessage), FieldType.Text, "Error message", "Prefix the 'Log text' for the Resource when the monitoring evaluation is in the Error state"),
		};

		//Add the specific schema
		if (useTimeEvaluationType)
		{
			// Inserted at index 0, so the Time evaluation type select precedes the time spans. It
			// stores 1 for Created or 2 for Modified.
			list.Insert(0, new SchemaSelect(
				nameof(NfsLocationConfiguration.TimeEvaluationType), "Time evaluation type",
				"The type of time attribute used to assess the age of the file", "(key*1) as value for (key,value) in $AutoField.values.TimeEvaluationType"));
		}

		return list;
	}

	/// <summary>
	/// Size filter trio reused by every Advanced tab. Max and min are both shown and required when
	/// FilterSizeEnabled is checked, each from 0 to long.MaxValue. No attribute compares the two,
	/// so a max below the min is accepted, with its meaning left to the help texts.
	/// </summary>
	private static List<ISchema> GetSizeFilter()
	{
		return
		[
			new SchemaCheckbox(nameof(SmbFolderConfiguration.FilterSizeEnabled), "Filter on size", "When checked, filter files by size"),
			new SchemaInputAttrMsgs(nameof(SmbFolderConfiguration.FilterSizeMax), FieldType.Integer, "Max size filter", "Set the maximum size filter in bytes; if it's less than the minimum, that range will be excluded",
				new AttrShowRequiredMaxMinOnCheckbox(nameof(SmbFolderConfiguration.FilterSizeEnabled), long.MaxValue, 0), new MessageRequired()
				{
					Required = "Max Size filter is Required"
				}),
			new SchemaInputAttrMsgs(nameof(SmbFolderConfiguration.FilterSizeMin), FieldType.Integer, "Min size filter", "Minimum size filter in bytes: if Max is less than Min, the range between them will be excluded",
				new AttrShowRequiredMaxMinOnCheckbox(nameof(SmbFolderConfiguration.FilterSizeEnabled), long.MaxValue, 0), new MessageRequired()
				{
					Required = "Min Size filter is Required"
				})
		];
	}

	/// <summary>
	/// Rows for an exclude-by-path list: one required Folder path input, wrapped in an accordion
	/// whose key and label come from the outer repeat path, such as "Settings.Monitoring.Folders".
	/// The list name in the label path is fixed to ExcludeChildFolders.
	/// </summary>
	private static List<ISchema> RepeatExcludeChildFoldersSchema(string propertyName, string description)
	{
		var list = new List<ISchema>{
			new SchemaInputAttrMsgs(nameof(ExcludeChildFolder.Name), FieldType.Text, "Folder path", description, new AttributeRequired
			{
				Required = true
			}, new MessageRequired()
			{
				Required = "Name is Required"
			})
		};

		var tabs = new SchemaContainers(ContainerType.accordion);
		// Doubled braces in the interpolated string produce literal {{ and }}. $parent.$index is
		// the outer entry and $index the row, so the second folder's third row resolves to
		// Settings.Monitoring.Folders[1].ExcludeChildFolders[2].Name. A null or empty name falls
		// back to ''.
		var namePath = $"Name: {{{{$AutoField.this.{propertyName}[$parent.$index].{nameof(SmbFolderConfiguration.ExcludeChildFolders)}[$index].{nameof(ExcludeChildFolder.Name)}!=null&&$AutoField.this.{propertyName}[$parent.$index].{nameof(SmbFolderConfiguration.ExcludeChildFolders)}[$index].{nameof(ExcludeChildFolder.Name)}.length>0?$AutoField.this.{propertyName}[$parent.$index].{nameof(SmbFolderConfiguration.ExcludeChildFolders)}[$index].{nameof(ExcludeChildFolder.Name)}:('')}}}}";

		// Dots are removed to form the key: "Settings.Monitoring.FtpLocations" gives
		// "accordionSettingsMonitoringFtpLocationsExcludeChildFolder", so each protocol's list
		// gets its own key.
		tabs.AddSchemaInContainer("accordion" + propertyName.Replace(".", "") + nameof(ExcludeChildFolder), namePath, list);

		return new List<ISchema> { tabs };
	}

	/// <summary>
	/// Same structure as RepeatExcludeChildFoldersSchema for the include-by-regex list, plus an
	/// IgnoreCase checkbox; the example string is quoted in the Expression help text. The
	/// IgnoreCase name comes from ExcludeChildFolderRegEx through nameof, which yields the same
	/// text "IgnoreCase".
	/// </summary>
	private static List<ISchema> RepeatIncludeChildFoldersRegExSchema(string propertyName, string example)
	{
		var list = new List<ISchema>{
			new SchemaInputAttrMsgs(nameof(IncludeChildFolderRegEx.Expression), FieldType.Text, "Expression", "The regular expression matched against the folder path (not just its name), in the path format this protocol uses. Example: '" + example + "' selects every folder named 'failed' at any level.", new AttributeRequired
			{
				Required = true
			}, new MessageRequired()
			{
				Required = "Expression is Required"
			}),
			new SchemaCheckbox(nameof(ExcludeChildFolderRegEx.IgnoreCase), "Ignore Case", "When checked, use case-insensitive matching")
		};

		var tabs = new SchemaContainers(ContainerType.accordion);
		// The label shows the row's Expression, or '' when unset. The list segment of the path is
		// "IncludeChildFoldersByRegEx", the name the Advanced tabs give this repeat.
		var namePath = $"Expression: {{{{$AutoField.this.{propertyName}[$parent.$index].{nameof(SmbFolderConfiguration.IncludeChildFoldersByRegEx)}[$index].{nameof(IncludeChildFolderRegEx.Expression)}!=null&&$AutoField.this.{propertyName}[$parent.$index].{nameof(SmbFolderConfiguration.IncludeChildFoldersByRegEx)}[$index].{nameof(IncludeChildFolderRegEx.Expression)}.length>0?$AutoField.this.{propertyName}[$parent.$index].{nameof(SmbFolderConfiguration.IncludeChildFoldersByRegEx)}[$index].{nameof(IncludeChildFolderRegEx.Expression)}:('')}}}}";

		// The key ends in IncludeChildFolderRegEx, so it cannot clash with the exclude list's key
		// built below.
		tabs.AddSchemaInContainer("accordion" + propertyName.Replace(".", "") + nameof(IncludeChildFolderRegEx), namePath, list);

		return new List<ISchema> { tabs };
	}

	/// <summary>
	/// Exclude-by-regex rows: a required Expression and an IgnoreCase checkbox. Its help text lets
	/// the expression match the full path or part of a folder name; the include list's help text
	/// ties its pattern to the path.
	/// </summary>
	private static List<ISchema> RepeatExcludeChildFoldersRegExSchema(string propertyName)
	{
		var list = new List<ISchema>{
			new SchemaInputAttrMsgs(nameof(ExcludeChildFolderRegEx.Expression), FieldType.Text, "Expression", "The regular expression in use to match the full path or a part of the name for the folders to exclude", new AttributeRequired
			{
				Required = true
			}, new MessageRequired()
			{
				Required = "Expression is Required"
			}),
			new SchemaCheckbox(nameof(ExcludeChildFolderRegEx.IgnoreCase), "Ignore Case", "When checked, use case-insensitive matching")
		};

		var tabs = new SchemaContainers(ContainerType.accordion);
		// Same label pattern as the other list builders, reading the ExcludeChildFoldersByRegEx
		// row at $parent.$index and $index.
		var namePath = $"Expression: {{{{$AutoField.this.{propertyName}[$parent.$index].{nameof(SmbFolderConfiguration.ExcludeChildFoldersByRegEx)}[$index].{nameof(ExcludeChildFolderRegEx.Expression)}!=null&&$AutoField.this.{propertyName}[$parent.$index].{nameof(SmbFolderConfiguration.ExcludeChildFoldersByRegEx)}[$index].{nameof(ExcludeChildFolderRegEx.Expression)}.length>0?$AutoField.this.{propertyName}[$parent.$index].{nameof(SmbFolderConfiguration.ExcludeChildFoldersByRegEx)}[$index].{nameof(ExcludeChildFolderRegEx.Expression)}:('')}}}}";

		// The key ends in ExcludeChildFolderRegEx, e.g.
		// "accordionSettingsMonitoringSshLocationsExcludeChildFolderRegEx".
		tabs.AddSchemaInContainer("accordion" + propertyName.Replace(".", "") + nameof(ExcludeChildFolderRegEx), namePath, list);

		return new List<ISchema> { tabs };
	}

	/// <summary>
	/// Adds the Scheduling tab to a protocol's inner tab set. The check icon needs
	/// SchedulingEnabled and at least one interval, and the count in parentheses is the interval
	/// list length: two intervals show "Scheduling (2)".
	/// </summary>
	private void AddSchedulingTab(SchemaContainers tabs, string propertyName, string intervalSetting, string intervalTestIdName)
	{
		tabs.AddSchemaInContainer("tabScheduling", $"<span><i class=\"far fa-fw fa-calendar-alt\"></i></span><span ng-show=\"$AutoField.this.{propertyName}[$index].{nameof(SmbFolderConfiguration.SchedulingEnabled)} && $AutoField.this.{propertyName}[$index].{nameof(SmbFolderConfiguration.SchedulingIntervals)}.length != 0\"><i class=\"fas fa-fw fa-check-circle text-success\" title=\"Scheduled monitoring is active\"></i></span> Scheduling ({{{{$AutoField.this.{propertyName}[$index].{nameof(SmbFolderConfiguration.SchedulingIntervals)}.length}}}})",
			GetSchedulingTab(propertyName, intervalSetting, intervalTestIdName));
	}

	/// <summary>
	/// Body of the Scheduling tab: the per-source polling interval, the enable checkbox, and a
	/// repeat over SchedulingIntervals whose new rows start from ScheduleIntervalDefault.
	/// </summary>
	private List<ISchema> GetSchedulingTab(string propertyName, string intervalSetting, string intervalTestIdName)
	{
		var list = new List<ISchema> {
			GetSourcePollingIntervalField(intervalSetting, intervalTestIdName),
			new SchemaCheckbox(nameof(SmbFolderConfiguration.SchedulingEnabled), "Enable Scheduling", "When checked, perform the Monitoring according to the specified intervals")
		};

		// The repeat path is relative ("SchedulingIntervals"). propertyName goes to
		// RepeatSchedulesSchema only to build absolute label paths.
		var repeat = new SchemaRepeat($"{nameof(SmbFolderConfiguration.SchedulingIntervals)}", "Schedule configurations:", string.Empty,
			RepeatSchedulesSchema(propertyName), ScheduleIntervalDefault);

		list.Add(repeat);

		return list;
	}

	/// <summary>
	/// One accordion per schedule interval: an optional display name, followed by the type select
	/// and the inputs that depend on it.
	/// </summary>
	private List<ISchema> RepeatSchedulesSchema(string propertyName)
	{
		var tabs = new SchemaContainers(ContainerType.accordion);
		// The display name is not required. Its help text says a name is generated when it is left
		// empty; until then the accordion label below shows ''.
		var list = new List<ISchema>{
			new SchemaInputAttrMsgs(nameof(ScheduleInterval.DisplayName), FieldType.Text, "Display Name", "Display Name for the schedule, if not set the name will be set like: [Auto generated name: Schedule: 'Monday 08:00:00 - Monday 16:59:59']", new AttributeRequired
			{
				Required = false
			}, new MessageRequired()
			{
				Required = "Display name is required"
			}),
		};

		var days = GetSchedulesDaysSettingsTab(propertyName);

		list.AddRange(days);

		// Resolves through the outer entry to that entry's interval, e.g.
		// Settings.Monitoring.SshLocations[0].SchedulingIntervals[1].DisplayName for the second
		// interval of the first SFTP entry.
		var namePath = $"Schedule: {{{{$AutoField.this.{propertyName}[$parent.$index].{nameof(SmbFolderConfiguration.SchedulingIntervals)}[$index].{nameof(ScheduleInterval.DisplayName)}!=null&&$AutoField.this.{propertyName}[$parent.$index].{nameof(SmbFolderConfiguration.SchedulingIntervals)}[$index].{nameof(ScheduleInterval.DisplayName)}.length>0?$AutoField.this.{propertyName}[$parent.$index].{nameof(SmbFolderConfiguration.SchedulingIntervals)}[$index].{nameof(ScheduleInterval.DisplayName)}:('')}}}}";

		// The key puts an underscore after "accordionInterval", e.g.
		// "accordionInterval_SettingsMonitoringFolders".
		tabs.AddSchemaInContainer("accordionInterval_" + propertyName.Replace(".", ""), namePath, list);

		return new List<ISchema> { tabs };
	}

	/// <summary>
	/// Inputs that depend on the schedule Type: a required Type select, the multiple-days
	/// accordion, then the single-range start and end inputs.
	/// </summary>
	private List<ISchema> GetSchedulesDaysSettingsTab(string propertyName)
	{
		var schema = new List<ISchema>
		{
			new SchemaSelectAttrMsgs(nameof(ScheduleInterval.Type), "Schedule type",
				"Choose the type of evaluation for this schedule", "(key*1) as value for (key,value) in $AutoField.values.ScheduleIntervalType", new AttributeRequired
				{
					Required = true
				}, new MessageRequired
				{
					Required = "Schedule type is required"
				})
		};

		// Passing MultipleDays makes the day checkboxes appear only for that type. The list is
		// passed by ref, and the call only appends to it.
		AddMultipleDaysSchemaForIntervalType(ref schema, ScheduleType.MultipleDays, propertyName);

		// Single range settings
		schema.Add(new SchemaSelect($"{nameof(ScheduleInterval.Start)}.{nameof(DayTime.DayOfWeek)}", "Start day", "Select start day for schedule", "(key*1) as value for (key,value) in $AutoField.values.DayOfWeek")
		{
			attr = new AttributeShowRequiredOnSelect(nameof(ScheduleInterval.Type), $"{ScheduleType.SingleRange.ToString("D")}")
		});
		// The Start day select above is shown and required only when Type equals SingleRange.
		// ToString("D") writes the enum's number, so it is compared with the number the Type
		// select stores. Start time is optional free text in hours:minutes:seconds.
		schema.Add(new SchemaInputAttrMsgs($"{nameof(ScheduleInterval.Start)}.{nameof(DayTime.Time)}", FieldType.Text, "Start time", "Time of day. Format (hours:minutes:seconds e.g 10:10:00)", new AttributeRequired
		{
			Required = false
		}, new MessageRequired
		{
			Required = string.Empty
		}));
		// Same rule as the start day: visible and required only for the single-range type.
		schema.Add(new SchemaSelect($"{nameof(ScheduleInterval.End)}.{nameof(DayTime.DayOfWeek)}", "End day", "Select end day for schedule", "(key*1) as value for (key,value) in $AutoField.values.DayOfWeek")
		{
			attr = new AttributeShowRequiredOnSelect(nameof(ScheduleInterval.Type), $"{ScheduleType.SingleRange.ToString("D")}")
		});
		// Start and End together form the single range, e.g. Monday 08:00:00 to Monday 16:59:59,
		// as in the display-name help text. End time is also optional.
		schema.Add(new SchemaInputAttrMsgs($"{nameof(ScheduleInterval.End)}.{nameof(DayTime.Time)}", FieldType.Text, "End time", "Time of day. Format (hours:minutes:seconds e.g 13:37:42)", new AttributeRequired
		{
			Required = false
		}, new MessageRequired
		{
			Required = string.Empty
		}));


		return schema;
	}

	/// <summary>
	/// Generates an accordion with a list of day checkboxes, shown when the schedule type matches the given ScheduleType.
	/// </summary>
	private void AddMultipleDaysSchemaForIntervalType(ref List<ISchema> schema, ScheduleType type, string propertyName)
	{
		// The schedule type becomes its integer as text, for comparison with the Type select's
		// stored number.
		var value = $"{(int)type}";
		var tabs = new SchemaContainers(ContainerType.accordion);
		// Seven checkboxes under DaysOfWeek, Monday first, with relative paths such as
		// "DaysOfWeek.Monday".
		var days = new List<ISchema> {
			new SchemaCheckbox($"{nameof(ScheduleInterval.DaysOfWeek)}.{nameof(DaysOfWeek.Monday)}",
			"Monday", "When checked, Evaluation is performed on Mondays"),
			new SchemaCheckbox($"{nameof(ScheduleInterval.DaysOfWeek)}.{nameof(DaysOfWeek.Tuesday)}", "Tuesday",
			"When checked, Evaluation is performed on Tuesdays"),
			new SchemaCheckbox($"{nameof(ScheduleInterval.DaysOfWeek)}.{nameof(DaysOfWeek.Wednesday)}",
			"Wednesday", "When checked, Evaluation is performed on Wednesdays"),
			new SchemaCheckbox($"{nameof(ScheduleInterval.DaysOfWeek)}.{nameof(DaysOfWeek.Thursday)}",
			"Thursday", "When checked, Evaluation is performed on Thursdays"),
			new SchemaCheckbox($"{nameof(ScheduleInterval.DaysOfWeek)}.{nameof(DaysOfWeek.Friday)}", "Friday",
			"When checked, Evaluation is performed on Fridays"),
			new SchemaCheckbox($"{nameof(ScheduleInterval.DaysOfWeek)}.{nameof(DaysOfWeek.Saturday)}",
			"Saturday", "When checked, Evaluation is performed on Saturdays"),
			new SchemaCheckbox($"{nameof(ScheduleInterval.DaysOfWeek)}.{nameof(DaysOfWeek.Sunday)}", "Sunday",
			"When checked, Evaluation is performed on Sundays")
		};
		// Dots are removed so the key is per protocol, e.g.
		// "accordionDaysOfWeek_SettingsMonitoringNfsLocations".
		var propertyNameAccordion = propertyName.Replace(".", "");
		var intervalPath = $"$AutoField.this.{propertyName}[$parent.$index].{nameof(SmbFolderConfiguration.SchedulingIntervals)}[$index].{nameof(ScheduleInterval.DaysOfWeek)}";
		// The label joins the checked days in week order. Monday and Friday checked gives "Days:
		// Monday, Friday, ", and no day checked gives "Days: ". The last two arguments make the
		// section show when Type equals the multiple-days value.
		var schemaAccordionAttributeShowOnSelect = new SchemaAccordionAttributeShowOnSelect($"accordionDaysOfWeek_{propertyNameAccordion}", $"Days: {{{{({intervalPath}.{nameof(DaysOfWeek.Monday)}?'Monday, ':'') + ({intervalPath}.{nameof(DaysOfWeek.Tuesday)}?'Tuesday, ':'') + ({intervalPath}.{nameof(DaysOfWeek.Wednesday)}?'Wednesday, ':'') + ({intervalPath}.{nameof(DaysOfWeek.Thursday)}?'Thursday, ':'') + ({intervalPath}.{nameof(DaysOfWeek.Friday)}?'Friday, ':'') + ({intervalPath}.{nameof(DaysOfWeek.Saturday)}?'Saturday, ':'') + ({intervalPath}.{nameof(DaysOfWeek.Sunday)}?'Sunday':'')}}}}", nameof(ScheduleInterval.Type), value);
		// The checkboxes go into the accordion's own schema list. AddSchemaInContainer takes only
		// a key, label and list, so this prebuilt section is added to containers directly to keep
		// its attr.
		schemaAccordionAttributeShowOnSelect.schema.AddRange(days);
		tabs.containers.Add(schemaAccordionAttributeShowOnSelect);

		// The days container goes after the Type select, so in the list it precedes the
		// single-range inputs.
		schema.Add(tabs);
	}

	/// <summary>
	/// Settings tab body: a nested tab set holding the Basic general fields and Secret Management.
	/// It is returned as a one-element list because AddSchemaInContainer takes a schema list.
	/// </summary>
	private List<ISchema> GetGlobalSettings()
	{
		SchemaContainersWithTestId tabStructure = new SchemaContainersWithTestId(ContainerType.Tabs, TestIdPrefix + "tabs-settings");

		tabStructure.AddSchemaInContainer("tabBasic", "<i class=\"fas fa-cog\"></i> Basic", GetGeneralFields());
		tabStructure.AddSchemaInContainer("tabSecretManagement", "<i class=\"fas fa-shield-alt\"></i> Secret Management", GetSecretManagementFields());
		return [tabStructure];
	}

	/// <summary>
	/// Paths start at the SecretManagement root, e.g. "SecretManagement.DefaultAlgorithmId". Both
	/// selects use "key as value" without "*1" because their dictionaries are keyed by text such as
	/// "AES256-RSA-OAEP".
	/// </summary>
	public List<ISchema> GetSecretManagementFields()
	{
		// "Encryption Algorithm"
		SchemaSelectAttrMsgs schemaEncryptionAlgorithm = new SchemaSelectAttrMsgs($"{nameof(SettingsRoot.SecretManagement)}.{nameof(SecretManagementModel.DefaultAlgorithmId)}",
			 label: "Encryption Algorithm",
			 description: "Select the encryption algorithm used to protect secrets. This defines how the data is encrypted (symmetric) and how the encryption key is secured (asymmetric).",
			 options: $"key as value for (key,value) in $AutoField.values.{nameof(IValues.EncryptionAlgorithmList)}",
			 attr: new AttributeRequired()
			 {
				 Required = true
			 },
			 msgs: new MessageRequired()
			 {
				 Required = "Please select a default encryption algorithm"
			 });


		// The label says location, but the options come from CertificateStoreList, whose only key
		// is "WindowsCertificateStore"; the stored value is that key.
		SchemaSelectAttrMsgs schemaCertificateStoreProviderId = new SchemaSelectAttrMsgs($"{nameof(SettingsRoot.SecretManagement)}.{nameof(SecretManagementModel.DefaultCertificateStoreId)}",
			label: "Certificate Store Location",
			description: "Choose where the app should store or look for certificates. On Windows, the certificate is saved under the Personal store of the service account running the app.",
			options: $"key as value for (key,value) in $AutoField.values.{nameof(IValues.CertificateStoreList)}",
			attr: new AttributeRequired()
			{
				Required = true
			},
			msgs: new MessageRequired()
			{
				Required = "Please select a default certificate store"
			});

		// Declared as the base SchemaContainers but built as the test-id subclass. Serialization
		// follows the runtime type, so testId "ff-tabs-secretmanagement" is still written.
		SchemaContainers tabStructure = new SchemaContainersWithTestId(ContainerType.Tabs, TestIdPrefix + "tabs-secretmanagement");

		tabStructure.AddSchemaInContainer("tabWindowsCertificateStore", "<i class=\"fab fa-fw fa-windows\"></i> Windows Certificate Store", GetWindowsCertificateStoreFields());

		return
		[
			schemaEncryptionAlgorithm,
			schemaCertificateStoreProviderId,
			tabStructure

		];
	}

	/// <summary>
	/// Windows certificate store inputs. Apart from the auto-generate checkbox, each is gated on
	/// SecretManagement.AutoGenerateCertificate through AttributeShowRequiredOnCheckbox.
	/// </summary>
	private List<ISchema> GetWindowsCertificateStoreFields()
	{
		var autoGenerate = new SchemaCheckboxOverrideWithTestId($"{nameof(SettingsRoot.SecretManagement)}.{nameof(SecretManagementModel.AutoGenerateCertificate)}",
			 label: "Automatically Manage Certificate",
			 description: "When enabled, the app will generate and manage the certificate lifecycle automatically. No manual certificate creation or import is needed.",
			 testId: TestIdPrefix + "checkbox-windowscertificatestore-autogeneratecertificate");

		// nameof on a member chain yields only the last name, so the path is built segment by
		// segment: SecretManagement.CertificateProvider.WindowsCertificateStore.Subject. The help
		// text asks for a value starting with CN=; no pattern attribute here checks that.
		var subject = new SchemaInputAttrMsgsWithTestId($"{nameof(SettingsRoot.SecretManagement)}.{nameof(SecretManagementModel.CertificateProvider)}.{nameof(SecretManagementModel.CertificateProvider.WindowsCertificateStore)}.{nameof(SecretManagementModel.CertificateProvider.WindowsCertificateStore.Subject)}",
			fieldType: FieldType.Text,
			label: "Subject Name (CN)",
			description: "The subject name for the generated certificate. It should be unique to avoid conflicts. Must start with CN=",
			attr: new AttributeShowRequiredOnCheckbox($"{nameof(SettingsRoot.SecretManagement)}.{nameof(SecretManagementModel.AutoGenerateCertificate)}", true),
			msgs: new MessageRequired()
			{
				Required = "Certificate subject is required"
			},
			testId: TestIdPrefix + "input-windowscertificatestore-subject"
		);

		// The key size select stores the bit count as a number through "(key*1)", e.g. 4096.
		// Unlike its neighbours, it has no test id.
		var keySize = new SchemaSelectAttrMsgs($"{nameof(SettingsRoot.SecretManagement)}.{nameof(SecretManagementModel.CertificateProvider)}.{nameof(SecretManagementModel.CertificateProvider.WindowsCertificateStore)}.{nameof(SecretManagementModel.CertificateProvider.WindowsCertificateStore.KeySize)}",
			label: $"Key Size",
			description: "Select the size of the key used in certificate generation. Larger keys offer more security but may affect performance.",
			options: $"(key*1) as value for (key,value) in $AutoField.values.{nameof(IValues.CertificateKeySizeList)}",
			attr: new AttributeShowRequiredOnCheckbox($"{nameof(SettingsRoot.SecretManagement)}.{nameof(SecretManagementModel.AutoGenerateCertificate)}"),
			msgs: new MessageRequired()
			{
				Required = "Please select the certificate key size"
			});


		// Validity and the expiration threshold below are integer day counts with empty messages
		// and no numeric bounds in their attributes.
		var validity = new SchemaInputAttrMsgsWithTestId($"{nameof(SettingsRoot.SecretManagement)}.{nameof(SecretManagementModel.CertificateProvider)}.{nameof(SecretManagementModel.CertificateProvider.WindowsCertificateStore)}.{nameof(SecretManagementModel.CertificateProvider.WindowsCertificateStore.CertificateValidityDays)}",
			fieldType: FieldType.Integer,
			label: "Validity (Days)",
			description: $"Number of days the generated certificate will be valid before expiration.",
			attr: new AttributeShowRequiredOnCheckbox($"{nameof(SettingsRoot.SecretManagement)}.{nameof(SecretManagementModel.AutoGenerateCertificate)}"),
			msgs: new MessageRequired(),
			testId: TestIdPrefix + "input-windowscertificatestore-certificatevaliditydays"
		);

		var expiration = new SchemaInputAttrMsgsWithTestId($"{nameof(SettingsRoot.SecretManagement)}.{nameof(SecretManagementModel.CertificateProvider)}.{nameof(SecretManagementModel.CertificateProvider.WindowsCertificateStore)}.{nameof(SecretManagementModel.CertificateProvider.WindowsCertificateStore.ExpirationThresholdDays)}",
			fieldType: FieldType.Integer,
			label: "Expiration Warning Threshold (Days)",
			description: "When the certificate is this many days from expiration, the app will consider it \"about to expire\" and may trigger automatic renewal (if enabled).",
			attr: new AttributeShowRequiredOnCheckbox($"{nameof(SettingsRoot.SecretManagement)}.{nameof(SecretManagementModel.AutoGenerateCertificate)}"),
			msgs: new MessageRequired(),
			testId: TestIdPrefix + "input-windowscertificatestore-expirationthresholddays"
		);

		return
		[
			autoGenerate,
			subject,
			keySize,
			validity,
			expiration
		];
	}

	/// <summary>
	/// The global polling interval needs at least 60 seconds, while a per-source interval may be 0.
	/// Environment, AllowedHosts and UseLazyLoading are bound at the model root; the log level path
	/// ends at the Override.Gallerel key.
	/// </summary>
	private static List<ISchema> GetGeneralFields()
	{
		// Each input has a fixed test id such as "ff-settings-allowedhosts". The log level select
		// stores a Serilog level name, because LogLevels uses names as keys and the options use
		// "key as value".
		return
		[
			new SchemaInputAttrMsgsWithTestId(nameof(SettingsRoot.Environment), FieldType.Text, "Environment", "The name of the Environment (Test/Prod/QA)", new AttributeRequired
			{
				Required = true
			}, new MessageRequired(), testId: TestIdPrefix + "settings-environment"),
			new SchemaInputAttrMsgsWithTestId($"{nameof(SettingsRoot.Settings)}.{nameof(AgentSettingsModel.Monitoring)}.{nameof(AgentSettingsModel.Monitoring.IntervalInSeconds)}", FieldType.Integer,
				"Global polling interval", "Set the polling interval in seconds", new AttributeRequiredMaxMin
				{
					Required = true,
					Min = 60,
					Max = int.MaxValue
				}, new MessageRequired()
				{
					Required = "Polling interval is mandatory"
				}, testId: TestIdPrefix + "settings-intervalinseconds"),
			new SchemaInputAttrMsgsWithTestId(nameof(SettingsRoot.AllowedHosts), FieldType.Text,
				"Allowed Hosts", "Specifies which host headers are accepted by the application. Use '*' to allow all hosts, or provide a semicolon-separated list of allowed hostnames (e.g., 'example.com;*.example.com'). This is a security feature to prevent host header attacks.", new AttributeRequired
				{
					Required = true
				}, new MessageRequired(), testId: TestIdPrefix + "settings-allowedhosts"),

			new SchemaSelectAttrMsgs("Serilog.LogLevel.MinimumLevel.Override.Gallerel",
				label: "Log Level", description: "Select the minimum log level for the agent", options: $"key as value for (key,value) in $AutoField.values.{nameof(IValues.LogLevels)}",
				attr: new AttributeRequired
				{
					Required = true
				}, new MessageRequired()),
			new SchemaCheckboxOverrideWithTestId(nameof(SettingsRoot.UseLazyLoading), "Enable Lazy Loading",
				"When checked, enables lazy loading and pagination for better performance with large configurations. Recommended for agents with many folders or locations.", testId: TestIdPrefix + "settings-uselazyloading")
		];
	}
}
