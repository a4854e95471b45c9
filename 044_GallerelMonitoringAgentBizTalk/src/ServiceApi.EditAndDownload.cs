/*
 * Serves the agent's instance actions: it builds threshold edit forms, packages instance messages
 * for download, removes a blocking message, suppresses or unsuppresses instances with a comment,
 * and returns the expanded details of one suspended instance. Every public method returns an
 * ApiCollection, and failures are turned into error responses instead of being thrown. Threshold
 * data comes from the JSON settings file, which is read again on each edit request. Message
 * content is read through BizTalkOperations on the server and database named in the configured
 * connection string. The write actions go through MessageBoxHelper or InstanceHelper, each handed
 * a local copy of the settings reference.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.BizTalk.Operations;
using Newtonsoft.Json;
using System.Data.SqlClient;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Models;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.File;

using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

using Microsoft.BizTalk.ExplorerOM;
using Gallerel.MonitoringAgent.BizTalk.Models.Actions;
using Gallerel.Libraries.Common.MIME;
using Gallerel.MonitoringAgent.BizTalk.Models.Database;
using Gallerel.MonitoringAgent.BizTalk.Models.Data;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings.Base;

namespace Gallerel.MonitoringAgent.BizTalk
{
    public partial class ServiceApi : ServiceApiBase, Contracts.IBizTalkContract
    {
        /// <summary>
        /// Picks a form by checking, in this order, the suspended category names, then the "Health
        /// Check" category, then the active, scheduled, retrying, ready-to-run and dehydrated
        /// resource names. The first match returns its data and template. Anything else gets a
        /// bad-request response, and any exception gets a 500 that carries the logged failure text.
        /// </summary>
        public ApiCollection Edit(string resourceName, string categoryName, string applicationName, string userIdentity)
        {
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            try
            {
                // The application is looked up before any branch runs, so an unknown application
                // fails into the catch even for categories that never use btsApplication.
                var btsApplication = GetBizTalkApplication(applicationName);
                var collection = new Collection
                {
                    Items = new List<Item>()
                };

                // Is it Suspended
                if (categoryName.Equals("Suspended instance(s) (not resumable)") ||
                    categoryName.Equals("Suspended instance(s) (resumable)") ||
                    categoryName.Equals("Suspended instance(s) (resumable) - Send Port") ||
                    categoryName.Equals("Suspended instance(s) (not resumable) - Send Port") ||
                    categoryName.Equals("Suspended instance(s) (resumable) - Receive Port") ||
                    categoryName.Equals("Suspended instance(s) (not resumable) - Receive Port") ||
                    categoryName.Equals("Suspended instance(s) (resumable) - Orchestration"))
                {
                    // The settings are read from the file on every call, so the form always shows
                    // the values currently saved on disk.
                    var settings = ReadFromSettingsFileJson<SettingsModel>();
                    var portName = string.Empty;
                    var portType = SuspendedInstansesPortType.Receive;
                    // This stays null for the two plain suspended categories, because only the
                    // port and orchestration categories name a service.
                    SpecificSuspendedInstancesByServiceThreshold currentSettingsByService = null;
                    // Finds the first per-application override. When there is none, the
                    // null-conditional lookups below also leave currentSettingsByService null.
                    var specificSuspendedInstancesThreshold = settings.SuspendedInstancesThreshold.SpecificSuspendedInstancesThreshold.FirstOrDefault(s => s.ApplicationName.Compare(applicationName, true));

                    // Only the five categories that end in a port or orchestration suffix carry a
                    // service name inside resourceName.
                    if (
                        !categoryName.Equals("Suspended instance(s) (not resumable)") &&
                        !categoryName.Equals("Suspended instance(s) (resumable)"))
                    {
                        if (categoryName.Equals("Suspended instance(s) (resumable) - Send Port"))
                        {
                            // Strips the category label and a three-character separator from the
                            // end of the resource name. For "OrderIn - Suspended instance(s)
                            // (resumable)" the length is 43, the label is 33 and the separator is
                            // 3, which leaves 43 - 33 - 3 = 7 characters, "OrderIn". A shorter
                            // resource name makes Substring throw, and the catch turns that into a
                            // 500.
                            portName = resourceName.Substring(0, resourceName.Length - "Suspended instance(s) (resumable)".Length - 3);
                            // Hantera namn med mellanslag
                            portType = SuspendedInstansesPortType.Send;
                            // SingleOrDefault throws if two entries share the same port type and
                            // name. That also lands in the catch as a 500.
                            currentSettingsByService = specificSuspendedInstancesThreshold?.SpecificServicesThreshold.SingleOrDefault(s => s.PortType == SuspendedInstansesPortType.Send && s.PortName == portName);
                        }
                        else if (categoryName.Equals("Suspended instance(s) (not resumable) - Send Port"))
                        {
                            portName = resourceName.Substring(0, resourceName.Length - "Suspended instance(s) (not resumable)".Length - 3);
                            // Hantera namn med mellanslag
                            portType = SuspendedInstansesPortType.Send;
                            currentSettingsByService = specificSuspendedInstancesThreshold?.SpecificServicesThreshold.SingleOrDefault(s => s.PortType == SuspendedInstansesPortType.Send && s.PortName == portName);
                        }
                        else if (categoryName.Equals("Suspended instance(s) (resumable) - Receive Port"))
                        {
                            // Receive ports keep the portType default set above, so only Send and
                            // Orchestration assign it explicitly.
                            portName = resourceName.Substring(0, resourceName.Length - "Suspended instance(s) (resumable)".Length - 3);
                            // Hantera namn med mellanslag
                            currentSettingsByService = specificSuspendedInstancesThreshold?.SpecificServicesThreshold.SingleOrDefault(s => s.PortType == SuspendedInstansesPortType.Receive && s.PortName == portName);
                        }
                        else if (categoryName.Equals("Suspended instance(s) (not resumable) - Receive Port"))
                        {
                            portName = resourceName.Substring(0, resourceName.Length - "Suspended instance(s) (not resumable)".Length - 3);
                            // Hantera namn med mellanslag
                            currentSettingsByService = specificSuspendedInstancesThreshold?.SpecificServicesThreshold.SingleOrDefault(s => s.PortType == SuspendedInstansesPortType.Receive && s.PortName == portName);
                        }
                        else if (categoryName.Equals("Suspended instance(s) (resumable) - Orchestration"))
                        {
                            // Hantera namn med mellanslag
                            portName = resourceName.Substring(0, resourceName.Length - "Suspended instance(s) (resumable)".Length - 3);
                            // The orchestration category only exists in a resumable form, so only
                            // the resumable label length is subtracted here.
                            portType = SuspendedInstansesPortType.Orchestration;
                            currentSettingsByService = specificSuspendedInstancesThreshold?.SpecificServicesThreshold.SingleOrDefault(s => s.PortType == SuspendedInstansesPortType.Orchestration && s.PortName == portName);
                        }
                    }

                    // Set when the form shows defaults that are not yet in the settings. It
                    // reaches the client as IsNew, and nothing in this method writes these
                    // defaults back to the file.
                    var addedApplication = false;

                    if (specificSuspendedInstancesThreshold == null)
                    {
                        // A missing application override is seeded with the global suspended
                        // thresholds and an empty description.
                        specificSuspendedInstancesThreshold = new SpecificSuspendedInstancesThreshold
                        {
                            ApplicationName = applicationName,
                            WarningThreshold = settings.SuspendedInstancesThreshold.WarningThreshold,
                            ErrorThreshold = settings.SuspendedInstancesThreshold.ErrorThreshold,
                            WarningTimeSpan = settings.SuspendedInstancesThreshold.WarningTimeSpan,
                            ErrorTimeSpan = settings.SuspendedInstancesThreshold.ErrorTimeSpan,
                            Description = string.Empty,
                            SpecificServicesThreshold = new List<SpecificSuspendedInstancesByServiceThreshold>(),
                            UseGlobalThresholds = settings.SuspendedInstancesByService
                        };

                        addedApplication = true;
                    }

                    // When per-service thresholds are enabled, this guarantees
                    // currentSettingsByService is non-null. The Settings block below dereferences
                    // it only under that same flag, so the plain categories with by-service off
                    // never touch the null.
                    if (settings.SuspendedInstancesByService && currentSettingsByService == null)
                    {
                        currentSettingsByService = new SpecificSuspendedInstancesByServiceThreshold
                        {
                            PortName = portName,
                            PortType = portType,
                            WarningThreshold = settings.SuspendedInstancesThreshold.WarningThreshold,
                            ErrorThreshold = settings.SuspendedInstancesThreshold.ErrorThreshold,
                            WarningTimeSpan = settings.SuspendedInstancesThreshold.WarningTimeSpan,
                            ErrorTimeSpan = settings.SuspendedInstancesThreshold.ErrorTimeSpan
                        };

                        addedApplication = true;
                    }

                    // Under by-service mode the four threshold values come from the service entry.
                    // The description always comes from the application entry.
                    collection.Items.Add(new Item
                    {
                        Data = new
                        {
                            GroupName = _sourceManager.Connector.GetGroupInformation().FullName,
                            ResourceName = resourceName,
                            CategoryName = categoryName,
                            Application = applicationName,
                            Environment = settings.Environment,
                            PortName = portName,
                            PortType = portType.ToString(),
                            Settings = new
                            {
                                Description = specificSuspendedInstancesThreshold.Description,
                                WarningThreshold = settings.SuspendedInstancesByService ? currentSettingsByService.WarningThreshold : specificSuspendedInstancesThreshold.WarningThreshold,
                                ErrorThreshold = settings.SuspendedInstancesByService ? currentSettingsByService.ErrorThreshold : specificSuspendedInstancesThreshold.ErrorThreshold,
                                WarningTimeSpan = settings.SuspendedInstancesByService ? currentSettingsByService.WarningTimeSpan : specificSuspendedInstancesThreshold.WarningTimeSpan,
                                ErrorTimeSpan = settings.SuspendedInstancesByService ? currentSettingsByService.ErrorTimeSpan : specificSuspendedInstancesThreshold.ErrorTimeSpan
                            },
                            IsNew = addedApplication,
                            ByServiceName = settings.SuspendedInstancesByService,
                            ByServiceNameDisabled = " disabled=\"disabled\""
                        }
                    });

                    // The shared script template is sent together with the edit form template.
                    collection.Template = GetTemplates(new List<string>
                    {
                        "_CommonScripts",
                        "SuspendedInstancesEdit"
                    });

                    return OkCollection(collection);
                }

                // Health Check forms are built by Edit_HealthCheckCategory, which receives the
                // same collection to fill.
                if (categoryName.Compare("Health Check"))
                {
                    return Edit_HealthCheckCategory(resourceName, applicationName, collection);
                }


                // From here on the branch is chosen by resourceName, not by categoryName.
                if (resourceName.Compare("Active instance(s)"))
                {
                    var settings = ReadFromSettingsFileJson<SettingsModel>();
                    // Unlike the suspended lookup, this uses SingleOrDefault. Two active-instance
                    // entries for one application make it throw, which ends in a 500.
                    var specificInstancesThreshold = settings.ActiveInstancesThreshold.SpecificActiveInstancesThreshold.SingleOrDefault(s => s.ApplicationName.Compare(applicationName));
                    var addedApplication = false;

                    if (specificInstancesThreshold == null)
                    {
                        // An application with no override gets the global active thresholds, and
                        // the form flags it as new.
                        specificInstancesThreshold = new SpecificInstancesThreshold
                        {
                            ApplicationName = applicationName,
                            WarningThreshold = settings.ActiveInstancesThreshold.WarningThreshold,
                            ErrorThreshold = settings.ActiveInstancesThreshold.ErrorThreshold,
                            WarningTimeSpan = settings.ActiveInstancesThreshold.WarningTimeSpan,
                            ErrorTimeSpan = settings.ActiveInstancesThreshold.ErrorTimeSpan,
                            Description = String.Empty
                        };

                        addedApplication = true;
                    }

                    collection.Items.Add(new Item
                    {
                        Data = new
                        {
                            GroupName = _sourceManager.Connector.GetGroupInformation().FullName,
                            Application = applicationName,
                            Environment = settings.Environment,
                            Description = btsApplication.Description,
                            Settings = new
                            {
                                Description = specificInstancesThreshold.Description,
                                WarningThreshold = specificInstancesThreshold.WarningThreshold,
                                ErrorThreshold = specificInstancesThreshold.ErrorThreshold,
                                WarningTimeSpan = specificInstancesThreshold.WarningTimeSpan,
                                ErrorTimeSpan = specificInstancesThreshold.ErrorTimeSpan
                            },
                            IsNew = addedApplication
                        }
                    });

                    collection.Template = GetTemplates(new List<string>
                    {
                        "_CommonScripts",
                        "ActiveInstancesEdit"
                    });

                    return OkCollection(collection);
                }

                if (resourceName.Compare("Scheduled instance(s)"))
                {
                    // Scheduled, retrying, ready-to-run and dehydrated instances share one editor.
                    // The resource name passed along tells it which threshold set to show.
                    return EditThresholdInstances(applicationName, collection, resourceName);
                }

                if (resourceName.Compare("Retrying instance(s)"))
                {
                    return EditThresholdInstances(applicationName, collection, resourceName);
                }

                if (resourceName.Compare("Ready to run instance(s)"))
                {
                    return EditThresholdInstances(applicationName, collection, resourceName);
                }

                if (resourceName.Compare("Dehydrated orchestration instance(s)"))
                {
                    return EditThresholdInstances(applicationName, collection, resourceName);
                }

                // Reaching this line means none of the category or resource checks matched.
                var message = new ExecutedActionMessage { Message = $"The category '{categoryName}' is not supported.", StatusOk = false };
                return OkBadRequest(message.Message);
            }
            catch (Exception ex)
            {
                // LogFailure both logs the exception and supplies the text returned to the caller.
                var message = new ExecutedActionMessage { Message = LogFailure($"Failed to Edit '{resourceName}'", ex), StatusOk = false };
                return Error500(message.Message);
            }
        }

        /// <summary>
        /// Collects the body, and any extra parts, of the requested instances' messages as FileData
        /// entries. Several files are zipped and the zip is gzip-compressed. A single file is
        /// gzip-compressed on its own. With no files, an empty payload named "message not found" is
        /// returned.
        /// </summary>
        public ApiCollection Download(string resourceName, string categoryName, string applicationName, string identifier)
        {
            // A placeholder application name is cleared, so the instance lookup receives an empty
            // name instead.
            if (applicationName.IndexOf("Missing Application Name", StringComparison.Ordinal) > -1)
            {
                applicationName = string.Empty;
            }

            Guid? serviceInstanceMessageId = null;

            // Deserialize data
            List<Guid> instanceIds;

            // Two payload shapes are accepted. A JSON array of instance and message pairs is
            // recognised by the text "MessageId", and only its first element is used, limiting the
            // download to one message of one instance. Anything else is read as a
            // MgmtInstanceComment listing whole instances.
            if (!string.IsNullOrWhiteSpace(identifier) && identifier.Contains("MessageId"))
            {
                var serviceInstanceMessageId_ = JsonConvert.DeserializeObject<List<ServiceInstanceMessage>>(identifier);
                instanceIds = new List<Guid> { serviceInstanceMessageId_[0].InstanceId };
                serviceInstanceMessageId = serviceInstanceMessageId_[0].MessageId;
            }
            else
            {
                // Traditional serialization
                instanceIds = JsonConvert.DeserializeObject<MgmtInstanceComment>(identifier).InstanceIds;
            }

            var collection = new Collection
            {
                Items = new List<Item>()
            };

            try
            {
                // BizTalkOperations takes the server and database separately, so they are split
                // out of the configured connection string.
                var sb = new SqlConnectionStringBuilder(_settings.ConnectionString);

                using (var boc = new BizTalkOperations(sb.DataSource, sb.InitialCatalog))
                {
                    var fileList = new List<FileData>();

                    // Grouping by the id itself processes each distinct instance once. A list such
                    // as [A, A, B] yields two lookups.
                    foreach (var group in instanceIds.GroupBy(si => si))
                    {
                        var serviceInstance = GetServiceInstance(boc, applicationName, group.Key, resourceName);

                        foreach (var msg in serviceInstance.Messages)
                        {
                            var bizTalkMessage = msg as BizTalkMessage;

                            // With a message id given, only the message with that id is collected.
                            // Without one, every message of the instance is collected.
                            if (
                                group.Any(si => serviceInstanceMessageId != null && serviceInstanceMessageId == bizTalkMessage.MessageID) ||
                                serviceInstanceMessageId == null
                                )
                            {
                                var context = InstanceHelper.GetContextFromMessage(bizTalkMessage, _settings);

                                using (var stream = InstanceHelper.GetPartOneBodyFromMessage(bizTalkMessage))
                                {
                                    // The continue leaves this message entirely, so a message
                                    // whose first body stream is null contributes none of its
                                    // other parts either.
                                    if (stream == null)
                                    {
                                        continue;
                                    }

                                    // The MemoryStream is not disposed here, because the FileData
                                    // keeps it until the download payload is built.
                                    var output = new MemoryStream();
                                    stream.CopyTo(output);
                                    CopyTo(stream, output);
                                    // The position is rewound before the content-type check and
                                    // again after it, so the later copy into the zip or gzip
                                    // stream starts at the first byte.
                                    output.Position = 0;
                                    var contentType = ContentType.Get(output, true);
                                    output.Position = 0;

                                    fileList.Add(new FileData
                                    {
                                        Id = bizTalkMessage.MessageID,
                                        Name = InstanceHelper.GetPhysicalId(context, contentType, bizTalkMessage.BodyPartName),
                                        DateTime = bizTalkMessage.CreationTime,
                                        Output = output
                                    });
                                }

                                // The first body is already collected above, so the loop starts at
                                // index 1. A message with PartCount 3 adds parts 1 and 2 as
                                // separate files named from their own content types and part
                                // names.
                                if (bizTalkMessage.PartCount > 1)
                                {
                                    for (var i = 1; i < bizTalkMessage.PartCount; i++)
                                    {
                                        var part = bizTalkMessage.GetPartByIndex(i, out var partName);
                                        fileList.Add(new FileData
                                        {
                                            Id = bizTalkMessage.MessageID,
                                            Name = InstanceHelper.GetPhysicalId(context, part.ContentType, partName),
                                            DateTime = bizTalkMessage.CreationTime,
                                            Output = part.GetOriginalDataStream()
                                        });
                                    }
                                }
                            }
                        }
                    }

                    byte[] byteData;
                    string filename;
                    string contentTypeDownload;

                    // With more than one file the payload is a zip archive that is itself
                    // gzip-compressed, yet it is still named .zip and sent as
                    // application/octet-stream.
                    if (fileList.Count > 1)
                    {
                        using (var ms = new MemoryStream())
                        {
                            using (var gzip = new GZipStream(ms, CompressionMode.Compress))
                            {
                                // MessagePackageStream returns its stream already rewound to the
                                // start, so it can be copied without seeking.
                                using (Stream zipStream = MessagePackageStream(fileList))
                                {
                                    try
                                    {
                                        zipStream.CopyTo(gzip);
                                    }
                                    finally
                                    {
                                        zipStream.Close();
                                    }
                                }
                            }

                            // ToArray is called only after the GZipStream has been disposed, which
                            // is when it writes its final block. MemoryStream.ToArray still works
                            // on the closed stream.
                            byteData = ms.ToArray();
                        }

                        filename = "gallerel-monitoragent-biztalk-download.zip";
                        contentTypeDownload = "application/octet-stream";
                    }
                    else if (fileList.Count == 1)
                    {
                        using (var ms = new MemoryStream())
                        {
                            using (var gzip = new GZipStream(ms, CompressionMode.Compress))
                            {
                                var firstFile = fileList[0];
                                // The part streams from GetOriginalDataStream are never rewound
                                // where they are collected, so the single file is rewound here
                                // before compressing.
                                firstFile.Output.Position = 0;
                                firstFile.Output.CopyTo(gzip);
                            }

                            byteData = ms.ToArray();
                            filename = fileList[0].Name;
                        }

                        // The single-file payload keeps the message's physical name and is
                        // labelled text/xml, even though its bytes are gzip-compressed.
                        contentTypeDownload = "text/xml";
                    }
                    else
                    {
                        // With nothing collected, the caller still gets one transfer item, holding
                        // a zero-length payload.
                        filename = "message not found";
                        contentTypeDownload = "application/octet-stream";
                        byteData = new byte[] { };
                    }

                    // The transfer carries the raw bytes together with their length, name and
                    // content type.
                    var transfer = new Transfer
                    {
                        Name = filename,
                        ContentType = contentTypeDownload,
                        Size = byteData == null ? 0 : byteData.Length,
                        Content = byteData,
                        Format = byteData == null ? FileFormat.RAW : FileFormat.RAW
                    };

                    collection.Items.Add(new Item
                    {
                        Data = transfer
                    });
                }

                return Response_Ok(collection);
            }
            catch (Exception ex)
            {
                // Only a generic message goes back to the caller. The exception details are
                // written to the log alone.
                LogError("Failed to download the file.", ex);
                return Response_FromMessage("Failed to download the file");
            }
        }

        /// <summary>
        /// Writes each file as one zip entry, stamped with the message creation time, and returns
        /// the finished archive in memory, rewound to position 0. A null name becomes an empty
        /// entry name. Each file is read from its current position, so the callers rewind any
        /// stream they need read in full.
        /// </summary>
        private static Stream MessagePackageStream(List<FileData> fileList)
        {
            var outStream = new MemoryStream();
            var zip = new ZipOutputStream(outStream);

            foreach (var file in fileList)
            {
                var entry = new ZipEntry(file.Name ?? "") { DateTime = file.DateTime };
                zip.PutNextEntry(entry);
                StreamUtils.Copy(file.Output, zip, new byte[4096]);
                zip.CloseEntry();
            }

            // Clearing IsStreamOwner lets Close write the zip central directory without also
            // closing outStream, which the caller still has to read.
            zip.IsStreamOwner = false;
            zip.Close();

            outStream.Position = 0;
            return outStream;
        }

        /// <summary>
        /// Copies src to dest in 4096-byte chunks until Read returns 0. Each write uses the count
        /// actually read, so a short final read such as 100 bytes writes only those 100.
        /// </summary>
        private static void CopyTo(Stream src, Stream dest)
        {
            byte[] bytes = new byte[4096];

            int cnt;

            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                dest.Write(bytes, 0, cnt);
            }
        }

        /// <summary>
        /// The comment-taking entry point does exactly what RemoveBlockingMessage does, because
        /// that method already saves a comment when one is supplied.
        /// </summary>
        public ApiCollection RemoveBlockingMessageWithComment(string resourceName, string categoryName, string applicationName, string userIdentity, string data)
        {
            return RemoveBlockingMessage(resourceName, categoryName, applicationName, userIdentity, data);
        }

        public ApiCollection RemoveBlockingMessage(string resourceName, string categoryName, string applicationName, string userIdentity, string data)
        {
            // ValidateArgsAndConnection returns a response only when something is wrong. That
            // response is handed straight back, and null means the action may go ahead.
            var collection = ValidateArgsAndConnection(resourceName, categoryName, applicationName);
            if (collection != null) { return collection; }

            var message = new ExecutedActionMessage();
            message.StatusOk = true;

            try
            {
                // The helper takes the settings by ref. Passing a local copy means any
                // reassignment inside the helper changes only this local, never the _settings
                // field.
                IServiceSettings localSettingsCopy = _settings;
                var mb = new MessageBoxHelper(ref localSettingsCopy, "MessageBoxHelper");

                // Deserialize data
                var mgmtInstanceComment = JsonConvert.DeserializeObject<MgmtInstanceComment>(data);

                var instanceIds = mgmtInstanceComment.InstanceIds;

                // The payload's InstanceIds doubles as a pair: element 0 is the instance and
                // element 1 is the message to delete. A list with fewer than two ids throws and is
                // reported through the catch.
                var isSucceeded = mb.DeleteMessage(instanceIds[0], instanceIds[1]);

                // Save comment?
                if (isSucceeded && !string.IsNullOrWhiteSpace(mgmtInstanceComment.Comment))
                {
                    var ih = new InstanceHelper(ref localSettingsCopy, _sourceManager);

                    ih.AddComment(new Comment { Text = mgmtInstanceComment.Comment, SuspendedInstanceId = instanceIds[0], CreatedBy = userIdentity });
                }

                message.Message = $"Successfully removed the blocking Message '{instanceIds[1]}' from instance '{instanceIds[0]}'";
            }
            catch (Exception e)
            {
                message.StatusOk = false;
                // The raw request data is included in both the returned and the logged message to
                // help trace which instance failed.
                message.Message = "There is a problem to remove the blocking message. Data=" + data + ". Please review the diagnostics file for additional details";
                LogError(message.Message, e);
            }

            return Response_FromStatus(message);
        }

        public ApiCollection UnsuppressInstances(string resourceName, string categoryName, string applicationName, string userIdentity, string data)
        {
            // The last three arguments supply the wording for the status text and the comment
            // stored when the user gives none.
            return SuppressUnsuppress(resourceName, categoryName, ref applicationName, userIdentity, data, false, "unsuppress", "Unsuppressed", "User unsuppressed instance without an explicit comment");
        }

        public ApiCollection SuppressInstances(string resourceName, string categoryName, string applicationName, string userIdentity, string data)
        {
            return SuppressUnsuppress(resourceName, categoryName, ref applicationName, userIdentity, data, true, "suppress", "Suppressed", "User suppressed instance without an explicit comment");
        }

        /// <summary>
        /// Shared body of suppress and unsuppress. The flag picks the direction, and the three
        /// strings provide the verb, the plural label and the fallback comment. Every instance gets
        /// a comment, because a blank one is replaced by defaultComment. The count returned by
        /// UpdateSuppressedByGuids becomes the success count that UpdateStatus reports.
        /// </summary>
        private ApiCollection SuppressUnsuppress(string resourceName, string categoryName, ref string applicationName, string userIdentity, string data, bool suppress, string single, string multiple, string defaultComment)
        {
            var collection = ValidateArgsAndConnection(resourceName, categoryName, applicationName);
            if (collection != null) { return collection; }

            // The placeholder is cleared only after validation, so ValidateArgsAndConnection still
            // sees the original name. Because applicationName is passed by ref, the cleared value
            // is what the helper and the status text receive.
            if (applicationName.IndexOf("Missing Application Name", StringComparison.Ordinal) > -1)
            {
                applicationName = string.Empty;
            }

            var message = new ExecutedActionMessage();
            message.StatusOk = true;

            try
            {
                IServiceSettings localSettingsCopy = _settings;
                // Deserialize data
                var ih = new InstanceHelper(ref localSettingsCopy, _sourceManager);
                var mgmtInstanceComment = JsonConvert.DeserializeObject<MgmtInstanceComment>(data);

                if (string.IsNullOrWhiteSpace(mgmtInstanceComment.Comment))
                {
                    mgmtInstanceComment.Comment = defaultComment;
                }

                // The helper's return value is treated as the number of instances it updated and
                // is passed on as SucceedCount.
                var index = ih.UpdateSuppressedByGuids(mgmtInstanceComment.InstanceIds, suppress, applicationName, userIdentity, mgmtInstanceComment.Comment);

                var multiActionCount = new MultiActionCount { SucceedCount = index };
                UpdateStatus(applicationName, message, multiActionCount, single, multiple);
            }
            catch (Exception e)
            {
                // The failure text names the verb and the application, using the name as it stands
                // after the placeholder was cleared.
                message.Message = LogFailure($"Failed to {single} suspended instances in BizTalk application '{applicationName}'", e);
                message.StatusOk = false;
            }

            return Response_FromStatus(message);
        }

        /// <summary>
        /// Deserialises an instance id, asks InstanceHelper for that instance's details within the
        /// application, and returns them with the details template. A payload that deserialises to
        /// null, such as the JSON literal null, is rejected with an exception so that it reaches
        /// the 500 path.
        /// </summary>
        public ApiCollection ExpandSuspendedInstanceDetails(string resourceName, string categoryName, string applicationName, string data)
        {
            try
            {
                IServiceSettings localSettingsCopy = _settings;

                var ih = new InstanceHelper(ref localSettingsCopy, _sourceManager);
                // Deserialize data
                var expandData = JsonConvert.DeserializeObject<SuspendedInstanceId>(data);

                if (expandData == null)
                {
                    throw new InvalidOperationException($"There is a problem deserializing data: '{data}'");
                }

                // Index and OpenComments are not produced by the helper. They are copied over from
                // the request so the response echoes the values the caller sent.
                var details = ih.ExpandDetailsButton(expandData.InstanceId, applicationName);
                details.Index = expandData.Index;
                details.OpenComments = expandData.OpenComments;

                var outputData = new Collection
                {
                    Items = new List<Item>
                    {
                        new Item
                        {
                            Data = details
                        }
                    },
                    Template = GetTemplate("SuspendedInstanceManage_Details")
                };

                return Response_Ok(outputData);
            }
            catch (Exception e)
            {
                // The caller gets a fixed message, while the log also records the raw data that
                // failed.
                var message = "There is a problem fetching details for the suspended instance.";
                LogError(message + " Data='" + data + "'", e);
                return Response_InternalServerError("500", string.Empty, message + " Please review the diagnostics file for additional information");
            }
        }
    }
}
