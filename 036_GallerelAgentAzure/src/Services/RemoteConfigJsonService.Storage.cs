/*
 * Builds, on every call, a fresh tree of UI schema objects for editing the storage-account part of
 * the monitoring settings, and returns it as a one-item list. The tree is built inside out: item
 * schemas first, then the accordions that wrap them, then the repeat lists that hold the
 * accordions. Blob containers, file shares and queues become tabs of one storage-account tab
 * container. That container sits in an accordion, and the accordion is the item template of the
 * "Storages" repeat. The method keeps no state between calls.
 */
using System.Collections.Generic;

using Gallerel.Agent.Azure.Settings;
using Gallerel.Agent.Azure.Settings.KeyVault;
using Gallerel.Agent.Azure.Settings.Storage;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;

namespace Gallerel.Agent.Azure.Services;

public partial class RemoteConfigJsonService : IRemoteConfigJsonService
{
    /// <summary>
    ///     Storage configuration tab, including Storage Account, File Shares, Queues, and Blob Containers
    /// </summary>
    private static List<ISchema> SettingsStorageConfigurationUI()
    {
        // Result list handed back to the caller. Only one entry is ever added, the "Storages"
        // repeat at the end, so the list always holds exactly one schema.
        List<ISchema> schema = [];

        // These are declared here, outside the braced blocks, so that a schema built in one block
        // can be embedded by a later one. The blocks must keep their order. The queue block adds
        // its tab to storageSchema, so it has to run after storageSchema is assigned. The final
        // accordion embeds storageSchema, so it comes after both. The compiler's
        // definite-assignment check catches any reordering that reads a variable before its block
        // assigns it.
        SchemaContainersWithTestId blobContainerSchema,
            blobContainersAccordion,
            fileShareSchema,
            fileShareAccordion,
            queueExcludeFilterAccordion,
            specificQueuesSchema,
            storageSchema,
            queueSchema,
            storageSchemaAccordion;

        // Blob Container Exclude Child Folders Schema
        {
            // The exclude-child-folder accordion is built first because the Path tab of the blob
            // container schema embeds it, through the "ExcludeChildFolders" repeat. After it, this
            // block adds four tabs to the blob container schema, in this order: Basic, Path,
            // Filter and Thresholds. It then wraps that tab container in the blob-containers
            // accordion. A tab container does not add a repeat scope, so fields on every tab bind
            // to the same blob container item.
            SchemaContainersWithTestId blobContainerExcludeChildFolders =
                new(ContainerType.accordion, "Gallerel.Agent.Azure-storage-excludechildfolders-accordion");

            // The header expression climbs one $parent for each enclosing repeat: exclude child
            // folders, blob containers, storages and subscriptions. The innermost index is plain
            // $index, and the subscription needs three $parent steps. Moving this accordion to a
            // different nesting depth means recounting the $parent chain, or the header shows
            // another item's folder name. The only field is a required Name, which uses the
            // default MessageRequired with no custom text.
            blobContainerExcludeChildFolders.AddSchemaInContainer(
                "accordion-excludechildfolder",
                @"<span><i class=""far fa-fw fa-folder-minus"" title=""Exclude child folder""></i></span> Folder: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$parent.$parent.$index].Storages[$parent.$parent.$index].BlobContainers[$parent.$index].ExcludeChildFolders[$index].Name}}",
                [
                    new SchemaInputAttrMsgsWithTestId(
                        "Name",
                        FieldType.Text,
                        "Name",
                        "Name of the folder to exclude",
                        new AttributeRequired { Required = true },
                        new MessageRequired(),
                        "Gallerel.Agent.Azure-storage-excludechildfolder-name")
                ]);

            // Blob Container schema (used inside Blob Containers tab)
            blobContainerSchema = new SchemaContainersWithTestId(
                ContainerType.Tabs,
                "Gallerel.Agent.Azure-storage-blobcontainer-tabs");

            // Blob Container Tab Basic
            blobContainerSchema.AddSchemaInContainer(

                // Tab1
                "tabAzureStorageBlobGeneral",
                @"<i class=""far fa-fw fa-gear""></i> Basic",
                [
                    new SchemaCheckboxOverrideWithTestId(
                        "Enabled",
                        "Enabled",
                        "When checked, this Azure storage Blob configuration will be monitored",
                        "Gallerel.Agent.Azure-storage-blobcontainer-enabled"),

                    new SchemaInputAttrMsgsWithTestId(
                        "DisplayName",
                        FieldType.Text,
                        "Display Name",
                        "A user-friendly name for this Blob monitoring configuration",
                        new AttributeRequired { Required = true },
                        new MessageRequired { Required = "Display Name is Required" },
                        "Gallerel.Agent.Azure-storage-blobcontainer-displayname"),

                    new SchemaInputAttrMsgsWithTestId(
                        "Description",
                        FieldType.Text,
                        "Description",
                        "User-friendly description for this configuration",
                        new AttributeRequired { Required = false },
                        new MessageRequired(),
                        "Gallerel.Agent.Azure-storage-blobcontainer-description")
                ]);

            // Blob Container Tab Path
            blobContainerSchema.AddSchemaInContainer(

                // Tab Path
                "tabAzureStorageBlobPath",
                @"<i class=""far fa-fw fa-folder""></i> Path",
                [
                    new SchemaInputAttrMsgsWithTestId(
                        "Name",
                        FieldType.Text,
                        "Blob Container Name",
                        "The name of the Blob Container",
                        new AttributeRequired { Required = true },
                        new MessageRequired { Required = "Blob Container Name is Required" },
                        "Gallerel.Agent.Azure-storage-blobcontainer-name"),

                    new SchemaInputAttrMsgsWithTestId(
                        "VirtualPath",
                        FieldType.Text,
                        "Virtual Path",
                        "The Blob folder to monitor. Provide a valid path for an existing folder to monitor its blobs (The path is case sensitive).",
                        new AttributeRequired { Required = false },
                        new MessageRequired(),
                        "Gallerel.Agent.Azure-storage-blobcontainer-virtualpath"),

                    new SchemaCheckboxOverrideWithTestId(
                        "IncludeChildFolders",
                        "Include child folders",
                        "When checked, sub folders will be included. Individual child folders can be further excluded in the 'Exclude child folders' list",
                        "Gallerel.Agent.Azure-storage-blobcontainer-includechildfolders"),

                    new SchemaRepeatWithTestId(
                        "ExcludeChildFolders",
                        "Exclude child folders",
                        "List of child folders to exclude. This option will only be honored if the 'Include child folders' option is checked",
                        [
                            blobContainerExcludeChildFolders // ISchema
                        ],
                        new ExcludeChildFolder(),
                        "Gallerel.Agent.Azure-storage-blobcontainer-repeat-excludechildfolders")
                ]);

            // Blob Container Tab Filter
            blobContainerSchema.AddSchemaInContainer(

                // Tab Filter
                "tabAzureStorageBlobFilter",
                @"<i class=""far fa-fw fa-filter""></i> Filter",
                [
                    // FilterSize (Checkbox)
                    new SchemaCheckboxOverrideWithTestId(
                        "FilterSizeEnabled",
                        "Filter on size",
                        "When checked, the provided size filter configuration will be honored",
                        "Gallerel.Agent.Azure-storage-blobcontainer-filtersizeenabled"),

                    // FilterSizeMax
                    new SchemaInputAttrMsgsWithTestId(
                        "FilterSizeMax",
                        FieldType.Number,
                        "Max Size filter",
                        "Max size filter in bytes, if Max < Min the range between the two will be excluded",
                        new AttributeShowRequiredOnCheckbox("FilterSizeEnabled"),
                        new MessageRequired { Required = "Max Size filter is Required" },
                        "Gallerel.Agent.Azure-storage-blobcontainer-filtersizemax"),

                    // FilterSizeMin
                    new SchemaInputAttrMsgsWithTestId(
                        "FilterSizeMin",
                        FieldType.Number,
                        "Min Size filter",
                        "Min size filter in bytes, if Max < Min the range between the two will be excluded",
                        new AttributeShowRequiredOnCheckbox("FilterSizeEnabled"),
                        new MessageRequired { Required = "Min Size filter is Required" },
                        "Gallerel.Agent.Azure-storage-blobcontainer-filtersizemin"),

                    // Filter RegEx (Checkbox)
                    new SchemaCheckboxOverrideWithTestId(
                        "FilterEnabled",
                        "Enabled",
                        "When checked, this RegEx is in use",
                        "Gallerel.Agent.Azure-storage-blobcontainer-filterenabled"),

                    // Filter RegEx
                    new SchemaInputAttrMsgsWithTestId(
                        "Filter",
                        FieldType.Text,
                        "Filter",
                        "RegEx format to only get certain blobs with matching names",
                        new AttributeRequired { Required = false },
                        new MessageRequired(),
                        "Gallerel.Agent.Azure-storage-blobcontainer-filter")
                ]);

            // Blob Container Tab Thresholds
            blobContainerSchema.AddSchemaInContainer(

                // Tab Thresholds
                "tabAzureStorageBlobThresholds",
                @"<i class=""far fa-fw fa-sliders""></i> Thresholds",
                [
                    // TimeEvaluationType
                    new SchemaSelect(
                        "TimeEvaluationType",
                        "Time evaluation type",
                        "The type of time property used to evaluate the age of the file",
                        "(key*1) as value for (key,value) in $AutoField.values.TimeEvaluationTypeList"),

                    // WarningTimeSpan
                    new SchemaInputAttrMsgsWithTestId(
                        "WarningTimeSpan",
                        FieldType.Text,
                        "Warning TimeSpan",
                        "The longest allowed time span before Warning alert (days.hours:minutes:seconds e.g 7.12:30:59). -1 means that the check is disabled",
                        new AttributeRequired { Required = true },
                        new MessageRequired { Required = "Warning TimeSpan is required" },
                        "Gallerel.Agent.Azure-storage-blobcontainer-warningtimespan"),

                    // ErrorTimeSpan
                    new SchemaInputAttrMsgsWithTestId(
                        "ErrorTimeSpan",
                        FieldType.Text,
                        "Error TimeSpan",
                        "The longest allowed time span before Error alert (days.hours:minutes:seconds e.g 7.12:30:59). -1 means that the check is disabled",
                        new AttributeRequired { Required = true },
                        new MessageRequired { Required = "Error TimeSpan is required" },
                        "Gallerel.Agent.Azure-storage-blobcontainer-errortimespan")
                ]);

            // Blob Containers Accordion (Repeat)
            blobContainersAccordion = new SchemaContainersWithTestId(
                ContainerType.accordion,
                "Gallerel.Agent.Azure-storage-blobcontainers-accordion");

            // Header for each blob container entry. It uses AngularJS-style markup: ng-show shows
            // the red ban icon only when the container's Enabled is false, and {{...}}
            // interpolates its DisplayName. Here two $parent steps reach the subscription index
            // and one reaches the storage index, one level shallower than the exclude-folder
            // header. The Thresholds tab above uses ng-options syntax where key*1 turns each key
            // of TimeEvaluationTypeList into a number before it is bound. The time spans are
            // written as days.hours:minutes:seconds, so 7.12:30:59 means 7 days, 12 hours, 30
            // minutes and 59 seconds.
            blobContainersAccordion
                .AddSchemaInContainer(
                    "accordion-blobcontainer",
                    @"<span ng-show=""!$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$parent.$index].Storages[$parent.$index].BlobContainers[$index].Enabled""><i class=""far fa-fw fa-ban text-danger"" title=""Disabled""></i></span> Blob Container: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$parent.$index].Storages[$parent.$index].BlobContainers[$index].DisplayName}}",
                    [blobContainerSchema]); // ISchema
        }

        // FileShare schema
        {
            // File share tabs, in this order: General, Path, Filter and Thresholds. They mirror
            // the blob tabs with a few differences. Description is a TextArea. Folder is required,
            // and "/" selects the root. MaxDepth is optional but limited to the range -1 to 1000,
            // where the help text gives -1 as unlimited. Instead of a repeat of excluded child
            // folders there is a single ExcludeFolderPattern regex. For the size filter, the help
            // text says that Max below Min excludes the range between them: with Min 1000 and Max
            // 500, sizes between 500 and 1000 are excluded.
            fileShareSchema = new SchemaContainersWithTestId(
                ContainerType.Tabs,
                "Gallerel.Agent.Azure-storage-fileshare-tabs");

            // FileShare - Tab General
            fileShareSchema.AddSchemaInContainer(

                // Tab1
                "tabStorageFileGeneral",
                @"<i class=""far fa-fw fa-gear""></i> General",
                [
                    new SchemaCheckboxOverrideWithTestId(
                        "Enabled",
                        "Enabled",
                        "When checked, this Azure Storage file monitoring configuration will be monitored",
                        "Gallerel.Agent.Azure-storage-fileshare-enabled"),

                    new SchemaInputAttrMsgsWithTestId(
                        "DisplayName",
                        FieldType.Text,
                        "Display Name",
                        "A user-friendly name for this Azure Storage file monitoring configuration",
                        new AttributeRequired { Required = true },
                        new MessageRequired { Required = "Display Name is Required" },
                        "Gallerel.Agent.Azure-storage-fileshare-displayname"),

                    new SchemaInputAttrMsgsWithTestId(
                        "Description",
                        FieldType.TextArea,
                        "Description",
                        "User-friendly description for this configuration",
                        new AttributeRequired { Required = false },
                        new MessageRequired(),
                        "Gallerel.Agent.Azure-storage-fileshare-description")
                ]);

            // FileShare - Tab Path
            fileShareSchema.AddSchemaInContainer(

                // Tab Path
                "tabStorageFilePath",
                @"<i class=""far fa-fw fa-folder""></i> Path",
                [
                    new SchemaInputAttrMsgsWithTestId(
                        "Name",
                        FieldType.Text,
                        "File Share Name",
                        "The name of the Azure Storage File Share",
                        new AttributeRequired { Required = true },
                        new MessageRequired { Required = "File Share Name is Required" },
                        "Gallerel.Agent.Azure-storage-fileshare-name"),

                    new SchemaInputAttrMsgsWithTestId(
                        "Folder",
                        FieldType.Text,
                        "Folder",
                        "The folder to monitor. Provide a valid path for an existing folder to monitor. Use a forward slash (/) to monitor the root folder",
                        new AttributeRequired { Required = true },
                        new MessageRequired { Required = "Folder is Required" },
                        "Gallerel.Agent.Azure-storage-fileshare-folder"),

                    new SchemaCheckboxOverrideWithTestId(
                        "IncludeChildFolders",
                        "Include subdirectories",
                        "When checked, files in all subdirectories (recursively) are included",
                        "Gallerel.Agent.Azure-storage-fileshare-includechildfolders"),

                    new SchemaInputAttrMsgsWithTestId(
                        "MaxDepth",
                        FieldType.Number,
                        "Maximum directory depth",
                        "Maximum directory depth to traverse when including subdirectories (-1 means unlimited)",
                        new AttributeRequiredMaxMin
                        {
                            Required = false,
                            Min = -1,
                            Max = 1000
                        },
                        new MessageRequired(),
                        "Gallerel.Agent.Azure-storage-fileshare-maxdepth")
                ]);

            // FileShare - Tab Filter
            fileShareSchema.AddSchemaInContainer(

                // Tab Filter
                "tabStorageFileFilter",
                @"<i class=""far fa-fw fa-filter""></i> Filter",
                [
                    new SchemaCheckboxOverrideWithTestId(
                        "FilterEnabled",
                        "Enabled",
                        "When checked, this RegEx is in use",
                        "Gallerel.Agent.Azure-storage-fileshare-filterenabled"),

                    new SchemaInputAttrMsgsWithTestId(
                        "Filter",
                        FieldType.Text,
                        "Filter",
                        "RegEx format to only get a specific type of files, for example: \\.txt$",
                        new AttributeRequired { Required = false },
                        new MessageRequired(),
                        "Gallerel.Agent.Azure-storage-fileshare-filter"),

                    new SchemaInputAttrMsgsWithTestId(
                        "ExcludeFolderPattern",
                        FieldType.Text,
                        "Exclude folder pattern (regex)",
                        "Regex pattern to exclude folders when traversing child folders",
                        new AttributeRequired { Required = false },
                        new MessageRequired(),
                        "Gallerel.Agent.Azure-storage-fileshare-excludefolderpattern"),

                    // FilterSize (Checkbox)
                    new SchemaCheckboxOverrideWithTestId(
                        "FilterSizeEnabled",
                        "Filter on size",
                        "When checked, the provided size filter configuration will be honored",
                        "Gallerel.Agent.Azure-storage-fileshare-filtersizeenabled"),

                    // FilterSizeMax
                    new SchemaInputAttrMsgsWithTestId(
                        "FilterSizeMax",
                        FieldType.Number,
                        "Max Size filter",
                        "Max size filter in bytes, if Max < Min the range between the two will be excluded",
                        new AttributeShowRequiredOnCheckbox("FilterSizeEnabled"),
                        new MessageRequired { Required = "Max Size filter is Required" },
                        "Gallerel.Agent.Azure-storage-fileshare-filtersizemax"),

                    // FilterSizeMin
                    new SchemaInputAttrMsgsWithTestId(
                        "FilterSizeMin",
                        FieldType.Number,
                        "Min Size filter",
                        "Min size filter in bytes, if Max < Min the range between the two will be excluded",
                        new AttributeShowRequiredOnCheckbox("FilterSizeEnabled"),
                        new MessageRequired { Required = "Min Size filter is Required" },
                        "Gallerel.Agent.Azure-storage-fileshare-filtersizemin")
                ]);

            // FileShare - Tab Thresholds
            fileShareSchema.AddSchemaInContainer(

                // Tab Thresholds
                "tabStorageFileThresholds",
                @"<i class=""far fa-fw fa-square-sliders""></i> Thresholds",
                [
                    // TimeEvaluationType
                    new SchemaSelect(
                        "TimeEvaluationType",
                        "Time evaluation type",
                        "The type of time property used to evaluate the age of the file",
                        "(key*1) as value for (key,value) in $AutoField.values.TimeEvaluationTypeList"),

                    // WarningTimeSpan
                    new SchemaInputAttrMsgsWithTestId(
                        "WarningTimeSpan",
                        FieldType.Text,
                        "Warning TimeSpan",
                        "The longest allowed time span before Warning alert (days.hours:minutes:seconds e.g 7.12:30:59). -1 means that the check is disabled",
                        new AttributeRequired { Required = true },
                        new MessageRequired { Required = "Warning TimeSpan is required" },
                        "Gallerel.Agent.Azure-storage-fileshare-warningtimespan"),

                    // ErrorTimeSpan
                    new SchemaInputAttrMsgsWithTestId(
                        "ErrorTimeSpan",
                        FieldType.Text,
                        "Error TimeSpan",
                        "The longest allowed time span before Error alert (days.hours:minutes:seconds e.g 7.12:30:59). -1 means that the check is disabled",
                        new AttributeRequired { Required = true },
                        new MessageRequired { Required = "Error TimeSpan is required" },
                        "Gallerel.Agent.Azure-storage-fileshare-errortimespan")
                ]);

            // FileShare Accordion
            fileShareAccordion = new SchemaContainersWithTestId(
                ContainerType.accordion,
                "Gallerel.Agent.Azure-storage-fileshares-accordion");

            // File share accordion header. It uses the same ng-show disabled icon and DisplayName
            // interpolation as the blob container header, with the same $parent depth, but indexes
            // FileShares. The "FileShares" repeat on the storage tabs embeds this accordion, so it
            // must be assigned before the storage block runs.
            fileShareAccordion.AddSchemaInContainer(
                "accordion-fileshare",
                @"<span ng-show=""!$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$parent.$index].Storages[$parent.$index].FileShares[$index].Enabled""><i class=""far fa-fw fa-ban text-danger"" title=""Disabled""></i></span> File Share: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$parent.$index].Storages[$parent.$index].FileShares[$index].DisplayName}}",
                [fileShareSchema]);
        }

        // Queue schemas
        {
            // Queue exclusion schema
            queueExcludeFilterAccordion = new SchemaContainersWithTestId(
                ContainerType.accordion,
                "Gallerel.Agent.Azure-storage-queue-excludefilters-accordion");

            // Header for each queue exclude filter. It shows the filter's regex text and, unlike
            // the blob and file share headers, has no disabled icon. The path goes through
            // Queue.ExcludeFilters because these items live under the storage item's Queue object.
            // It still uses the same $parent depth as blob containers, because the Queues tab
            // container adds no repeat scope. Each entry has an Enabled checkbox and a required
            // Filter regex.
            queueExcludeFilterAccordion
                .AddSchemaInContainer(
                    "accordion-queueexcludefilter",
                    "Filter: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$parent.$index].Storages[$parent.$index].Queue.ExcludeFilters[$index].Filter}}",
                    [
                        new SchemaCheckboxOverrideWithTestId(
                            "Enabled",
                            "Enabled",
                            "When checked, this RegEx is in use",
                            "Gallerel.Agent.Azure-storage-queueexcludefilter-enabled"),

                        new SchemaInputAttrMsgsWithTestId(
                            "Filter",
                            FieldType.Text,
                            "Filter expression",
                            "RegEx filter used to match queue names",
                            new AttributeRequired { Required = true },
                            new MessageRequired { Required = "RegEx filter is required" },
                            "Gallerel.Agent.Azure-storage-queueexcludefilter-filter")
                    ]);

            // Specific filter queue settings schema
            specificQueuesSchema = new SchemaContainersWithTestId(
                ContainerType.accordion,
                "Gallerel.Agent.Azure-storage-specificqueues-accordion");

            // Accordion for per-queue settings, embedded by the "Queue.SpecificQueues" repeat on
            // the Queues Thresholds tab. Each entry holds its own Warning and Error message counts
            // and time spans, which repeat the storage-wide queue thresholds but for one named
            // queue. All four threshold fields and Name are required. Per the help text, -1 in any
            // of them disables that check, and counts are otherwise 0 or more.
            specificQueuesSchema
                .AddSchemaInContainer(
                    "accordion-specificqueue",
                    "Queue: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$parent.$index].Storages[$parent.$index].Queue.SpecificQueues[$index].Name}}",
                    [
                        new SchemaCheckboxOverrideWithTestId(
                            "Enabled",
                            "Enabled",
                            "When checked, this specific configuration is in use, otherwise, it is not",
                            "Gallerel.Agent.Azure-storage-specificqueue-enabled"),

                        new SchemaInputAttrMsgsWithTestId(
                            "Name",
                            FieldType.Text,
                            "Queue name",
                            "The name of the Storage Queue",
                            new AttributeRequired { Required = true },
                            new MessageRequired { Required = "Configuration name for Azure Storage Queue is required" },
                            "Gallerel.Agent.Azure-storage-specificqueue-name"),

                        new SchemaInputAttrMsgsWithTestId(
                            "Description",
                            FieldType.TextArea,
                            "Description",
                            "User-friendly short description for Azure Storage Queue configuration",
                            new AttributeRequired { Required = false },
                            new MessageRequired(),
                            "Gallerel.Agent.Azure-storage-specificqueue-description"),

                        new SchemaInputAttrMsgsWithTestId(
                            "WarningLimit",
                            FieldType.Number,
                            "Warning Count",
                            "Set the threshold for the maximum number of messages (>=0). -1 means that the check is disabled",
                            new AttributeRequired { Required = true },
                            new MessageRequired { Required = "Warning Count is required." },
                            "Gallerel.Agent.Azure-storage-specificqueue-warninglimit"),

                        new SchemaInputAttrMsgsWithTestId(
                            "ErrorLimit",
                            FieldType.Number,
                            "Error Count",
                            "Set the threshold for the maximum number of messages (>=0). -1 means that the check is disabled",
                            new AttributeRequired { Required = true },
                            new MessageRequired { Required = "Error Count is required." },
                            "Gallerel.Agent.Azure-storage-specificqueue-errorlimit"),

                        new SchemaInputAttrMsgsWithTestId(
                            "WarningTimeSpan",
                            FieldType.Text,
                            "Warning TimeSpan",
                            "The longest allowed timespan for first message on queue (days.hours:minutes:seconds e.g 7.12:30:59). -1 means that the check is disabled",
                            new AttributeRequired { Required = true },
                            new MessageRequired { Required = "Warning TimeSpan is required" },
                            "Gallerel.Agent.Azure-storage-specificqueue-warningtimespan"),

                        new SchemaInputAttrMsgsWithTestId(
                            "ErrorTimeSpan",
                            FieldType.Text,
                            "Error TimeSpan",
                            "The longest allowed timespan for first message on queue (days.hours:minutes:seconds e.g 7.12:30:59). -1 means that the check is disabled",
                            new AttributeRequired { Required = true },
                            new MessageRequired { Required = "Error TimeSpan is required" },
                            "Gallerel.Agent.Azure-storage-specificqueue-errortimespan")
                    ]);
        }

        // Storage schemas
        {
            // Tab with Tabs

            storageSchema = new SchemaContainersWithTestId(
                ContainerType.Tabs,
                "Gallerel.Agent.Azure-storage-account-tabs");

            // Storage Tab General
            storageSchema.AddSchemaInContainer(

                // Tab1
                "tabStorageGeneral",
                @"<i class=""far fa-fw fa-archive""></i> Storage",
                [
                    new SchemaCheckboxOverrideWithTestId(
                        "Enabled",
                        "Enabled",
                        "When checked, this Azure Storage monitoring configuration will be monitored",
                        "Gallerel.Agent.Azure-storage-enabled"),

                    new SchemaInputAttrMsgsWithTestId(
                        "Name",
                        FieldType.Text,
                        "Name",
                        "The user-friendly name of this Azure Storage monitoring configuration (Application Name)",
                        new AttributeRequired { Required = true },
                        new MessageRequired { Required = "Storage Name is Required" },
                        "Gallerel.Agent.Azure-storage-name"),

                    new SchemaInputAttrMsgsWithTestId(
                        "Description",
                        FieldType.TextArea,
                        "Description",
                        "User-friendly description for this Azure Storage monitoring configuration",
                        new AttributeRequired { Required = false },
                        new MessageRequired(),
                        "Gallerel.Agent.Azure-storage-description"),

                    new SchemaInputAttrMsgsWithTestId(
                        "ConnectionString",
                        FieldType.Password,
                        "Connection string",
                        "Connection string for Azure Storage Account to use for this monitoring configuration",
                        new AttributeRequired { Required = true },
                        new MessageRequired { Required = "Connection string is Required" },
                        "Gallerel.Agent.Azure-storage-connectionstring")
                ]);

            // Storage FileShare config
            storageSchema.AddSchemaInContainer(
                "tabFileShares",
                @"<i class=""far fa-fw fa-folders""></i> File Shares",
                [
                    new SchemaRepeatWithTestId(
                        "FileShares",
                        "File Share configurations",
                        "Monitoring options for files",
                        [fileShareAccordion],
                        new FileShareSettings(),
                        "Gallerel.Agent.Azure-storage-repeat-fileshares")
                ]);

            // Blob Containers config
            storageSchema.AddSchemaInContainer(
                "tabBlobContainers",
                @"<i class=""far fa-fw fa-boxes""></i> Blob Containers",
                [
                    new SchemaRepeatWithTestId(
                        "BlobContainers",
                        "Blob Container",
                        "Monitoring options for Blobs",
                        [blobContainersAccordion],
                        new BlobContainerSettings(),
                        "Gallerel.Agent.Azure-storage-repeat-blobcontainers")
                ]);
        }

        // Queue UI in Tabs
        {
            // Tab with Tabs
            queueSchema = new SchemaContainersWithTestId(
                ContainerType.Tabs,
                "Gallerel.Agent.Azure-storage-queue-subtabs");

            // General config
            queueSchema.AddSchemaInContainer(

                // Tab1
                "tabStorageQueueConfig",
                @"<i class=""far fa-fw fa-gear""></i> Basic",
                [
                    new SchemaCheckboxOverrideWithTestId(
                        "Queue.Enabled",
                        "Enabled",
                        "When checked, the Azure Storage Queues will be monitored",
                        "Gallerel.Agent.Azure-storage-queue-enabled"),

                    new SchemaInputAttrMsgsWithTestId(
                        "Queue.Description",
                        FieldType.TextArea,
                        "Description",
                        "User-friendly short description for Azure Storage Queue configuration",
                        new AttributeRequired { Required = false },
                        new MessageRequired(),
                        "Gallerel.Agent.Azure-storage-queue-description"),

                    new SchemaRepeatWithTestId(
                        "Queue.ExcludeFilters",
                        "Queue exclusions filter",
                        "Whether the agent should exclude all queues that have a matching name with RegEx",
                        [queueExcludeFilterAccordion],
                        new QueueExcludeFilter(),
                        "Gallerel.Agent.Azure-storage-queue-repeat-excludefilters")
                ]);

            // Tab with thresholds
            queueSchema.AddSchemaInContainer(
                "tabStorageQueueThresholds",
                @"<i class=""far fa-fw fa-sliders""></i> Thresholds",
                [
                    // WarningLimit
                    new SchemaInputAttrMsgsWithTestId(
                        "Queue.WarningLimit",
                        FieldType.Number,
                        "Warning Count",
                        "Set the threshold for the maximum number of messages (>=0). -1 means that the check is disabled",
                        new AttributeRequired { Required = true },
                        new MessageRequired { Required = "Warning Count is required." },
                        "Gallerel.Agent.Azure-storage-queue-warninglimit"),

                    // ErrorLimit
                    new SchemaInputAttrMsgsWithTestId(
                        "Queue.ErrorLimit",
                        FieldType.Number,
                        "Error Count",
                        "Set the threshold for the maximum number of messages (>=0). -1 means that the check is disabled",
                        new AttributeRequired { Required = true },
                        new MessageRequired { Required = "Error Count is required." },
                        "Gallerel.Agent.Azure-storage-queue-errorlimit"),

                    // WarningTimeSpan
                    new SchemaInputAttrMsgsWithTestId(
                        "Queue.WarningTimeSpan",
                        FieldType.Text,
                        "Warning TimeSpan",
                        "The longest allowed timespan for first message on queue (days.hours:minutes:seconds e.g 7.12:30:59). -1 means that the check is disabled",
                        new AttributeRequired { Required = true },
                        new MessageRequired { Required = "Warning TimeSpan is required" },
                        "Gallerel.Agent.Azure-storage-queue-warningtimespan"),

                    // ErrorTimeSpan
                    new SchemaInputAttrMsgsWithTestId(
                        "Queue.ErrorTimeSpan",
                        FieldType.Text,
                        "Error TimeSpan",
                        "The longest allowed timespan for first message on queue (days.hours:minutes:seconds e.g 7.12:30:59). -1 means that the check is disabled",
                        new AttributeRequired { Required = true },
                        new MessageRequired { Required = "Error TimeSpan is required" },
                        "Gallerel.Agent.Azure-storage-queue-errortimespan"),

                    // SpecificQueues
                    new SchemaRepeatWithTestId(
                        "Queue.SpecificQueues",
                        "Specific queue settings",
                        string.Empty,
                        [specificQueuesSchema],
                        new SpecificQueueSettings(),
                        "Gallerel.Agent.Azure-storage-repeat-specificqueues")
                ]);

            // Queue Tab
            storageSchema.AddSchemaInContainer(
                "tabQueues",
                @"<i class=""far fa-fw fa-list""></i> Queues",
                [
                    queueSchema // ISchemaContainer
                ]);
        }

        // Individual Storage Account Accordion
        {
            // Wraps storageSchema in the per-account accordion. By this point storageSchema has
            // four tabs in this order: Storage (Enabled, Name, Description and a Password-type
            // connection string), File Shares, Blob Containers, and Queues, which the queue block
            // appended last. The header uses a single $parent to reach the subscription index,
            // because only the subscription repeat encloses the Storages repeat.
            storageSchemaAccordion = new SchemaContainersWithTestId(
                ContainerType.accordion,
                "Gallerel.Agent.Azure-storage-accordion");

            // Add to individual Storage Account Accordion
            storageSchemaAccordion.AddSchemaInContainer(
                "accordion-storageaccount",
                @"<span><i class=""far fa-fw fa-database"" title=""Storage Account""></i></span> Storage account: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].Storages[$index].Name}}",
                [
                    storageSchema // ISchemaContainer
                ]);
        }

        // Storage Account Accordion Container
        schema.Add(
            new SchemaRepeatWithTestId(
                "Storages",
                "Storage account configurations",
                "List of Azure Storage Account monitoring configurations",
                [
                    storageSchemaAccordion // ISchemaContainer
                ],
                new StorageAccountConfiguration { Enabled = true },
                "Gallerel.Agent.Azure-repeat-storageaccounts")
        );

        // The returned list holds the single "Storages" repeat. New storage accounts start from
        // StorageAccountConfiguration with Enabled = true. Other repeats in the tree start from a
        // default-constructed item of their settings type. Because every call builds new objects,
        // callers can change the returned tree without affecting later calls.
        return schema;
    }
}
