/*
 * Builds the form description that a remote configuration editor uses for the agent's file and
 * folder monitoring settings, and returns it as a JSON string. GetSchema is the only public entry
 * point. It puts one tab container at the top level, and each tab holds either a repeat list
 * (SMB/Windows folders, NFS, SFTP, FTP, applications or categories) or the general settings. Each
 * location repeat comes from a Repeat…Schema method that stacks the common fields, nested tabs
 * from the Get…Tab helpers and one accordion per entry. Shared helpers supply size filters,
 * thresholds, scheduling and exclude-folder lists, and take the owning property name so that
 * template expressions address the right list. No fields are kept, so every call builds new
 * objects.
 */
namespace Gallerel.MonitoringAgent.FileFolder.Helpers
{
    using Gallerel.Libraries.Contracts.DataContracts;

    using Gallerel.Libraries.Models.Generic.AutoFields;
    using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
    using Gallerel.Libraries.Models.Generic.AutoFields.Containers.Interfaces;
    using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
    using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
    using Gallerel.Libraries.Models.Generic.AutoFields.Types;
    using Gallerel.MonitoringAgent.FileFolder.Models.Settings;

    using Newtonsoft.Json;

    using System.Collections.Generic;
    using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
    using Gallerel.Libraries.Models.Generic.AutoFields.Messages.Interfaces;
    using Gallerel.Libraries.Models.Generic.AutoFields.Messages;

    /// <summary>
    /// Helper class
    /// </summary>
    public static class RemoteConfigJsonHelper
    {
        /// <summary>
        /// Get Schema for AutoField
        /// </summary>
        /// <returns>JSON</returns>
        public static string GetSchema()
        {
            // Root object of the serialized result. Select fields throughout the schema read their
            // options from $AutoField.values lists such as TimeZones, ProxyTypes, DayOfWeek or
            // CultureInfoList, and values is set here to a FileFolderStaticValues instance. The
            // schema list starts empty and receives a single tab container just before
            // serialization.
            AutoFieldsContainer autoField = new AutoFieldsContainer
            {
                values = new FileFolderStaticValues(),
                schema = new List<ISchema>()
            };

            // Top-level tab container. The AddSchemaInContainer calls below add tabs one after
            // another, from SMB/Windows first to Settings last, so reordering those calls changes
            // the sequence the container holds.
            var tabs = new SchemaContainers(ContainerType.tab);

            // Each repeat is built from a property key, a heading, a help text, the schema for one
            // row and a default object. The key must match the template paths used deeper down:
            // "Folders" is exactly what the SMB accordion title, the exclude-folder titles and
            // AddSchedulingTab("Folders") read as $AutoField.this.Folders[...].
            var foldersRepeat = new SchemaRepeat("Folders", "Folder configurations:", "List of Windows/SMB folder configuration entries to include in the  Monitoring", RepeatSMBFoldersSchema(),  FolderConfiguration.DefaultSettings());
            // NFS entries live under the key NFSLocations. RepeatNFSFoldersSchema, its scheduling
            // tab and its exclude-folder lists all embed this same text in their expressions, so
            // renaming the key means changing every string that contains it.
            var nfsFoldersRepeat = new SchemaRepeat("NFSLocations", "NFS configurations:", "List of NFS file share configuration entries to include in the  Monitoring", RepeatNFSFoldersSchema(),  NfsLocationConfiguration.DefaultSettings());
            // SFTP entries use the key SSHLocations. The SSH accordion title, the authentication
            // tab badges and the exclude-folder and scheduling helpers all reference it by that
            // literal name.
            var sshLocationsRepeat = new SchemaRepeat("SSHLocations", "SFTP (SSH) configurations:", "List of SFTP configuration entries to include in the  Monitoring", RepeatSSHLocationsSchema(), SshLocationConfiguration.DefaultSettings());
            // FTP entries use the key FTPLocations. It is passed on to the exclude-folder and
            // scheduling helpers, which build their nested paths from it.
            var ftpLocationsRepeat = new SchemaRepeat("FTPLocations", "FTP/FTPS configurations:", "List of FTP/FTPS configuration entries to include in the  Monitoring", RepeatFTPLocationsSchema(), FtpLocationConfiguration.DefaultSettings());
            // Applications have no DefaultSettings method here. Their default object is built
            // inline, with ApplicationId -1 and an empty name and description. The ApplicationId
            // field that AddApplicationIdSchema adds to every location row asks for an ID from
            // this list.
            var applicationsRepeat = new SchemaRepeat("Applications", "Application configurations:", "List of Applications to help Group Monitoring configurations by Application Name", RepeatApplicationsSchema(), new Application() { ApplicationId = -1, Name = string.Empty, Description = string.Empty });
            // Categories follow the same pattern, with CategoryId -1 as the inline default. Of the
            // four location builders, only RepeatSMBFoldersSchema adds a CategoryId field that
            // refers to this list.
            var categoriesRepeat = new SchemaRepeat("Categories", "Category configurations:", "List of Categories to help Group Monitoring configurations by Category Name, for example: In/Out/Shared", RepeatCategoriesSchema(), new Category() { CategoryId = -1, Name = string.Empty, Description = string.Empty });

            // Tab titles are HTML with an embedded template expression.
            // {{$AutoField.this.Folders.length}} shows the current number of SMB/Windows entries,
            // so with three folders configured the title ends in "SMB/Windows (3)". The tab ids
            // such as tabPaths must stay distinct within this container.
            tabs.AddSchemaInContainer("tabPaths", "<span><i class=\"far fa-fw fa-folders\" title=\"SMB shares and Windows folder monitoring\"></i></span> SMB/Windows ({{$AutoField.this.Folders.length}})", foldersRepeat);
            // Same title pattern, counting NFSLocations entries.
            tabs.AddSchemaInContainer("tabNFS", "<span><i class=\"fas fa-fw fa-folders\" title=\"NFS shares and Windows/Linux folder monitoring\"></i></span> NFS ({{$AutoField.this.NFSLocations.length}})", nfsFoldersRepeat);
            tabs.AddSchemaInContainer("tabSSH", "<span><i class=\"far fa-fw fa-file-certificate\" title=\"SFTP folder monitoring\"></i></span> SFTP (SSH) ({{$AutoField.this.SSHLocations.length}})", sshLocationsRepeat);
            tabs.AddSchemaInContainer("tabFTP", "<span><i class=\"far fa-fw fa-file-export\" title=\"FTP folder monitoring\"></i></span> FTP/FTPS ({{$AutoField.this.FTPLocations.length}})", ftpLocationsRepeat);
            // The Applications and Categories tabs hold simple lookup lists rather than location
            // entries. Their counts come from the Applications and Categories arrays in the same
            // way as the location tabs.
            tabs.AddSchemaInContainer("tabApplication", "<span><i class=\"far fa-fw fa-box-open\" title=\"List of Applications to group by\"></i></span> Applications ({{$AutoField.this.Applications.length}})", applicationsRepeat);
            tabs.AddSchemaInContainer("tabCategory", "<span><i class=\"far fa-fw fa-folder\" title=\"List of Categories to group by\"></i></span> Categories ({{$AutoField.this.Categories.length}})", categoriesRepeat);
            // The Settings tab title has an extra span that the ng-show expression displays only
            // while the Debug checkbox from GetSettings is checked. Unlike the other tabs, this
            // one holds plain fields from GetSettings instead of a repeat.
            tabs.AddSchemaInContainer("tabSettings", "<span ng-show=\"$AutoField.this.Debug\" title=\"Disabled\"><i class=\"far fa-fw fa-bug text-warning\"></i></span> <span><i class=\"far fa-fw fa-gear\" title=\"General settings\"></i></span> Settings", GetSettings());

            // The tab container is the only top-level schema entry. Every other schema object in
            // the result is nested somewhere inside it.
            autoField.AddSchema(tabs);

            // No serializer settings are passed. JsonProperty attributes, such as those on
            // AttributeShowRequiredOnCheckboxsOr at the end of this class, decide the key names
            // those objects get in the JSON.
            return JsonConvert.SerializeObject(autoField);
        }

        #region SSH

        /// <summary>
        /// Builds the row schema for one SFTP entry in three layers. First come the common Enabled,
        /// Name and Description fields and ApplicationId. Next comes a nested tab set with Basic,
        /// Proxy, Advanced, Thresholds, Scheduling and Authentication. Finally one accordion wraps
        /// everything, and the returned list holds only that accordion, which is what the
        /// SSHLocations repeat receives as its row schema.
        /// </summary>
        private static List<ISchema> RepeatSSHLocationsSchema()
        {
            // These three common fields are repeated word for word in the NFS, FTP and SMB
            // builders, so a change to one copy has to be made in all four.
            List<ISchema> repeat = new List<ISchema>()
            {
                new SchemaInput("Enabled", FieldType.checkbox, "Enabled", "When checked, include this configuration entry in the Monitoring"),
                new SchemaInputAttrMsgs("Name", FieldType.text, "Display name", "A user-friendly name for this configuration, which also serves as the Resource name in Monitor Views", new AttributeRequired(){Required= true}, new MessageRequired(){Required = "Display name is Required" }),
                new SchemaInput("Description", FieldType.textarea, "Description", "A short, user-friendly description of this configuration entry"),
            };

            // Called without parentObjectName, so the field key is plain "ApplicationId". It is
            // appended after Description and before the tab set.
            AddApplicationIdSchema(repeat);

            // Tab set nested inside each SFTP row. It is added to the row list first and then
            // filled by the calls that follow.
            SchemaContainers tabs = new SchemaContainers(ContainerType.tab);
            repeat.Add(tabs);
            // The tab ids carry an SSH prefix (tabSSHConfig and so on), which keeps them apart
            // from the NFS, FTP and SMB tabs built the same way. The Scheduling tab is the
            // exception and always uses the id tabScheduling.
            tabs.AddSchemaInContainer("tabSSHConfig", "<span title=\"Basic settings\"><i class=\"far fa-fw fa-gear\"></i></span> Basic", GetSSHBasicSettingsTab());
            tabs.AddSchemaInContainer("tabSSHProxy", "<span title=\"Proxy settings\"><i class=\"far fa-fw fa-arrow-alt-to-right\"></i></span> Proxy", GetSSHProxyTab());
            tabs.AddSchemaInContainer("tabSSHAdvanced", "<span title=\"Advanced settings\"><i class=\"far fa-fw fa-gears\"></i></span> Advanced", GetSSHAdvancedFolderTab());
            // SFTP passes false, so its thresholds tab has no TimeEvaluationType select. SMB and
            // NFS pass true and get that select at the top.
            tabs.AddSchemaInContainer("tabSSHThresholds", "<span title=\"Thresholds\"><i class=\"far fa-fw fa-square-sliders\"></i></span> Thresholds", GetThresholdsTab(false));
            // Adds the Scheduling tab between Thresholds and Authentication. The key SSHLocations
            // makes the tab title and the interval accordions read
            // $AutoField.this.SSHLocations[$index].
            tabs.AddSchedulingTab("SSHLocations");
            // The Authentication title holds two conditional badges that read the current row by
            // $index. A check icon appears while UseUsernamePasswordEnabled is set, and a
            // certificate icon while UsePrivateKeyEnabled is set, so both, one or neither may
            // show.
            tabs.AddSchemaInContainer("tabSSHAuthentication", "<span ng-show=\"$AutoField.this.SSHLocations[$index].UseUsernamePasswordEnabled\" title=\"This configuration uses a username and a password to authenticate\"><i class=\"fas fa-fw fa-check-circle text-success\"></i></span><span title=\"Authentication settings\"><i class=\"far fa-fw fa-user-secret\"></i></span> Authentication <span ng-show=\"$AutoField.this.SSHLocations[$index].UsePrivateKeyEnabled\" title=\"Private Key is used to authenticate\"><i class=\"far fa-file-certificate text-success\"></i></span>", GetSSHAuthenticationTab());

            // One accordion per SFTP row. Its title starts with a ban icon that is shown only when
            // the row's Enabled is false. A disabled entry named Backup therefore reads as the ban
            // icon followed by "SFTP: Backup".
            SchemaContainers accordion = new SchemaContainers(ContainerType.accordion);
            accordion.AddSchemaInContainer("accordionSsh", "<span ng-show=\"!$AutoField.this.SSHLocations[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> SFTP: {{$AutoField.this.SSHLocations[$index].Name}}", repeat);

            return new List<ISchema>() { accordion };
        }

        /// <summary>
        /// Connection fields for SFTP. Port carries Min 1 and Max 65535 through
        /// AttributeRequiredMaxMin. The TimeZone options use (key) without *1, so the value written
        /// to the row is the list key as text, not as a number.
        /// </summary>
        private static List<ISchema> GetSSHBasicSettingsTab()
        {
            return new List<ISchema>()
            {
                   new SchemaInputAttrMsgs("Host", FieldType.text, "Host", "The server address (DNS name or IP-address)", new AttributeRequired() { Required = true}, new MessageRequired(){Required = "Host is Required"}),
                   new SchemaInputAttrMsgs("Port", FieldType.number, "Port", "The TCP Port to use when connecting with the FTP service", new AttributeRequiredMaxMin() { Required = true, Min=1, Max=65535}, new MessageRequired(){Required = "Port is Required" }),
                   new SchemaInputAttrMsgs("Folder", FieldType.text, "Folder", "The folder/path to monitor", new AttributeRequired() { Required = true}, new MessageRequired(){Required = "Folder is Required"}),
                   new SchemaInput("Filter", FieldType.text, "Filter", "Include the files matching the provided filter (Note: RegEx format)"),
                   new SchemaSelect("TimeZone", "Time zone", "The time zone for the server", "(key) as value for (key,value) in $AutoField.values.TimeZones"),
            };
        }

        /// <summary>
        /// Proxy fields for SFTP. ProxyType options use (key*1), which multiplies the list key by
        /// one in the template expression so that the selected value is a number: a key "2" is
        /// stored as 2. ProxyHost and ProxyPassword use AttributeRequired with Required set to
        /// false.
        /// </summary>
        private static List<ISchema> GetSSHProxyTab()
        {
            return new List<ISchema>()
            {
                new SchemaSelect("ProxyType", "Proxy type", "The type of Proxy setting to use, select 'None' (default) to disable the use of a Proxy", "(key*1) as value for (key,value) in $AutoField.values.ProxyTypes"),
                new SchemaInputAttrMsgs("ProxyHost", FieldType.text, "Proxy host address", "The Proxy address (DNS name or IP-address)", new AttributeRequired() { Required = false }, new MessageRequired() { Required = "SSH Proxy host is Required" }),
                new SchemaInputAttrMsgs("ProxyPort", FieldType.number, "Proxy port", "The TCP Port to use when connecting with the Proxy service", new AttributeRequiredMaxMin() { Required = true, Min=1, Max=65535}, new MessageRequired(){Required = "SSH Proxy Port is Required" }),
                new SchemaInput("ProxyUserName", FieldType.text, "User name", "Proxy user name to authenticate with Proxy service"),
                new SchemaInputAttrMsgs("ProxyPassword", FieldType.password, "Proxy password", "Specify the password with which to authenticate the user", new AttributeRequired() { Required = false }, new MessageRequired() { Required = "Proxy Password is Required" }),
            };
        }

        /// <summary>
        /// Advanced SFTP options. The three size-filter fields from GetSizeFilter come first, then
        /// IncludeChildFolders, then two nested repeats of excluded folders. The helpers for those
        /// repeats get "SSHLocations", so their titles resolve against the SFTP list.
        /// </summary>
        private static List<ISchema> GetSSHAdvancedFolderTab()
        {
            List<ISchema> schema = new List<ISchema>();

            schema.AddRange(GetSizeFilter());
            schema.Add(new SchemaCheckbox("IncludeChildFolders", "Include child folders", "Enable this option to include all subfolders. You can exclude specific child folders by adding them to any of the 'Exclude Child Folders' lists"));

            // ExcludeChildFolders
            var repeatExcludeChildFolders = new SchemaRepeat("ExcludeChildFolders", "Exclude child folders", "List of child folders to exclude (The 'Include child folders' option must be checked)", RepeatExcludeChildFoldersSchema("SSHLocations"), new ExcludeChildFolder() { Name = string.Empty });
            // New exclude rows start from an ExcludeChildFolder with an empty Name.
            schema.Add(repeatExcludeChildFolders);

            // ExcludeChildFoldersByRegEx
            var repeatExcludeChildFoldersRegEx = new SchemaRepeat("ExcludeChildFoldersByRegEx", "Exclude child folders by RegEx", "List of matched child folders to exclude from monitoring if the 'Include child folders' option is checked. Do not include the root path in the filter", RepeatExcludeChildFoldersRegExSchema("SSHLocations"), new ExcludeChildFolderRegEx() { Expression = string.Empty, IgnoreCase = false });
            // New regex rows start with an empty Expression and IgnoreCase set to false.
            schema.Add(repeatExcludeChildFoldersRegEx);

            return schema;
        }

        /// <summary>
        /// Two authentication methods, each switched on by its own checkbox. Username uses
        /// AttributeShowRequiredOnCheckboxsOr, whose code makes both ngShow and ngRequired
        /// "$data.UseUsernamePasswordEnabled || $data.UsePrivateKeyEnabled", so it is shown and
        /// required when either method is checked. Password and PrivateKey each depend on one
        /// checkbox. PassPhrase uses a show-only attribute and passes null for its messages.
        /// </summary>
        private static List<ISchema> GetSSHAuthenticationTab()
        {
            return new List<ISchema>()
            {
                new SchemaInput("UseUsernamePasswordEnabled", FieldType.checkbox, "User name and password", "When checked, use user name and password for the authentication"),
                new SchemaInputAttrMsgs("Username", FieldType.text, "User name", "Specify the  User name to identify with", new AttributeShowRequiredOnCheckboxsOr("UseUsernamePasswordEnabled", "UsePrivateKeyEnabled"), new MessageRequired(){Required = "The SFTP user name is Required" }),
                new SchemaInputAttrMsgs("Password", FieldType.password, "Password", "Specify the password with which to authenticate the user", new AttributeShowRequiredOnCheckbox("UseUsernamePasswordEnabled"), new MessageRequired(){Required = "SFTP Password is Required" }),

                new SchemaInput("UsePrivateKeyEnabled", FieldType.checkbox, "Use a Private Key", "When checked, use the Private Key for the authentication"),
                new SchemaInputAttrMsgs("PrivateKey", FieldType.textarea, "Private Key", "Specify the Private key to use for the authentication", new AttributeShowRequiredOnCheckbox("UsePrivateKeyEnabled"), new MessageRequired(){Required = "Private Key is Required" }),
                new SchemaInputAttrMsgs("PassPhrase", FieldType.password, "Passphrase", "When required; Enter the Passphrase for the specified Private Key, otherwise, leave this field empty", new AttributeShowOnCheckbox("UsePrivateKeyEnabled"), null),
            };
        }
        #endregion

        #region NFS
        /// <summary>
        /// Returns the schema for the NFS locations repeat
        /// </summary>
        /// <returns>List ISchema</returns>
        private static List<ISchema> RepeatNFSFoldersSchema()
        {
            // Same row layout as the SFTP builder: the common fields, ApplicationId, a tab set and
            // a wrapping accordion. The NFS version adds no Proxy tab, and it requests thresholds
            // that include TimeEvaluationType.
            List<ISchema> nfsFieldSchema = new List<ISchema>()
                {
                    new SchemaInput("Enabled", FieldType.checkbox, "Enabled", "When checked, include this configuration entry in the Monitoring"),
                    new SchemaInputAttrMsgs("Name", FieldType.text, "Display name", "A user-friendly name for this configuration, which also serves as the Resource name in Monitor Views", new AttributeRequired(){Required= true}, new MessageRequired(){Required = "Display name is Required" }),
                    new SchemaInput("Description", FieldType.textarea, "Description", "A short, user-friendly description of this configuration entry"),
                };

            // No parentObjectName is given, so the key is plain "ApplicationId", the same as in
            // the other location rows.
            AddApplicationIdSchema(nfsFieldSchema);

            SchemaContainers tabs = new SchemaContainers(ContainerType.tab);
            nfsFieldSchema.Add(tabs);
            // NFS tab ids carry the NFS prefix, keeping them distinct from the equally shaped SMB
            // tabs (tabConfig, tabAdvanced) in the Folders repeat.
            tabs.AddSchemaInContainer("tabNFSConfig", "<span title=\"Basic settings\"><i class=\"far fa-fw fa-gear\"></i></span> Basic", GetNFSFolderBasicSettingsTab());
            tabs.AddSchemaInContainer("tabNFSAdvanced", "<span title=\"Advanced settings\"><i class=\"far fa-fw fa-gears\"></i></span> Advanced", GetNFSAdvancedFolderTabs());
            // Passing true inserts the TimeEvaluationType select at index 0 of the NFS thresholds
            // tab.
            tabs.AddSchemaInContainer("tabNFSThresholds", "<span title=\"Thresholds\"><i class=\"far fa-fw fa-square-sliders\"></i></span> Thresholds", GetThresholdsTab(true));
            // The scheduling fields are keyed to NFSLocations, so the interval and days-of-week
            // titles read $AutoField.this.NFSLocations[$parent.$index].
            tabs.AddSchedulingTab("NFSLocations");
            // "UseIdEnabled" is referenced with the "$AutoField.this.NFSLocations[$index]."
            // prefix, like the Impersonation.Enabled check beside it.
            tabs.AddSchemaInContainer("tabNFSAuthentication", "<span ng-show=\"$AutoField.this.NFSLocations[$index].UseIdEnabled || $AutoField.this.NFSLocations[$index].Impersonation.Enabled\" title=\"Authentication is Active\"><i class=\"fas fa-fw fa-check-circle text-success\"></i></span><span title=\"Authentication settings\"><i class=\"far fa-fw fa-user-secret\"></i></span>Authentication", GetNFSFoldersAuthenticationTab());

            SchemaContainers accordion = new SchemaContainers(ContainerType.accordion);
            // The NFS accordion title is "Path: " plus the row's Name, preceded by the ban icon
            // only when Enabled is false for that row.
            accordion.AddSchemaInContainer("accordionNFSPath", "<span ng-show=\"!$AutoField.this.NFSLocations[$index].Enabled\" title=\"Disabled\"><i class=\"far fa-fw fa-ban text-danger\"></i></span> Path: {{$AutoField.this.NFSLocations[$index].Name}}", nfsFieldSchema);

            return new List<ISchema>() { accordion };
        }

        /// <summary>
        /// Get the NFS folder basic settings tab
        /// </summary>
        /// <returns>List of ISchema controls</returns>
        private static List<ISchema> GetNFSFolderBasicSettingsTab()
        {
            // Host and Folder are required text fields. Version converts its NfsVersionList keys
            // to numbers with (key*1). Filter is free text that the help describes as a regular
            // expression.
            return new List<ISchema>()
            {
                new SchemaInputAttrMsgs("Host", FieldType.text, "Host", "The server address (DNS name or IP-address)", new AttributeRequired(){Required= true}, new MessageRequired(){Required = "Host is Required" }),
                new SchemaInputAttrMsgs("Folder", FieldType.text, "Folder", "The NFS folder to monitor. Provide a valid NFS location reachable from the monitoring agent", new AttributeRequired(){Required= true}, new MessageRequired(){Required = "Folder is Required" }),
                new SchemaSelect("Version", "Version for the NFS", "The NFS version number to use for connection", "(key*1) as value for (key,value) in $AutoField.values.NfsVersionList"),
                new SchemaInput("Filter", FieldType.text, "Filter", "Include only files matching the provided filter (Note: RegEx format)"),
            };
        }

        /// <summary>
        /// Get the NFS folder advanced tab
        /// </summary>
        /// <returns>List of ISchema</returns>
        private static List<ISchema> GetNFSAdvancedFolderTabs()
        {
            // The NFS advanced tab starts with two protocol fields: Encoding, which uses numeric
            // keys from NfsEncodingList, and the UsePrivilegedPorts checkbox. After them come the
            // shared size filter, IncludeChildFolders and the two exclude-folder repeats, in the
            // same order as the SFTP and FTP advanced tabs.
            List<ISchema> schema = new List<ISchema>()
            {
                new SchemaSelect("Encoding", "Encoding for the NFS", "The encoding used to connect", "(key*1) as value for (key,value) in $AutoField.values.NfsEncodingList"),
                new SchemaCheckbox("UsePrivilegedPorts", "Use privileged ports", "When checked, the connections use dynamic ports from 665 to 1024")
            };

            // AddRange appends the three size-filter fields after Encoding and UsePrivilegedPorts.
            schema.AddRange(GetSizeFilter());

            // IncludeChildFolders
            schema.Add(new SchemaCheckbox("IncludeChildFolders", "Include child folders", "Enable this option to include all sub-folders. You can exclude specific child folders by adding them to any of the 'Exclude Child Folders' lists"));

            // ExcludeChildFolders
            var repeatExcludeChildFolders = new SchemaRepeat("ExcludeChildFolders", "Exclude child folders", "List of child folders to exclude (The 'Include child folders' option must be checked)", RepeatExcludeChildFoldersSchema("NFSLocations"), new ExcludeChildFolder() { Name = string.Empty });
            // The exclude repeat for NFS rows is keyed NFSLocations, so its accordion title reads
            // $AutoField.this.NFSLocations[$parent.$index].ExcludeChildFolders[$index].Name.
            schema.Add(repeatExcludeChildFolders);

            // ExcludeChildFoldersByRegEx
            var repeatExcludeChildFoldersRegEx = new SchemaRepeat("ExcludeChildFoldersByRegEx", "Exclude child folders By RegEx", "List of matched child folders to exclude from monitoring if the 'Include child folders' option is checked", RepeatExcludeChildFoldersRegExSchema("NFSLocations"), new ExcludeChildFolderRegEx() { Expression = string.Empty, IgnoreCase = false });
            schema.Add(repeatExcludeChildFoldersRegEx);

            return schema;
        }

        /// <summary>
        /// Get Authentication Tab
        /// </summary>
        /// <returns>List Of ISchema</returns>
        private static List<ISchema> GetNFSFoldersAuthenticationTab()
        {
            // Two independent credential blocks. UseIdEnabled goes with GroupId and UserId, and
            // Impersonation.Enabled goes with DomainUser and Password. The dotted keys address
            // fields of a nested Impersonation object within the row. GroupId and UserId pass
            // int.MaxValue and int.MinValue to AttrShowRequiredMaxMinOnCheckbox, keyed to
            // UseIdEnabled.
            return new List<ISchema>()
            {
                new SchemaInput("UseIdEnabled", FieldType.checkbox, "Use Group and User Id", "When checked, access the folder with the impersonated account using the group- and user id"),
                new SchemaInputAttrMsgs("GroupId", FieldType.number, "Group Id", "Group Id to use for connection", new AttrShowRequiredMaxMinOnCheckbox("UseIdEnabled", int.MaxValue, int.MinValue), new MessageRequired(){ Required = "Group Id is Required"}),
                new SchemaInputAttrMsgs("UserId", FieldType.number, "User Id", "User Id to use for connection", new AttrShowRequiredMaxMinOnCheckbox("UseIdEnabled", int.MaxValue, int.MinValue), new MessageRequired(){ Required = "User Id is Required"}),

                new SchemaInput("Impersonation.Enabled", FieldType.checkbox, "Impersonate using Windows authentication", "When checked, access the folder with the impersonated Windows account"),
                new SchemaInputAttrMsgs("Impersonation.DomainUser", FieldType.text, "Domain User", "The name of the Windows user account. Format: DOMAIN\\User", new AttrShowRequiredOnCheckbox("Impersonation.Enabled"), new MessageRequired(){Required = "Domain User is Required" }),
                new SchemaInputAttrMsgs("Impersonation.Password", FieldType.password, "Password", "Specify the password with which to authenticate the user", new AttrShowRequiredOnCheckbox("Impersonation.Enabled"), new MessageRequired(){Required = "Password is Required" }),
            };
        }
        #endregion

        #region FTP
        /// <summary>
        /// Get Array FTP Properties
        /// </summary>
        /// <returns>List ISchema</returns>
        private static List<ISchema> RepeatFTPLocationsSchema()
        {
            // Row schema for one FTP entry, in the same pattern as the SFTP builder. The FTP
            // Authentication tab title has no conditional badge, and its Username and Password
            // fields are marked required without depending on any checkbox.
            List<ISchema> repeat = new List<ISchema>()
            {
                new SchemaInput("Enabled", FieldType.checkbox, "Enabled", "When checked, include this configuration entry in the Monitoring"),
                new SchemaInputAttrMsgs("Name", FieldType.text, "Display name", "A user-friendly name for this configuration, which also serves as the Resource name in Monitor Views", new AttributeRequired(){Required= true}, new MessageRequired(){Required = "Display name is Required" }),
                new SchemaInput("Description", FieldType.textarea, "Description", "A short, user-friendly description of this configuration entry"),
            };

            // As in the other location rows, ApplicationId is added without a parent prefix and
            // sits just above the tab set.
            AddApplicationIdSchema(repeat);

            SchemaContainers tabs = new SchemaContainers(ContainerType.tab);
            repeat.Add(tabs);
            // FTP tab ids use the FTP prefix. Only the Scheduling tab, added below, shares the id
            // tabScheduling with the other location types.
            tabs.AddSchemaInContainer("tabFTPConfig", "<span><i class=\"far fa-fw fa-gear\" title=\"Advanced settings\"></i></span> Basic", GetFTPBasicSettingsTab());
            tabs.AddSchemaInContainer("tabFTPAdvanced", "<span><i class=\"far fa-fw fa-gears\" title=\"Advanced settings\"></i></span> Advanced", GetFTPAdvancedFolderTab());
            // FTP passes false, like SFTP, so no TimeEvaluationType select is added to its
            // thresholds.
            tabs.AddSchemaInContainer("tabFTPThresholds", "<span><i class=\"far fa-fw fa-square-sliders\" title=\"Thresholds\"></i></span> Thresholds", GetThresholdsTab(false));
            tabs.AddSchedulingTab("FTPLocations");
            tabs.AddSchemaInContainer("tabFTPAuthentication", "<span><i class=\"far fa-fw fa-user-secret\" title=\"Authentication settings\"></i></span> Authentication", GetFTPAuthenticationTab());

            SchemaContainers accordion = new SchemaContainers(ContainerType.accordion);
            // The accordion title shows "FTP: " and the row's Name, with the ban icon only while
            // Enabled is false.
            accordion.AddSchemaInContainer("accordionFtp", "<span ng-show=\"!$AutoField.this.FTPLocations[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> FTP: {{$AutoField.this.FTPLocations[$index].Name}}", repeat);

            return new List<ISchema>() { accordion };
        }

        /// <summary>
        /// FTP connection fields. Port carries Min 1 and Max 65535. TimeZone keeps string keys,
        /// using (key) without *1 as the SFTP tab does.
        /// </summary>
        private static List<ISchema> GetFTPBasicSettingsTab()
        {
            return new List<ISchema>()
            {
                   new SchemaInputAttrMsgs("Host", FieldType.text, "Host", "The FTP service address (DNS name or IP-address)", new AttributeRequired() { Required = true}, new MessageRequired(){Required = "Host is Required"}),
                   new SchemaInputAttrMsgs("Port", FieldType.number, "Port", "The TCP Port to use when connecting with the FTP service", new AttributeRequiredMaxMin() { Required = true, Min=1, Max=65535}, new MessageRequired(){Required = "Port is Required" }),
                   new SchemaInputAttrMsgs("Folder", FieldType.text, "Folder", "The FTP folder/path to monitor (root path in the Monitoring), should have a trailing '/'", new AttributeRequired() { Required = true}, new MessageRequired(){Required = "Folder is Required"}),
                   new SchemaInput("Filter", FieldType.text, "Filter", "Include files matching the provided filter (NOTE: RegEx format)"),
                   new SchemaSelect("TimeZone", "Time zone", "Specify the time zone of the FTP service to evaluate the monitoring thresholds correctly. The default time zone is that of the monitoring agent's installation location.", "(key) as value for (key,value) in $AutoField.values.TimeZones"),
            };
        }

        /// <summary>
        /// EncryptionMode and ConnectionMode both convert their list keys to numbers with (key*1),
        /// reading EncryptionModeList and FtpDataConnectionTypeList under $AutoField.values.
        /// </summary>
        private static List<ISchema> GetFTPAdvancedFolderTab()
        {
            List<ISchema> schema = new List<ISchema>()
            {
                new SchemaSelect("EncryptionMode", "Encryption mode", "The type of encryption mode to use for connection", "(key*1) as value for (key,value) in $AutoField.values.EncryptionModeList"),
                new SchemaSelect("ConnectionMode", "Connection mode", "The type of connection mode to use (most FTP services can connect using the 'Auto Passive' mode)", "(key*1) as value for (key,value) in $AutoField.values.FtpDataConnectionTypeList"),
            };

            // The shared size-filter fields follow the two mode selects.
            schema.AddRange(GetSizeFilter());
            schema.Add(new SchemaCheckbox("IncludeChildFolders", "Include child folders", "Enable this option to include all subfolders. You can exclude specific child folders by adding them to any of the 'Exclude Child Folders' lists"));

            // ExcludeChildFolders
            var repeatExcludeChildFolders = new SchemaRepeat("ExcludeChildFolders", "Exclude child folders by folder name", "List of child folders to exclude (The 'Include child folders' option must be checked)", RepeatExcludeChildFoldersSchema("FTPLocations"), new ExcludeChildFolder() { Name = string.Empty });
            // The FTP exclude lists pass "FTPLocations", which ties their nested titles to the FTP
            // list.
            schema.Add(repeatExcludeChildFolders);

            // ExcludeChildFoldersByRegEx
            var repeatExcludeChildFoldersRegEx = new SchemaRepeat("ExcludeChildFoldersByRegEx", "Exclude child folders by RegEx", "List of matched child folders to exclude from monitoring if the 'Include child folders' option is checked. Do not include the root path in the filter", RepeatExcludeChildFoldersRegExSchema("FTPLocations"), new ExcludeChildFolderRegEx() { Expression = string.Empty, IgnoreCase = false });
            schema.Add(repeatExcludeChildFoldersRegEx);

            return schema;
        }

        /// <summary>
        /// Username and Password are both required through AttributeRequired with Required set to
        /// true, and no checkbox controls whether they show.
        /// </summary>
        private static List<ISchema> GetFTPAuthenticationTab()
        {
            return new List<ISchema>()
            {
                  new SchemaInputAttrMsgs("Username", FieldType.text, "Username", "Specify the  User Name to identify with", new AttributeRequired() { Required = true}, new MessageRequired(){Required = "User is Required" }),
                  new SchemaInputAttrMsgs("Password", FieldType.password, "Password", "Specify the password with which to authenticate the user", new AttributeRequired() { Required = true}, new MessageRequired(){Required = "Password is Required" }),
            };
        }
        #endregion

        #region SMB
        /// <summary>
        /// Returns the schema for the SMB/Folder repeat
        /// </summary>
        /// <returns>List ISchema</returns>
        private static List<ISchema> RepeatSMBFoldersSchema()
        {
            // Row schema for SMB/Windows folders, stored under the Folders key. It is the only
            // location builder that adds CategoryId, placed right after ApplicationId.
            List<ISchema> repeat = new List<ISchema>()
                {
                    new SchemaInput("Enabled", FieldType.checkbox, "Enabled", "When checked, include this configuration entry in the Monitoring"),
                    new SchemaInputAttrMsgs("Name", FieldType.text, "Display name", "A user-friendly name for this configuration, which also serves as the Resource name in Monitor Views", new AttributeRequired(){Required= true}, new MessageRequired(){Required = "Display name is Required" }),
                    new SchemaInput("Description", FieldType.textarea, "Description", "A short, user-friendly description of this configuration entry"),
                };

            AddApplicationIdSchema(repeat);
            // Called without parentObjectName, so the key is plain "CategoryId".
            AddCategoryIdSchema(repeat);

            SchemaContainers tabs = new SchemaContainers(ContainerType.tab);
            repeat.Add(tabs);
            // These SMB tab ids have no protocol prefix (tabConfig, tabAdvanced, tabThresholds,
            // tabAuthentication). The NFS and SSH tabs are kept distinct from them by their own
            // prefixes.
            tabs.AddSchemaInContainer("tabConfig", "<span><i class=\"far fa-fw fa-gear\" title=\"Basic settings\"></i></span> Basic", GetSMBFolderBasicSettingsTab());
            // GetAdvancedFolderTab is the SMB advanced tab. Of the four advanced tabs, only this
            // one adds ReturnAllFileNames, and it has no protocol-specific fields.
            tabs.AddSchemaInContainer("tabAdvanced", "<span><i class=\"far fa-fw fa-gears\" title=\"Advanced settings\"></i></span> Advanced", GetAdvancedFolderTab());
            // Passing true gives SMB rows the TimeEvaluationType select, as NFS rows have.
            tabs.AddSchemaInContainer("tabThresholds", "<span><i class=\"far fa-fw fa-square-sliders\" title=\"Thresholds\"></i></span> Thresholds", GetThresholdsTab(true));
            tabs.AddSchedulingTab("Folders");
            // The authentication badge appears while either Impersonation.Enabled or
            // NetworkCredential.Enabled is set on the current Folders row.
            tabs.AddSchemaInContainer("tabAuthentication", "<span title=\"Authentication settings\"><i class=\"far fa-fw fa-user-secret\"></i></span><span ng-show=\"$AutoField.this.Folders[$index].Impersonation.Enabled||$AutoField.this.Folders[$index].NetworkCredential.Enabled\" title=\"Authentication is Active\"><i class=\"fas fa-fw fa-check-circle text-success\"></i></span> Authentication", GetSMBFoldersAuthenticationTab());

            SchemaContainers accordion = new SchemaContainers(ContainerType.accordion);
            // The accordion title is "Path: " plus the row's Name, with the ban icon shown only
            // for disabled rows.
            accordion.AddSchemaInContainer("accordionPath", "<span ng-show=\"!$AutoField.this.Folders[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Path: {{$AutoField.this.Folders[$index].Name}}", repeat);

            return new List<ISchema>() { accordion };
        }

        /// <summary>
        /// Get the SMB folder advanced tab
        /// </summary>
        /// <returns>List of ISchema</returns>
        private static List<ISchema> GetAdvancedFolderTab()
        {
            // SMB advanced fields in order: the size filter, ReturnAllFileNames,
            // IncludeChildFolders, and then the name and regex exclude lists keyed to Folders.
            List<ISchema> schema = new List<ISchema>();

            schema.AddRange(GetSizeFilter());

            // ReturnAllFileNames
            schema.Add(new SchemaCheckbox("ReturnAllFileNames", "Return all file names in the Log Text for the Resource", "NOTE: Enabling this option can affect bandwidth and performance for large number of outdated files"));

            // IncludeChildFolders
            schema.Add(new SchemaCheckbox("IncludeChildFolders", "Include child folders", "When checked, include files in subfolders not excluded by any of the exclude child folder filters"));

            // ExcludeChildFolders
            var repeatExcludeChildFolders = new SchemaRepeat("ExcludeChildFolders", "Exclude child folders", "List of child folders to exclude from monitoring if the 'Include child folders' option is checked", RepeatExcludeChildFoldersSchema("Folders"), new ExcludeChildFolder() { Name = string.Empty });
            // Nested exclude rows for SMB folders; their titles read
            // $AutoField.this.Folders[$parent.$index].ExcludeChildFolders[$index].Name.
            schema.Add(repeatExcludeChildFolders);

            // ExcludeChildFoldersByRegEx
            var repeatExcludeChildFoldersRegEx = new SchemaRepeat("ExcludeChildFoldersByRegEx", "Exclude child folders by RegEx", "List of matched child folders to exclude from monitoring if the 'Include child folders' option is checked. Do not include the root path in the filter", RepeatExcludeChildFoldersRegExSchema("Folders"), new ExcludeChildFolderRegEx() { Expression = string.Empty, IgnoreCase = false });
            schema.Add(repeatExcludeChildFoldersRegEx);

            return schema;
        }

        /// <summary>
        /// Get Array Schema Exclude Child Folder properties
        /// </summary>
        /// <param name="propertyName">Name of property in the configration that this schema will protect</param>
        /// <returns>List ISchema</returns>
        private static List<ISchema> RepeatExcludeChildFoldersSchema(string propertyName)
        {
            // Row schema for a nested exclude-by-name list: a single required Name field.
            // propertyName is the key of the outer location list, such as Folders, NFSLocations,
            // SSHLocations or FTPLocations, and only feeds the accordion id and title.
            List<ISchema> repeat = new List<ISchema>()
            {
                new SchemaInputAttrMsgs("Name", FieldType.text, "Folder name", "The name of the folder to exclude (NOTE: The full path is required including the root path, do not end with trailing '/')", new AttributeRequired() { Required = true}, new MessageRequired(){Required = "Name is Required" }),
            };

            SchemaContainers accordion = new SchemaContainers(ContainerType.accordion);
            // In the interpolated strings, each {{ or }} produces one literal brace, so {{{{ and
            // }}}} become the template's {{ and }}. With propertyName "NFSLocations", the id is
            // accordionNFSLocationsExcludeChildFolder and the title is "Name:
            // {{$AutoField.this.NFSLocations[$parent.$index].ExcludeChildFolders[$index].Name}}":
            // $parent.$index selects the outer location row and $index selects the exclude row.
            accordion.AddSchemaInContainer($"accordion{propertyName}ExcludeChildFolder", $"Name: {{{{$AutoField.this.{propertyName}[$parent.$index].ExcludeChildFolders[$index].Name}}}}", repeat);

            return new List<ISchema>() { accordion };
        }

        /// <summary>
        /// Get Array Schema RegEx Exclude Child Folder properties
        /// </summary>
        /// <param name="propertyName">Name of property in the configration that this schema will protect</param>
        /// <returns>List ISchema</returns>
        private static List<ISchema> RepeatExcludeChildFoldersRegExSchema(string propertyName)
        {
            // Row schema for a regex exclude list: a required Expression and an IgnoreCase
            // checkbox. Its required message reads "Name is Required" even though the field is
            // Expression.
            List<ISchema> repeat = new List<ISchema>()
            {
                new SchemaInputAttrMsgs("Expression", FieldType.text, "Expression", "The regular expression in use to match the full path or a part of the name for the folders to exclude", new AttributeRequired() { Required = true}, new MessageRequired(){Required = "Name is Required" }),
                new SchemaCheckbox("IgnoreCase", "Ignore Case", "When checked, use case-insensitive matching")
            };

            SchemaContainers accordion = new SchemaContainers(ContainerType.accordion);
            // Same brace escaping as the name list. With "FTPLocations", the id is
            // accordionFTPLocationsExcludeChildFolderRegEx and the title shows the row's
            // Expression under ExcludeChildFoldersByRegEx.
            accordion.AddSchemaInContainer($"accordion{propertyName}ExcludeChildFolderRegEx", $"Expression: {{{{$AutoField.this.{propertyName}[$parent.$index].ExcludeChildFoldersByRegEx[$index].Expression}}}}", repeat);

            return new List<ISchema>() { accordion };
        }

        /// <summary>
        /// Get the SMB folder basic settings tab
        /// </summary>
        /// <returns>List of ISchema</returns>
        private static List<ISchema> GetSMBFolderBasicSettingsTab()
        {
            // SMB basic fields. Only Folder is marked required. IsDFSShare is a plain checkbox,
            // and nothing here makes Folder depend on it.
            return new List<ISchema>()
            {
                new SchemaInput("IsDFSShare", FieldType.checkbox, "Is DFS share", "When selected, the specified folder is recognized as a DFS share. If this is a DFS file share, you can include a path with sub folders directly in the Folder input field"),
                new SchemaInputAttrMsgs("Folder", FieldType.text, "Folder", "Specify the folder that you want to monitor. Please provide a valid path that is reachable from the monitoring agent. You can use local file system paths, UNC paths, and DFS relative paths (note that this requires the 'Is DFS Share' option to be checked and a registered DFS root to be established). Additionally, you can choose to include subfolders by adjusting the relevant setting in the 'Advanced' tab", new AttributeRequired(){Required= true}, new MessageRequired(){Required = "Folder is Required" }),
                new SchemaInput("Filter", FieldType.text, "File name filter", "Limit the results to files that match the provided filter ('NOTE': the format should be in RegEx)"),
            };
        }

        /// <summary>
        /// Get Authentication Tab
        /// </summary>
        /// <returns>List Of ISchema</returns>
        private static List<ISchema> GetSMBFoldersAuthenticationTab()
        {
            // Two credential blocks, each behind its own checkbox. Impersonation.* and
            // NetworkCredential.* address two nested objects in the row. Every user and password
            // field uses AttrShowRequiredOnCheckbox with the key of its block's Enabled checkbox.
            return new List<ISchema>()
            {
                new SchemaInput("Impersonation.Enabled", FieldType.checkbox, "Use Windows impersonation", "When checked, access the folder with the impersonated Windows account"),
                new SchemaInputAttrMsgs("Impersonation.DomainUser", FieldType.text, "Domain User", "The name of the Windows user account. Format: DOMAIN\\User", new AttrShowRequiredOnCheckbox("Impersonation.Enabled"), new MessageRequired(){Required = "Domain User is Required." }),
                new SchemaInputAttrMsgs("Impersonation.Password", FieldType.password, "Password", "Specify the password with which to authenticate the domain user", new AttrShowRequiredOnCheckbox("Impersonation.Enabled"), new MessageRequired(){Required = "Domain Password is Required." }),

                new SchemaInput("NetworkCredential.Enabled", FieldType.checkbox, "Use network credentials", "When checked, access the folder with the network credential"),
                new SchemaInputAttrMsgs("NetworkCredential.DomainUser", FieldType.text, "Network User", "The name of the user account. Common formats: 'User', 'DOMAIN\\User' or 'HOST\\User'", new AttrShowRequiredOnCheckbox("NetworkCredential.Enabled"), new MessageRequired(){Required = "Network User is Required." }),
                new SchemaInputAttrMsgs("NetworkCredential.Password", FieldType.password, "Password", "Specify the password with which to authenticate the network user", new AttrShowRequiredOnCheckbox("NetworkCredential.Enabled"), new MessageRequired(){Required = "Network Password is Required." }),
            };
        }
        #endregion

        #region Scheduling

        /// <summary>
        /// Private extension on SchemaContainers, used by all four location builders. It always
        /// adds the tab with the id tabScheduling and builds the tab's title and content from
        /// propertyName.
        /// </summary>
        private static void AddSchedulingTab(this SchemaContainers tabs, string propertyName)
        {
            // Single braces around propertyName are C# interpolation holes, and quadrupled braces
            // produce the template's double braces. With propertyName "Folders" and two intervals,
            // the title ends in "Scheduling (2)", and the check icon shows only while
            // SchedulingEnabled is true and SchedulingIntervals is not empty.
            string tabTitle = $"<span><i class=\"far fa-fw fa-calendar-alt\"></i></span><span ng-show=\"$AutoField.this.{propertyName}[$index].SchedulingEnabled && $AutoField.this.{propertyName}[$index].SchedulingIntervals.length != 0\"><i class=\"fas fa-fw fa-check-circle text-success\" title=\"Scheduled monitoring is active\"></i></span> Scheduling ({{{{$AutoField.this.{propertyName}[$index].SchedulingIntervals.length}}}})";
            tabs.AddSchemaInContainer("tabScheduling", tabTitle, GetSchedulingTab(propertyName));
        }

        /// <summary>
        /// Content of the Scheduling tab: the SchedulingEnabled checkbox followed by the
        /// SchedulingIntervals repeat.
        /// </summary>
        private static List<ISchema> GetSchedulingTab(string propertyName)
        {
            List<ISchema> schema = new List<ISchema>() {
                new SchemaInput("SchedulingEnabled", FieldType.checkbox, "Enabled", "When checked, perform the Monitoring according to the specified intervals"),
            };

            // The repeat has an empty help text, and new interval rows start from
            // ScheduleInterval.DefaultSettings(). propertyName is passed on so that the nested
            // titles can reach the outer location row.
            var repeatSchedulingIntervals = new SchemaRepeat("SchedulingIntervals", "Schedule configurations:", string.Empty, RepeatSchedulesSchema(propertyName), ScheduleInterval.DefaultSettings());
            schema.Add(repeatSchedulingIntervals);

            return schema;
        }

        /// <summary>
        /// Returns the schema for the schedules repeat
        /// </summary>
        /// <returns>List ISchema</returns>
        private static List<ISchema> RepeatSchedulesSchema(string propertyName)
        {
            // Accordion for one schedule interval. It is created first and filled once the field
            // list is complete.
            SchemaContainers accordion = new SchemaContainers(ContainerType.accordion);

            // DisplayName is optional, since Required is false. When it is empty, the title
            // expression below falls back to a row number.
            List<ISchema> repeat = new List<ISchema>()
            {
                new SchemaInputAttrMsgs("DisplayName", FieldType.text, "Display Name", "Display Name for the schedule, if not set the name will be set like: [Auto generated name: Schedule: 'Monday 08:00:00 - Monday 16:59:59']", new AttributeRequired() { Required = false}, new MessageRequired(){Required = "Display name is required" }),
            };

            // Adds the Type select, the days-of-week accordion and the start and end fields after
            // DisplayName.
            repeat.AddRange(GetSchedulesDaysSettingsTab(propertyName));

            // The title uses a conditional in the template: if DisplayName is not null and longer
            // than 0, it shows the name, otherwise '#' followed by $index + 1. A third interval
            // with no name is therefore titled "Schedule: #3", and one named Night is titled
            // "Schedule: Night".
            string title = $"Schedule: {{{{$AutoField.this.{propertyName}[$parent.$index].SchedulingIntervals[$index].DisplayName!=null&&$AutoField.this.{propertyName}[$parent.$index].SchedulingIntervals[$index].DisplayName.length>0?$AutoField.this.{propertyName}[$parent.$index].SchedulingIntervals[$index].DisplayName:('#' + ($index + 1))}}}}";
            // The accordion id includes propertyName, for example accordionInterval_SSHLocations,
            // so every location type gets its own interval id.
            accordion.AddSchemaInContainer($"accordionInterval_{propertyName}", title, repeat);

            return new List<ISchema>() { accordion };
        }

        /// <summary>
        /// Get Schedule Days Settings Tab
        /// </summary>
        /// <returns>List Of ISchema</returns>
        private static List<ISchema> GetSchedulesDaysSettingsTab(string propertyName)
        {
            // Fields of one interval. The Type select comes first, converting keys from
            // ScheduleIntervalType to numbers, and the other fields refer back to its value.
            List<ISchema> schema = new List<ISchema>()
            {
                 new SchemaSelect("Type", "Schedule type", "Choose the type of evaluation for this schedule", "(key*1) as value for (key,value) in $AutoField.values.ScheduleIntervalType"),
            };

            // Multiple Days
            AddMultipeDaysSchemaForIntervalType(ref schema, ScheduleType.MultipleDays, propertyName);

            // The attr initializer attaches AttributeShowRequiredOnSelect("Type", "0"), which ties
            // Start.DayOfWeek to the Type select's value "0". End.DayOfWeek uses the same pair.
            schema.Add(new SchemaSelect("Start.DayOfWeek", "Start day", "Select start day for schedule", "(key*1) as value for (key,value) in $AutoField.values.DayOfWeek") { attr = new AttributeShowRequiredOnSelect("Type", "0") });
            // Start.Time is free text in hours:minutes:seconds, with Required set to false and an
            // empty required message. End.Time below is built the same way.
            schema.Add(new SchemaInputAttrMsgs("Start.Time", FieldType.text, "Start time", "Time of day. Format (hours:minutes:seconds e.g 10:10:00)", new AttributeRequired() { Required = false }, new MessageRequired() { Required = string.Empty }));

            schema.Add(new SchemaSelect("End.DayOfWeek", "End day", "Select end day for schedule", "(key*1) as value for (key,value) in $AutoField.values.DayOfWeek") { attr = new AttributeShowRequiredOnSelect("Type", "0") });
            schema.Add(new SchemaInputAttrMsgs("End.Time", FieldType.text, "End time", "Time of day. Format (hours:minutes:seconds e.g 13:37:42)", new AttributeRequired() { Required = false }, new MessageRequired() { Required = string.Empty }));

            return schema;
        }

        /// <summary>
        /// Add Schedule Multipe Days schema
        /// </summary>
        /// <param name="schema">Schema to adjust</param>
        /// <param name="type">Type of MultipeDays setting</param>
        /// <param name="propertyName">Name of property in the configration that this schema will protect</param>
        private static void AddMultipeDaysSchemaForIntervalType(ref List<ISchema> schema, ScheduleType type, string propertyName)
        {
            // Turns the ScheduleType value into its integer as text. It is passed as the select
            // value for the days accordion, just as the literal "0" is for the day-of-week
            // selects.
            string name = $"{((int)type)}";

            // Named tabs, but created as an accordion container. It holds the single days-of-week
            // accordion built below.
            SchemaContainers tabs = new SchemaContainers(ContainerType.accordion);
            // Seven checkboxes whose keys address a nested DaysOfWeek object, one per weekday from
            // Monday to Sunday.
            List<ISchema> schemaDaysOfWeek = new List<ISchema>()
            {
                new SchemaCheckbox("DaysOfWeek.Monday", "Monday", "When checked, Evaluation is performed on Mondays"),
                new SchemaCheckbox("DaysOfWeek.Tuesday", "Tuesday", "When checked, Evaluation is performed on Tuesdays"),
                new SchemaCheckbox("DaysOfWeek.Wednesday", "Wednesday", "When checked, Evaluation is performed on Wednesdays"),
                new SchemaCheckbox("DaysOfWeek.Thursday", "Thursday", "When checked, Evaluation is performed on Thursdays"),
                new SchemaCheckbox("DaysOfWeek.Friday", "Friday", "When checked, Evaluation is performed on Fridays"),
                new SchemaCheckbox("DaysOfWeek.Saturday", "Saturday", "When checked, Evaluation is performed on Saturdays"),
                new SchemaCheckbox("DaysOfWeek.Sunday", "Sunday", "When checked, Evaluation is performed on Sundays"),
            };

            // The title adds one term per weekday, each giving the day name or ''. Every day
            // except Sunday adds a trailing ", ". With Monday and Friday checked the title is
            // "Days: Monday, Friday, ", and with only Sunday checked it is "Days: Sunday". The
            // last two arguments make the accordion depend on the Type field having the value held
            // in name.
            SchemaAcordion forField = new SchemaAccordionAttributeShowOnSelect($"accordionDaysOfWeek_{propertyName}", $"Days: {{{{($AutoField.this.{propertyName}[$parent.$index].SchedulingIntervals[$index].DaysOfWeek.Monday?'Monday, ':'') + ($AutoField.this.{propertyName}[$parent.$index].SchedulingIntervals[$index].DaysOfWeek.Tuesday?'Tuesday, ':'') + ($AutoField.this.{propertyName}[$parent.$index].SchedulingIntervals[$index].DaysOfWeek.Wednesday?'Wednesday, ':'') + ($AutoField.this.{propertyName}[$parent.$index].SchedulingIntervals[$index].DaysOfWeek.Thursday?'Thursday, ':'') + ($AutoField.this.{propertyName}[$parent.$index].SchedulingIntervals[$index].DaysOfWeek.Friday?'Friday, ':'') + ($AutoField.this.{propertyName}[$parent.$index].SchedulingIntervals[$index].DaysOfWeek.Saturday?'Saturday, ':'') + ($AutoField.this.{propertyName}[$parent.$index].SchedulingIntervals[$index].DaysOfWeek.Sunday?'Sunday':'')}}}}", "Type", name);
            // Unlike the other accordions in this file, this one is constructed directly. Its
            // fields therefore go straight into its schema list, and it is then placed in the
            // container's containers list.
            forField.schema.AddRange(schemaDaysOfWeek);

            tabs.containers.Add(forField);

            // The container goes after the Type select and before the Start and End fields that
            // the caller adds next.
            schema.Add(tabs);
        }

        /// <summary>
        /// An accordion that also carries an attr, set to AttributeShowOnSelect from the select
        /// field name and the value to match. Here it is used only for the days-of-week panel, with
        /// "Type" and the integer text of ScheduleType.MultipleDays.
        /// </summary>
        public class SchemaAccordionAttributeShowOnSelect : SchemaAcordion
        {
            public SchemaAccordionAttributeShowOnSelect(string property, string name, string select, string selectValue)
                : base(property, name)
            {
                // Sets attr from the select key and value. The rest of the accordion comes from
                // the base SchemaAcordion constructor.
                attr = new AttributeShowOnSelect(select, selectValue);
            }

            /// <summary>
            /// Declared as IAttribute, so any attribute type can be assigned after construction.
            /// </summary>
            public IAttribute attr { get; set; }
        }
        #endregion

        #region Thresholds

        /// <summary>
        /// Size filter shared by all four advanced tabs. FilterSizeMax and FilterSizeMin both use
        /// AttrShowRequiredMaxMinOnCheckbox keyed to FilterSizeEnabled, and both pass long.MaxValue
        /// and 0, so the two bounds are set the same way.
        /// </summary>
        private static List<ISchema> GetSizeFilter()
        {
            return new List<ISchema>()
            {
                new SchemaInput("FilterSizeEnabled", FieldType.checkbox, "Filter on size", "When checked, filter files by size"),
                new SchemaInputAttrMsgs("FilterSizeMax", FieldType.number, "Max size filter", "Set the maximum size filter in bytes; if it's less than the minimum, that range will be excluded", new AttrShowRequiredMaxMinOnCheckbox("FilterSizeEnabled", long.MaxValue, 0), new MessageRequired() { Required = "Max Size filter is Required" }),
                new SchemaInputAttrMsgs("FilterSizeMin", FieldType.number, "Min size filter", "Minimum size filter in bytes: if Max is less than Min, the range between them will be excluded", new AttrShowRequiredMaxMinOnCheckbox("FilterSizeEnabled", long.MaxValue, 0), new MessageRequired() { Required = "Min Size filter is Required" })
            };
        }
        #endregion

        #region Repeats

        /// <summary>
        /// Row schema for the Categories list. CategoryId carries Min 0 and Max int.MaxValue, while
        /// ApplicationId below carries Min 1. A category with ID 0 is therefore within its range,
        /// but an application with ID 0 is not.
        /// </summary>
        private static List<ISchema> RepeatCategoriesSchema()
        {
            List<ISchema> repeatCategories = new List<ISchema>()
                {
                    new SchemaInputAttrMsgs("CategoryId", FieldType.number, "CategoryId", "A unique Id for this Category, this number must be a positive integer", new AttributeRequiredMaxMin { Required = true, Max = int.MaxValue, Min = 0}, new MessageRequired(){Required = "Unique positive id (integer) for the Category" }),
                    new SchemaInputAttrMsgs("Name", FieldType.text, string.Empty, "Name of the Category", new AttributeRequired() { Required = true}, new MessageRequired() { Required = "Enter a unique name for the Category" }),
                    new SchemaInput("Description", FieldType.textarea, string.Empty, "Description about the Category"),
                };

            var containers = new SchemaContainers(ContainerType.accordion);
            // The accordion title joins the ID and name, so a category 5 named In is shown as "5:
            // In".
            containers.AddSchemaInContainer("accordionsCategory", "{{$AutoField.this.Categories[$index].CategoryId}}: {{$AutoField.this.Categories[$index].Name}}", repeatCategories);

            return new List<ISchema>() { containers };
        }

        /// <summary>
        /// Row schema for the Applications list: ApplicationId, Name and Description, all with
        /// labels. The local variable is named repeatCategories but holds the application fields.
        /// </summary>
        private static List<ISchema> RepeatApplicationsSchema()
        {
            List<ISchema> repeatCategories = new List<ISchema>()
                {
                    new SchemaInputAttrMsgs("ApplicationId", FieldType.number, "ApplicationId", "A unique Id, this number must be greater than 0 (zero)", new AttributeRequiredMaxMin { Required = true, Max = int.MaxValue, Min = 1}, new MessageRequired(){Required = "Unique positive id (integer) for the Application" }),
                    new SchemaInputAttrMsgs("Name", FieldType.text, "Name", "Name of the Application", new AttributeRequired() { Required = true}, new MessageRequired() { Required = "Enter a unique name for the Application" }),
                    new SchemaInput("Description", FieldType.textarea, "Description", "A brief, user-friendly description of the application."),
                };

            var containers = new SchemaContainers(ContainerType.accordion);
            // The title shows ApplicationId and Name, for example "2: Billing", read from the
            // current Applications row.
            containers.AddSchemaInContainer("accordionsApplication", "{{$AutoField.this.Applications[$index].ApplicationId}}: {{$AutoField.this.Applications[$index].Name}}", repeatCategories);

            return new List<ISchema>() { containers };
        }
        #endregion

        #region Settings

        /// <summary>
        /// General settings in the Settings tab: a required Environment name, the Debug checkbox
        /// and a CultureInfo select. The top-level tab title reads Debug, and CultureInfo keeps its
        /// CultureInfoList keys as text through (key).
        /// </summary>
        private static List<ISchema> GetSettings()
        {
            return new List<ISchema>()
            {
                new SchemaInputAttrMsgs("Environment", FieldType.text, "Environment", "The name of the Environment (Test/Prod/QA)", new AttributeRequired() { Required = true}, new MessageRequired() { Required = "Environment name is required" }),
                new SchemaCheckbox("Debug", "Debug", "When this option is enabled, the agent will write detailed debug information to the local log file. By default, this option is disabled"),
                new SchemaSelect("CultureInfo", "Culture Information", "Defines the culture information for displaying dates and times appropriately", "(key) as value for (key,value) in $AutoField.values.CultureInfoList"),
            };
        }

        /// <summary>
        /// Thresholds fields shared by all four location types. Two time spans are entered as text,
        /// two file counts depend on CountEvaluationEnabled, and three message prefixes follow. The
        /// counts pass int.MaxValue and 0 to their attribute.
        /// </summary>
        private static List<ISchema> GetThresholdsTab(bool useTimeEvaluationType)
        {
            List<ISchema> schema = new List<ISchema>()
            {
                new SchemaInput("WarningTimeSpan", FieldType.text, "Warning time span", "The maximum permitted duration before a Warning alert (days.hours:minutes:seconds e.g 7.12:30:59)"),
                new SchemaInput("ErrorTimeSpan", FieldType.text, "Error time span", "The maximum permitted duration before an Error alert (days.hours:minutes:seconds e.g 7.12:30:59)"),
                new SchemaInput("CountEvaluationEnabled", FieldType.checkbox, "Enable count evaluation", "When this option is checked, the number of files will be evaluated"),
                new SchemaInputAttrMsgs("WarningCount", FieldType.number, "Warning count", "The Warning threshold for the maximum number of allowed files", new AttrShowRequiredMaxMinOnCheckbox("CountEvaluationEnabled", int.MaxValue, 0), new MessageRequired(){ Required = "Warning count is Required"}),
                new SchemaInputAttrMsgs("ErrorCount", FieldType.number, "Error count", "The Error threshold for the maximum number of allowed files", new AttrShowRequiredMaxMinOnCheckbox("CountEvaluationEnabled", int.MaxValue, 0), new MessageRequired(){ Required = "Error count is Required"}),
                new SchemaInput("SuccessMessage", FieldType.text, "Success message", "Prefix the 'Log text' for the Resource when the monitoring evaluation is in the OK state"),
                new SchemaInput("WarningMessage", FieldType.text, "Warning message", "Prefix the 'Log text' for the Resource when the monitoring evaluation is in the Warning state"),
                new SchemaInput("ErrorMessage", FieldType.text, "Error message", "Prefix the 'Log text' for the Resource when the monitoring evaluation is in the Error state"),
            };

            // When useTimeEvaluationType is true, Insert(0, …) puts the TimeEvaluationType select
            // before WarningTimeSpan rather than appending it, so it leads the tab. Only the SMB
            // and NFS builders pass true.
            if (useTimeEvaluationType)
            {
                schema.Insert(0, new SchemaSelect("TimeEvaluationType", "Time evaluation type", "The type of time attribute used to assess the age of the file", "(key*1) as value for (key,value) in $AutoField.values.TimeEvaluationType"));
            }

            return schema;
        }

        /// <summary>
        /// Add CategoryId schema for SMB Paths
        /// </summary>
        /// <param name="schema">Schema to adjust</param>
        /// <param name="parentObjectName">IF in a schema-group, set the name carefully</param>
        private static void AddCategoryIdSchema(this List<ISchema> schema, string parentObjectName = null)
        {
            // Key prefix. It stays empty unless parentObjectName has non-whitespace text: null, ""
            // or "  " all give the plain key "CategoryId", while "Group" gives "Group.CategoryId".
            string objectName = string.Empty;

            if (!string.IsNullOrWhiteSpace(parentObjectName))
            {
                objectName = $"{parentObjectName}.";
            }

            // The CategoryId field has an empty help text and is marked required.
            schema.Add(new SchemaInputAttrMsgs($"{objectName}CategoryId", FieldType.number, $"Category ID", string.Empty, new AttributeRequired() { Required = true }, new MessageRequired() { Required = $"Category ID is required" }));
        }

        /// <summary>
        /// Add ApplicationId schema for SMB Paths
        /// </summary>
        /// <param name="schema">Schema to adjust</param>
        /// <param name="parentObjectName">IF in a schema-group, set the name carefully</param>
        private static void AddApplicationIdSchema(this List<ISchema> schema, string parentObjectName = null)
        {
            // Same prefix rule as AddCategoryIdSchema: a null or whitespace parentObjectName
            // leaves the key as "ApplicationId". None of the calls in this class pass a parent
            // name.
            string objectName = string.Empty;

            if (!string.IsNullOrWhiteSpace(parentObjectName))
            {
                // objectName is still empty at this point, so the result is just the parent name
                // followed by a dot; "Group" gives "Group.".
                objectName = $"{objectName}{parentObjectName}.";
            }

            // Required number field added to every location row by the four Repeat…Schema
            // builders. Its help text asks for the ID of an entry in the Applications list.
            schema.Add(new SchemaInputAttrMsgs($"{objectName}ApplicationId", FieldType.number, $"Application ID", "To effectively organize this configuration entry by Application Name in Monitor Views, kindly provide the ID of an existing Application entry. Your input is essential for streamlined management and clarity", new AttributeRequired() { Required = true }, new MessageRequired() { Required = $"Application Id is required" }));
        }
        #endregion

        #region AutoField-attributes
        /// <summary>
        /// Attribute that makes a field depend on two checkboxes at once. It is used by the SFTP
        /// Username field, which must be present for either password or private-key authentication.
        /// The three properties are written to the JSON as ngShow, ngRequired and ngFocus.
        /// </summary>
        public class AttributeShowRequiredOnCheckboxsOr : IAttribute
        {
            public AttributeShowRequiredOnCheckboxsOr(string checkbox1, string checkbox2)
            {
                NgFocus = string.Empty;
                // $data refers to the row being edited. With "UseUsernamePasswordEnabled" and
                // "UsePrivateKeyEnabled", the expression is "$data.UseUsernamePasswordEnabled ||
                // $data.UsePrivateKeyEnabled", which is true while either box is checked.
                NgShow = $"$data.{checkbox1} || $data.{checkbox2}";
                // NgRequired reuses the same expression, so the field is required exactly while it
                // is shown. If NgShow is reassigned later, NgRequired keeps the original text.
                NgRequired = NgShow;
            }

            /// <summary>
            /// Gets or sets the ng-show for the json file.
            /// </summary>
            [JsonProperty("ngShow")]
            public string NgShow { get; set; }

            /// <summary>
            /// Gets or sets the ng-required for the json file.
            /// </summary>
            [JsonProperty("ngRequired")]
            public string NgRequired { get; set; }

            /// <summary>
            /// Gets or sets the ng-focus for the json file.
            /// </summary>
            [JsonProperty("ngFocus")]
            public string NgFocus { get; set; }
        }
        #endregion AutoField-attributes
    }
}
