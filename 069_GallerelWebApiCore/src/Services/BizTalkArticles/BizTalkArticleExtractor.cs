/*
 * Builds a read-only inventory of one integration server's management database. ExtractAsync opens
 * one SQL connection and runs a fixed sequence of SELECT queries from the nested Sql class through
 * ExecuteAsync, turning their rows into a BizTalkEnvironmentModel. Each Read step fills one
 * section of the model and keeps private lookups by name or id, so that later passes can attach
 * child rows such as locations, transports, maps, stages and ports to the right parent. One
 * SensitiveValueScanner is shared by every step, and the masking helpers record each hidden value
 * in the model's SensitiveData. Orchestration subscriptions come from stored assembly cabinets
 * through a BizTalkOrchestrationSubscriptionReader. A final Sort orders every list so that models
 * from two environments line up.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Core.BizTalk.Articles;
using Gallerel.Libraries.Core.BizTalk.Articles.Subscriptions;

namespace Gallerel.WebAPICore.Services.BizTalkArticles
{
   /// <summary>
   /// BETA. Reads one BizTalk Server Management database - read-only - and returns a
   /// <see cref="BizTalkEnvironmentModel"/>: its applications, hosts, maps, pipelines,
   /// receive ports, send ports, send port groups and orchestrations, with references by name,
   /// transports, configuration and filters all resolved. Run it once per environment and the
   /// result is comparable across environments by name and full name.
   ///
   /// Secret-like values in descriptions, addresses and configuration are masked and counted
   /// in the model's sensitive data.
   /// </summary>
   public sealed class BizTalkArticleExtractor
   {
      /// <summary>Version</summary>
      public const string Version = "1.1";

      /// <summary>Every management database table the queries reference.</summary>
      private static readonly string[] MgmtTableNames =
      {
         "bts_application", "bts_application_reference",
         "adm_Host",
         "bts_assembly", "bts_pipeline", "bts_pipeline_config", "bts_pipeline_stage", "bts_stage_config", "bts_component",
         "bt_MapSpec", "bt_DocumentSpec",
         "bts_receiveport_transform", "bts_sendport_transform",
         "bts_receiveport", "adm_ReceiveLocation", "adm_Adapter", "adm_ReceiveHandler",
         "bts_sendport", "bts_sendport_transport", "adm_SendHandler",
         "bts_sendportgroup", "bts_spg_sendport",
         "bts_orchestration", "bts_orchestration_port", "bts_orchestration_port_binding",
         "bts_port_activation_operation", "bts_porttype_operation", "bts_operation_msgtype", "bts_messagetype",
         "bts_orchestration_invocation",
         // Undocumented; holds the stored assembly cabinets.
         "adpl_sat"
      };

      private readonly string _connectionString;
      /// <summary>
      /// Supplies MgmtDatabasePath, which ExecuteAsync hands to the qualifier for every query text
      /// before it runs.
      /// </summary>
      private readonly BizTalkSqlScope _scope;
      private readonly ILogger _logger;
      /// <summary>
      /// Used through TryGetRemembered and Read with version keys that begin with the server and
      /// database names, so the keys from different management databases differ even when assembly
      /// names match.
      /// </summary>
      private readonly BizTalkOrchestrationSubscriptionReader _subscriptions;

      /// <param name="connectionString">Connection string to the Management database.</param>
      /// <param name="scope">Where the management database lives; every table reference in the queries is qualified with its path.</param>
      /// <param name="logger">Logger, or null.</param>
      /// <param name="subscriptions">Reads an orchestration's correlations and activation filters out of its assembly cabinet.
      /// null constructs a standalone reader.</param>
      public BizTalkArticleExtractor(string connectionString, BizTalkSqlScope scope, ILogger logger = null, BizTalkOrchestrationSubscriptionReader subscriptions = null)
      {
         // A null subscriptions argument is not an error: a standalone reader is built here, with
         // a null argument, in its place.
         _subscriptions = subscriptions ?? new BizTalkOrchestrationSubscriptionReader(null);
         _connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
         _scope = scope ?? throw new ArgumentNullException(nameof(scope));
         // Optional: every log call below goes through ?., so a null logger just means no log
         // output.
         _logger = logger;
      }

      /// <summary>
      /// Extracts the environment model.
      /// </summary>
      public async Task<BizTalkEnvironmentModel> ExtractAsync(BizTalkArticleExtractionRequest request, CancellationToken ct = default)
      {
         // The request is the only input besides the constructor's connection, so a null request
         // fails before any connection is opened.
         ArgumentNullException.ThrowIfNull(request);

         // One scanner serves the whole run. The request's extra redaction names widen what it
         // treats as secret in every description, address and configuration property read below.
         SensitiveValueScanner scanner = new(request.ExtraRedactionNames);
         // Identity fields are copied from the request. ManagementServerName and
         // ManagementDatabaseName are also joined into the path part of each orchestration
         // assembly's version key, so they take part in deciding whether a cabinet is read again.
         BizTalkEnvironmentModel model = new()
         {
            EnvironmentKey = request.EnvironmentKey,
            LogAgentName = request.LogAgentName,
            ManagementServerName = request.ManagementServerName,
            ManagementDatabaseName = request.ManagementDatabaseName,
            ExtractorVersion = Version
         };

         // One connection carries every query. Each reader below is disposed before the next query
         // starts, because a SqlConnection without multiple active result sets allows only one
         // open reader at a time.
         SqlConnection connection = new(_connectionString);
         try
         {
            await connection.OpenAsync(ct);

            // Applications and hosts stand alone. Every later artifact carries its application or
            // host name from its own SQL join rather than from these lists.
            await ReadApplicationsAsync(connection, model, scanner, ct);
            await ReadHostsAsync(connection, model, ct);
            // The id lookup returned here is the only way the two port steps can resolve transform
            // rows to maps, so maps must be read before both of them.
            Dictionary<Guid, BizTalkMapModel> mapsById = await ReadMapsAsync(connection, model, scanner, ct);
            await ReadPipelinesAsync(connection, model, scanner, ct);
            // Receive and send ports are read independently of each other. Each step builds its
            // own name lookup that lives only for that call.
            await ReadReceivePortsAsync(connection, model, mapsById, scanner, ct);
            await ReadSendPortsAsync(connection, model, mapsById, scanner, ct);
            // Must come after ReadSendPortsAsync, because group membership is also written onto
            // the send ports already present in model.SendPorts.
            await ReadSendPortGroupsAsync(connection, model, scanner, ct);
            // Last read step. Inside it, only a SqlException from the stored assembly queries is
            // absorbed; any other failure here or in an earlier step propagates out of
            // ExtractAsync.
            await ReadOrchestrationsAsync(connection, model, scanner, ct);

            // Sorting after all reads makes the output order independent of the order SQL returned
            // rows in. Lists are ordered by name, full name or stored sequence.
            Sort(model);

            // The counts are taken after sorting, so they reflect the finished model.
            // MaskedValueCount totals everything the masking helpers recorded during the reads.
            _logger?.LogInformation("BizTalk Article extraction {EnvironmentKey}: " +
                "{Applications} applications, {ReceivePorts} receive ports, {SendPorts} send ports, {Orchestrations} orchestrations, {Pipelines} pipelines, {Maps} maps, {Masked} masked values.",
                model.EnvironmentKey, model.Applications.Count, model.ReceivePorts.Count, model.SendPorts.Count,
                model.Orchestrations.Count, model.Pipelines.Count, model.Maps.Count, model.SensitiveData.MaskedValueCount);

            return model;
         }
         finally
         {
            // Runs on success, failure and cancellation alike, so an exception thrown by any query
            // still closes the connection.
            await connection.DisposeAsync();
         }
      }

      /* Reading ------------------------------------------------------------- */

      private async Task ReadApplicationsAsync(SqlConnection connection, BizTalkEnvironmentModel model, SensitiveValueScanner scanner, CancellationToken ct)
      {
         // The lookup is ordinal, so names that differ only in case count as separate
         // applications.
         Dictionary<string, BizTalkApplicationModel> byName = new(StringComparer.Ordinal);
         await using (SqlDataReader reader = await ExecuteAsync(connection, Sql.Applications, ct))
         {
            while (await reader.ReadAsync(ct))
            {
               // A null name becomes an empty string, which keeps every lookup key non-null.
               BizTalkApplicationModel application = new()
               {
                  Name = Str(reader, "Name") ?? string.Empty,
                  IsSystem = Bool(reader, "IsSystem")
               };

               // The description passes through the scanner. Any masked fragment is counted
               // against this application's name.
               application.Description = FreeText(scanner, model, "Application", application.Name, Str(reader, "Description"));

               // If two rows share a name, the later row replaces the earlier one in this lookup,
               // but both stay in model.Applications.
               byName[application.Name] = application;
               model.Applications.Add(application);
            }
         }

         // References are read in a second pass, after every application exists. A row whose
         // referencing application is not in byName is dropped.
         await using (SqlDataReader reader = await ExecuteAsync(connection, Sql.ApplicationReferences, ct))
         {
            while (await reader.ReadAsync(ct))
            {
               if (byName.TryGetValue(Str(reader, "Name") ?? string.Empty, out BizTalkApplicationModel? application))
               {
                  // Referenced names are stored as given, without checking them against byName.
                  // They are ordered ordinally later by Sort.
                  application.ReferencedApplicationNames.Add(Str(reader, "ReferencedName") ?? string.Empty);
               }
            }
         }
      }

      /// <summary>
      /// One host per row, with no lookup kept, because nothing later attaches to a host object.
      /// Other artifacts only carry host names.
      /// </summary>
      private async Task ReadHostsAsync(SqlConnection connection, BizTalkEnvironmentModel model, CancellationToken ct)
      {
         await using SqlDataReader reader = await ExecuteAsync(connection, Sql.Hosts, ct);
         while (await reader.ReadAsync(ct))
         {
            // HostType 1 gives in-process and 2 gives isolated. Any other value, including null
            // (which Int reads as 0), gives Unknown.
            model.Hosts.Add(new BizTalkHostModel
            {
               Name = Str(reader, "Name") ?? string.Empty,
               Kind = Int(reader, "HostType") switch
               {
                  1 => BizTalkHostKind.InProcess,
                  2 => BizTalkHostKind.Isolated,
                  _ => BizTalkHostKind.Unknown
               },
               IsTrackingHost = Bool(reader, "HostTracking"),
               Is32BitOnly = Bool(reader, "IsHost32BitOnly")
            });
         }
      }

      /// <summary>
      /// Returns the id lookup that both port steps use. Ports keep only the map's FullName, so
      /// cross-environment comparisons go by that full name rather than by id.
      /// </summary>
      private async Task<Dictionary<Guid, BizTalkMapModel>> ReadMapsAsync(SqlConnection connection, BizTalkEnvironmentModel model, SensitiveValueScanner scanner, CancellationToken ct)
      {
         // bt_MapSpec.id is the map's id, which is what a receive port's / send port's
         // transform rows reference.
         Dictionary<Guid, BizTalkMapModel> byId = new();
         await using SqlDataReader reader = await ExecuteAsync(connection, Sql.Maps, ct);
         while (await reader.ReadAsync(ct))
         {
            // FullName is composed by the query from the input and output spec names, for example
            // "A.In -> B.Out". SourceSchema and TargetSchema prefer the document spec's message
            // type.
            BizTalkMapModel map = new()
            {
               FullName = Str(reader, "FullName") ?? string.Empty,
               ApplicationName = Str(reader, "ApplicationName"),
               SourceSchema = Str(reader, "SourceSchema"),
               TargetSchema = Str(reader, "TargetSchema")
            };

            map.Description = FreeText(scanner, model, "Map", map.FullName, Str(reader, "Description"));

            // GetGuid requires a non-null MapId. If an id repeats, the later map wins in the
            // lookup, while both maps stay in model.Maps.
            byId[reader.GetGuid(reader.GetOrdinal("MapId"))] = map;
            model.Maps.Add(map);
         }

         return byId;
      }

      /// <summary>
      /// Reads pipelines in two passes. The first creates one model per pipeline keyed by its Id;
      /// the second groups the component rows into stages on those models.
      /// </summary>
      private async Task ReadPipelinesAsync(SqlConnection connection, BizTalkEnvironmentModel model, SensitiveValueScanner scanner, CancellationToken ct)
      {
         Dictionary<int, BizTalkPipelineModel> byId = new();
         await using (SqlDataReader reader = await ExecuteAsync(connection, Sql.Pipelines, ct))
         {
            while (await reader.ReadAsync(ct))
            {
               BizTalkPipelineModel pipeline = new()
               {
                  Name = Str(reader, "Name") ?? string.Empty,
                  FullName = Str(reader, "FullName") ?? string.Empty,
                  ApplicationName = Str(reader, "ApplicationName"),
                  Kind = Int(reader, "Category") switch
                  {
                     1 => BizTalkPipelineKind.Receive,
                     2 => BizTalkPipelineKind.Send,
                     _ => BizTalkPipelineKind.Unknown
                  },
                  IsSystem = Bool(reader, "IsSystem")
               };

               pipeline.Description = FreeText(scanner, model, "Pipeline", pipeline.FullName, Str(reader, "Description"));

               // Keyed by the pipeline's Id, the same value the stage rows carry as PipelineId.
               byId[Int(reader, "Id")] = pipeline;
               model.Pipelines.Add(pipeline);
            }
         }

         // Each row is one component in one stage of one pipeline. Stages are therefore built by
         // grouping rows on StageSequence within their pipeline.
         await using (SqlDataReader reader = await ExecuteAsync(connection, Sql.PipelineStages, ct))
         {
            while (await reader.ReadAsync(ct))
            {
               // Rows for a pipeline that the first pass did not read are skipped.
               if (!byId.TryGetValue(Int(reader, "PipelineId"), out BizTalkPipelineModel? pipeline))
               {
                  continue;
               }

               int stageSequence = Int(reader, "StageSequence");
               // Stages are found by a linear search on their sequence. The first row for a
               // sequence creates the stage and gives it a name; later rows only add components.
               // For example, rows (7, seq 1, "Decode", comp A seq 1) and (7, seq 1, "Decode",
               // comp B seq 2) give pipeline 7 one stage that holds A and B.
               BizTalkPipelineStageModel? stage = pipeline.Stages.FirstOrDefault(s => s.Sequence == stageSequence);
               if (stage is null)
               {
                  stage = new BizTalkPipelineStageModel { Name = Str(reader, "StageName") ?? string.Empty, Sequence = stageSequence };
                  pipeline.Stages.Add(stage);
               }

               // Components are added in row order. Sort later reorders them by ComponentSequence.
               stage.Components.Add(new BizTalkPipelineComponentModel
               {
                  Name = Str(reader, "ComponentName") ?? string.Empty,
                  TypeName = Str(reader, "TypeName") ?? string.Empty,
                  Sequence = Int(reader, "ComponentSequence")
               });
            }
         }
      }

      /// <summary>
      /// Reads receive ports in three passes: the ports themselves, then their locations, then
      /// their transform maps. The later passes find their port by name in byName.
      /// </summary>
      private async Task ReadReceivePortsAsync(SqlConnection connection, BizTalkEnvironmentModel model, Dictionary<Guid, BizTalkMapModel> mapsById, SensitiveValueScanner scanner, CancellationToken ct)
      {
         Dictionary<string, BizTalkReceivePortModel> byName = new(StringComparer.Ordinal);
         await using (SqlDataReader reader = await ExecuteAsync(connection, Sql.ReceivePorts, ct))
         {
            while (await reader.ReadAsync(ct))
            {
               BizTalkReceivePortModel port = new()
               {
                  Name = Str(reader, "Name") ?? string.Empty,
                  ApplicationName = Str(reader, "ApplicationName"),
                  IsTwoWay = Bool(reader, "IsTwoWay"),
                  IsTrackingEnabled = Int(reader, "Tracking") != 0,
                  RoutesFailedMessages = Bool(reader, "RoutesFailedMessages")
               };

               port.Description = FreeText(scanner, model, "Receive port", port.Name, Str(reader, "Description"));

               // Locations and maps are attached through this name in the next two passes. If a
               // name repeats, they go to the port read last.
               byName[port.Name] = port;
               model.ReceivePorts.Add(port);
            }
         }

         await using (SqlDataReader reader = await ExecuteAsync(connection, Sql.ReceiveLocations, ct))
         {
            while (await reader.ReadAsync(ct))
            {
               // A location whose port name is not in byName is dropped.
               if (!byName.TryGetValue(Str(reader, "ReceivePortName") ?? string.Empty, out BizTalkReceivePortModel? port))
               {
                  continue;
               }

               BizTalkReceiveLocationModel location = new()
               {
                  Name = Str(reader, "Name") ?? string.Empty,
                  AdapterName = Str(reader, "AdapterName"),
                  IsEnabled = Int(reader, "Disabled") == 0,
                  IsPrimary = Bool(reader, "IsPrimary"),
                  HostName = Str(reader, "HostName"),
                  ReceivePipelineName = Str(reader, "ReceivePipelineName"),
                  SendPipelineName = Str(reader, "SendPipelineName")
               };

               // Address and description go through different helpers, so the address records
               // credentials and the description records secret-like fragments. Both findings are
               // filed under the location's name.
               location.Address = Address(scanner, model, "Receive location", location.Name, Str(reader, "Address"));
               location.Description = FreeText(scanner, model, "Receive location", location.Name, Str(reader, "Description"));

               // Receive and send pipeline data each fill their own list on the location. Each
               // component's properties are masked one by one.
               PipelineConfiguration(scanner, model, "Receive location", location.Name, Str(reader, "ReceivePipelineData"), location.ReceivePipelineConfiguration);
               PipelineConfiguration(scanner, model, "Receive location", location.Name, Str(reader, "SendPipelineData"), location.SendPipelineConfiguration);
               // The adapter's settings are flattened into sorted name/value properties, each
               // masked on its own.
               AdapterConfiguration(scanner, model, "Receive location", location.Name, Str(reader, "AdapterConfiguration"), location.AdapterConfiguration);

               port.Locations.Add(location);
            }
         }

         // A transform row needs both a known port and a known map id. A row that is missing
         // either one is skipped silently.
         await using (SqlDataReader reader = await ExecuteAsync(connection, Sql.ReceivePortMaps, ct))
         {
            while (await reader.ReadAsync(ct))
            {
               // IsOutbound (bTransmit) true sends the reference to OutboundMaps, and false to
               // InboundMaps. The reference stores the map's full name and its Sequence, and Sort
               // orders each list by that Sequence.
               if (!byName.TryGetValue(Str(reader, "PortName") ?? string.Empty, out BizTalkReceivePortModel? port) ||
                   !mapsById.TryGetValue(reader.GetGuid(reader.GetOrdinal("MapId")), out BizTalkMapModel? map))
               {
                  continue;
               }

               (Bool(reader, "IsOutbound") ? port.OutboundMaps : port.InboundMaps)
                  .Add(new BizTalkMapReferenceModel { MapFullName = map.FullName, Sequence = Int(reader, "Sequence") });
            }
         }
      }

      /// <summary>
      /// Reads send ports in three passes: the ports with their filter and pipeline data, then
      /// their primary and backup transports, then their transform maps.
      /// </summary>
      private async Task ReadSendPortsAsync(SqlConnection connection, BizTalkEnvironmentModel model, Dictionary<Guid, BizTalkMapModel> mapsById, SensitiveValueScanner scanner, CancellationToken ct)
      {
         Dictionary<string, BizTalkSendPortModel> byName = new(StringComparer.Ordinal);
         await using (SqlDataReader reader = await ExecuteAsync(connection, Sql.SendPorts, ct))
         {
            while (await reader.ReadAsync(ct))
            {
               BizTalkSendPortModel port = new()
               {
                  Name = Str(reader, "Name") ?? string.Empty,
                  ApplicationName = Str(reader, "ApplicationName"),
                  IsDynamic = Bool(reader, "IsDynamic"),
                  IsTwoWay = Bool(reader, "IsTwoWay"),
                  Status = PortStatus(Int(reader, "Status")),
                  IsTrackingEnabled = Int(reader, "Tracking") != 0,
                  RoutesFailedMessages = Bool(reader, "RoutesFailedMessages"),
                  StopsSendingOnFailure = Bool(reader, "StopsSendingOnFailure"),
                  Priority = Int(reader, "Priority"),
                  Filter = Filter(Str(reader, "FilterXml")),
                  SendPipelineName = Str(reader, "SendPipelineName"),
                  ReceivePipelineName = Str(reader, "ReceivePipelineName")
               };

               port.Description = FreeText(scanner, model, "Send port", port.Name, Str(reader, "Description"));

               // Send and receive pipeline data fill separate lists on the port. Findings are
               // filed under the port's name.
               PipelineConfiguration(scanner, model, "Send port", port.Name, Str(reader, "SendPipelineData"), port.SendPipelineConfiguration);
               PipelineConfiguration(scanner, model, "Send port", port.Name, Str(reader, "ReceivePipelineData"), port.ReceivePipelineConfiguration);

               byName[port.Name] = port;
               model.SendPorts.Add(port);
            }
         }

         // Transport rows carry the port name and an IsPrimary flag. A row for an unknown port is
         // skipped.
         await using (SqlDataReader reader = await ExecuteAsync(connection, Sql.SendPortTransports, ct))
         {
            while (await reader.ReadAsync(ct))
            {
               if (!byName.TryGetValue(Str(reader, "SendPortName") ?? string.Empty, out BizTalkSendPortModel? port))
               {
                  continue;
               }

               string? address = Str(reader, "Address");
               string? adapterName = Str(reader, "AdapterName");
               bool isPrimary = Bool(reader, "IsPrimary");
               // A backup row with neither an address nor an adapter describes no transport.
               // Skipping it leaves BackupTransport unset. A primary row is kept even when it is
               // empty.
               if (!isPrimary && string.IsNullOrWhiteSpace(address) && string.IsNullOrWhiteSpace(adapterName))
               {
                  continue;               // an empty backup row - no transport behind it
               }

               BizTalkSendTransportModel transport = new()
               {
                  AdapterName = adapterName,
                  HostName = Str(reader, "HostName"),
                  RetryCount = Int(reader, "RetryCount"),
                  RetryIntervalMinutes = Int(reader, "RetryInterval"),
                  IsOrderedDelivery = Bool(reader, "OrderedDelivery"),
                  HasServiceWindow = Bool(reader, "HasServiceWindow"),
                  ServiceWindowFrom = TimeOfDay(reader, "FromTime"),
                  ServiceWindowTo = TimeOfDay(reader, "ToTime")
               };

               // The address is masked and reported under the send port's name, not under the
               // transport.
               transport.Address = Address(scanner, model, "Send port", port.Name, address);
               AdapterConfiguration(scanner, model, "Send port", port.Name, Str(reader, "AdapterConfiguration"), transport.AdapterConfiguration);

               // One primary and one backup are kept. A second row with the same flag replaces the
               // first.
               if (isPrimary)
               {
                  port.PrimaryTransport = transport;
               }
               else
               {
                  port.BackupTransport = transport;
               }
            }
         }

         // This mirrors the receive side, but the flag is bReceive: IsInbound true goes to
         // InboundMaps, and false to OutboundMaps.
         await using (SqlDataReader reader = await ExecuteAsync(connection, Sql.SendPortMaps, ct))
         {
            while (await reader.ReadAsync(ct))
            {
               if (!byName.TryGetValue(Str(reader, "PortName") ?? string.Empty, out BizTalkSendPortModel? port) ||
                   !mapsById.TryGetValue(reader.GetGuid(reader.GetOrdinal("MapId")), out BizTalkMapModel? map))
               {
                  continue;
               }

               (Bool(reader, "IsInbound") ? port.InboundMaps : port.OutboundMaps)
                  .Add(new BizTalkMapReferenceModel { MapFullName = map.FullName, Sequence = Int(reader, "Sequence") });
            }
         }
      }

      /// <summary>
      /// Code 1 gives Bound, 2 gives Stopped and 3 gives Started. A null status reads as 0 and,
      /// like any other unlisted code, gives Unknown.
      /// </summary>
      private static BizTalkPortStatus PortStatus(int code)
      {
         return code switch
         {
            1 => BizTalkPortStatus.Bound,
            2 => BizTalkPortStatus.Stopped,
            3 => BizTalkPortStatus.Started,
            _ => BizTalkPortStatus.Unknown
         };
      }

      /// <summary>
      /// Reads send port groups and then their members. Membership is recorded on both the group
      /// and the send port, so each side can be compared on its own.
      /// </summary>
      private async Task ReadSendPortGroupsAsync(SqlConnection connection, BizTalkEnvironmentModel model, SensitiveValueScanner scanner, CancellationToken ct)
      {
         Dictionary<string, BizTalkSendPortGroupModel> byName = new(StringComparer.Ordinal);
         await using (SqlDataReader reader = await ExecuteAsync(connection, Sql.SendPortGroups, ct))
         {
            while (await reader.ReadAsync(ct))
            {
               BizTalkSendPortGroupModel group = new()
               {
                  Name = Str(reader, "Name") ?? string.Empty,
                  ApplicationName = Str(reader, "ApplicationName"),
                  Status = PortStatus(Int(reader, "Status")),
                  Filter = Filter(Str(reader, "FilterXml"))
               };

               group.Description = FreeText(scanner, model, "Send port group", group.Name, Str(reader, "Description"));

               byName[group.Name] = group;
               model.SendPortGroups.Add(group);
            }
         }

         // Built from the send ports already in the model, so this step depends on
         // ReadSendPortsAsync. ToDictionary throws ArgumentException if two send ports share a
         // name.
         Dictionary<string, BizTalkSendPortModel> sendPortsByName = model.SendPorts.ToDictionary(p => p.Name, StringComparer.Ordinal);
         // Rows arrive ordered by group name and then by member sequence. Sort never reorders a
         // group's SendPortNames, so this query order is the stored member order.
         await using SqlDataReader r2 = await ExecuteAsync(connection, Sql.SendPortGroupMembers, ct);
         while (await r2.ReadAsync(ct))
         {
            string groupName = Str(r2, "GroupName") ?? string.Empty;
            string sendPortName = Str(r2, "SendPortName") ?? string.Empty;

            // Each side is updated on its own. A member whose group is unknown still records the
            // group name on the port, and the reverse also holds.
            if (byName.TryGetValue(groupName, out BizTalkSendPortGroupModel? group))
            {
               group.SendPortNames.Add(sendPortName);
            }

            if (sendPortsByName.TryGetValue(sendPortName, out BizTalkSendPortModel? port))
            {
               port.SendPortGroupNames.Add(groupName);
            }
         }
      }

      /// <summary>
      /// Reads orchestrations, their ports, activations and invocations, and then their
      /// subscriptions from stored cabinets. The three lookups built here let each later pass reach
      /// its parent by id.
      /// </summary>
      private async Task ReadOrchestrationsAsync(SqlConnection connection, BizTalkEnvironmentModel model, SensitiveValueScanner scanner, CancellationToken ct)
      {
         Dictionary<int, BizTalkOrchestrationModel> byId = new();
         // Groups orchestrations by assembly, so each assembly's cabinet is looked up once and
         // then applied to every orchestration in it.
         Dictionary<int, List<BizTalkOrchestrationModel>> byAssemblyId = new();
         // Activation rows carry only a port id, so they need this lookup to find their port.
         Dictionary<int, BizTalkOrchestrationPortModel> portsById = new();
         await using (SqlDataReader reader = await ExecuteAsync(connection, Sql.Orchestrations, ct))
         {
            while (await reader.ReadAsync(ct))
            {
               BizTalkOrchestrationModel orchestration = new()
               {
                  Name = Str(reader, "Name") ?? string.Empty,
                  FullName = Str(reader, "FullName") ?? string.Empty,
                  ApplicationName = Str(reader, "ApplicationName"),
                  AssemblyName = Str(reader, "AssemblyName"),
                  Status = Int(reader, "Status") switch
                  {
                     1 => BizTalkOrchestrationStatus.Unenlisted,
                     2 => BizTalkOrchestrationStatus.Enlisted,
                     3 => BizTalkOrchestrationStatus.Started,
                     _ => BizTalkOrchestrationStatus.Unknown
                  },
                  HostName = Str(reader, "HostName")
               };

               orchestration.Description = FreeText(scanner, model, "Orchestration", orchestration.FullName, Str(reader, "Description"));

               // Keyed by the orchestration's own id, which the port and invocation rows carry as
               // OrchestrationId.
               byId[Int(reader, "Id")] = orchestration;

               int assemblyId = Int(reader, "AssemblyId");
               if (!byAssemblyId.TryGetValue(assemblyId, out List<BizTalkOrchestrationModel>? orchestrations))
               {
                  orchestrations = new List<BizTalkOrchestrationModel>();
                  byAssemblyId[assemblyId] = orchestrations;
               }

               orchestrations.Add(orchestration);
               model.Orchestrations.Add(orchestration);
            }
         }

         // One row per orchestration port, including its optional binding. Rows for an
         // orchestration not read above are skipped.
         await using (SqlDataReader reader = await ExecuteAsync(connection, Sql.OrchestrationPorts, ct))
         {
            while (await reader.ReadAsync(ct))
            {
               if (!byId.TryGetValue(Int(reader, "OrchestrationId"), out BizTalkOrchestrationModel? orchestration))
               {
                  continue;
               }

               BizTalkOrchestrationPortModel port = new()
               {
                  Name = Str(reader, "Name") ?? string.Empty,
                  Polarity = Int(reader, "Polarity") switch
                  {
                     1 => BizTalkPortPolarity.Receiver,
                     2 => BizTalkPortPolarity.Sender,
                     _ => BizTalkPortPolarity.Unknown
                  },
                  BindingKind = Int(reader, "BindingOption") switch
                  {
                     1 => BizTalkPortBindingKind.Direct,
                     3 => BizTalkPortBindingKind.LogicalDynamic,
                     4 => BizTalkPortBindingKind.Logical,
                     _ => BizTalkPortBindingKind.Unknown
                  },
                  BoundReceivePortName = Str(reader, "ReceivePortName"),
                  BoundSendPortName = Str(reader, "SendPortName"),
                  BoundSendPortGroupName = Str(reader, "SendPortGroupName")
               };

               // An activation row that names this port id is attached to this model.
               portsById[Int(reader, "PortId")] = port;
               orchestration.Ports.Add(port);
            }
         }

         // The query is DISTINCT and LEFT JOINs the message type. An operation with no matching
         // message type still appears, with a null MessageTypeFullName.
         await using (SqlDataReader reader = await ExecuteAsync(connection, Sql.OrchestrationActivations, ct))
         {
            while (await reader.ReadAsync(ct))
            {
               if (portsById.TryGetValue(Int(reader, "PortId"), out BizTalkOrchestrationPortModel? port))
               {
                  port.Activations.Add(new BizTalkOrchestrationActivationModel
                  {
                     OperationName = Str(reader, "OperationName") ?? string.Empty,
                     MessageTypeFullName = Str(reader, "MessageType")
                  });
               }
            }
         }

         // Each invocation keeps the invoked orchestration's full name and the raw InvokeType
         // number. Rows for an unknown caller are skipped.
         await using (SqlDataReader reader = await ExecuteAsync(connection, Sql.OrchestrationInvocations, ct))
         {
            while (await reader.ReadAsync(ct))
            {
               if (byId.TryGetValue(Int(reader, "OrchestrationId"), out BizTalkOrchestrationModel? orchestration))
               {
                  orchestration.Invocations.Add(new BizTalkOrchestrationInvocationModel
                  {
                     InvokedOrchestrationFullName = Str(reader, "InvokedFullName") ?? string.Empty,
                     InvokeType = Int(reader, "InvokeType")
                  });
               }
            }
         }

         // Runs last because it needs the assembly grouping. It contains its own SQL failures on
         // the stored assembly table and leaves the catalogue data read above in place.
         await ReadOrchestrationSubscriptionsAsync(connection, model, byAssemblyId, ct);
      }

      /// <summary>Reads every deployed orchestration's correlations, send correlations and activation filter
      /// out of the stored assembly cabinet (adpl_sat.cabContent). Best-effort throughout: an assembly whose
      /// cabinet is missing, unreadable or unrecognized is left empty - the catalogue
      /// (bts_orchestration_port) stays the authoritative source for what an orchestration does receive on.</summary>
      private async Task ReadOrchestrationSubscriptionsAsync(SqlConnection connection, BizTalkEnvironmentModel model,
                                                             Dictionary<int, List<BizTalkOrchestrationModel>> byAssemblyId, CancellationToken ct)
      {
         // No orchestrations means no assembly to look up, so no query runs at all.
         if (byAssemblyId.Count == 0)
         {
            return;
         }

         // Per assembly id, this holds the subscriptions either remembered by the reader or
         // freshly read from a cabinet.
         Dictionary<int, BizTalkAssemblySubscriptions> read = new();
         try
         {
            // A cheap pass first: it gets the version keys and fills read with every remembered
            // result.
            Dictionary<int, string> versionKeys = await ReadAssemblyVersionsAsync(connection, model, read, ct);
            // The cabinet query, which fetches the binary contents, runs only when some assembly
            // with a cabinet has no remembered result. For example, if assemblies 4 and 9 both
            // have keys and only 4 is remembered, the query runs and only 9's cabinet is passed to
            // the reader.
            if (versionKeys.Keys.Any(assemblyId => !read.ContainsKey(assemblyId)))
            {
               await using SqlDataReader reader = await ExecuteAsync(connection, Sql.OrchestrationAssemblyCabinets, ct);
               while (await reader.ReadAsync(ct))
               {
                  int assemblyId = Int(reader, "AssemblyId");
                  // This also ignores a second cabinet row for the same assembly: once read holds
                  // an id, later rows for it are skipped.
                  if (read.ContainsKey(assemblyId) || !versionKeys.TryGetValue(assemblyId, out string versionKey))
                  {
                     continue;                         // resolved remembered, or no cabinet at all
                  }

                  int cabinetOrdinal = reader.GetOrdinal("Cabinet");
                  // A null cabinet is passed on as null rather than skipped. The bytes go to the
                  // reader together with their version key.
                  read[assemblyId] = _subscriptions.Read(versionKey, reader.IsDBNull(cabinetOrdinal) ? null : (byte[])reader.GetValue(cabinetOrdinal));
               }
            }
         }
         catch (SqlException ex)
         {
            // Only SqlException is caught here, for example when the login lacks SELECT on
            // adpl_sat. Any other exception leaves the method.
            _logger?.LogWarning(ex, "BizTalk Article extraction {EnvironmentKey}: the stored assemblies (adpl_sat) could not be read; " +
               "orchestration activation filters and correlated receives are left out.", model.EnvironmentKey);
            // Every orchestration is marked as not read, including those whose assemblies were
            // already resolved from memory. The early return also skips publish message type
            // resolution.
            foreach (BizTalkOrchestrationModel orchestration in byAssemblyId.Values.SelectMany(o => o))
            {
               BizTalkOrchestrationSubscriptionReader.NotRead(orchestration, "the stored assemblies could not be read from the management database (the SQL login needs SELECT on adpl_sat)");
            }

            return;
         }

         // Applied per orchestration, so all orchestrations of one assembly get the same
         // subscriptions.
         foreach ((int assemblyId, List<BizTalkOrchestrationModel> orchestrations) in byAssemblyId)
         {
            // An assembly absent from read, for example one with no cabinet, leaves assembly at
            // its default value, and Apply receives it as such.
            read.TryGetValue(assemblyId, out BizTalkAssemblySubscriptions assembly);
            foreach (BizTalkOrchestrationModel orchestration in orchestrations)
            {
               BizTalkOrchestrationSubscriptionReader.Apply(orchestration, assembly);
            }
         }

         // Runs after Apply because it reads the publishes the orchestrations carry at this point.
         await ReadPublishedMessageTypesAsync(connection, byAssemblyId.Values.SelectMany(o => o).ToList(), ct);
      }

      /// <summary>Reads the version key of every orchestration bearing assembly that has a stored cabinet, and
      /// fills <paramref name="read"/> with what the subscription reader already remembers for that key.</summary>
      private async Task<Dictionary<int, string>> ReadAssemblyVersionsAsync(SqlConnection connection, BizTalkEnvironmentModel model,
                                                                            Dictionary<int, BizTalkAssemblySubscriptions> read, CancellationToken ct)
      {
         // Version first: the version key (server | assembly | last modified | cabinet length)
         // is enough to answer "is the moniker graph already known" with nothing more than the
         // assembly's identity.
         Dictionary<int, string> versionKeys = new();
         // One row per orchestration-bearing assembly. CabinetLength is null when the LEFT JOIN
         // finds no stored cabinet.
         await using SqlDataReader reader = await ExecuteAsync(connection, Sql.OrchestrationAssemblyVersions, ct);
         while (await reader.ReadAsync(ct))
         {
            int assemblyId = Int(reader, "AssemblyId");
            int modifiedOrdinal = reader.GetOrdinal("Modified");
            int lengthOrdinal = reader.GetOrdinal("CabinetLength");
            // A repeated assembly id is skipped as well, so the first row's length and date form
            // that assembly's key.
            if (reader.IsDBNull(lengthOrdinal) || versionKeys.ContainsKey(assemblyId))
            {
               continue;                         // no stored cabinet - catalogue only
            }

            // The same for every row: server and database joined by a slash, for example "srv" and
            // "mgmt" give "srv/mgmt".
            string virtualPath = string.Concat(model.ManagementServerName, "/", model.ManagementDatabaseName);
            string assemblyFullName = Str(reader, "AssemblyFullName") ?? string.Empty;
            // A null modification date is passed as null, not as a default date.
            DateTime? lastModified = reader.IsDBNull(modifiedOrdinal) ? null : reader.GetDateTime(modifiedOrdinal);
            // DATALENGTH can come back as int or bigint depending on the column type, so the value
            // is converted rather than read with a typed getter.
            string versionKey = BizTalkOrchestrationSubscriptionReader.VersionKey(virtualPath, assemblyFullName, lastModified,
               Convert.ToInt64(reader.GetValue(lengthOrdinal), CultureInfo.InvariantCulture));
            versionKeys[assemblyId] = versionKey;
            // A remembered result goes into read right away, which lets the caller skip fetching
            // that cabinet.
            if (_subscriptions.TryGetRemembered(versionKey, out BizTalkAssemblySubscriptions remembered))
            {
               read[assemblyId] = remembered;
            }
         }

         return versionKeys;
      }

      /// <summary>
      /// Resolves each orchestration publish's .NET message type to the BizTalk message type of the
      /// deployed schema with that CLR type.
      /// </summary>
      private async Task ReadPublishedMessageTypesAsync(SqlConnection connection, List<BizTalkOrchestrationModel> orchestrations, CancellationToken ct)
      {
         // Only publishes that carry a .NET type name can be resolved. When there are none, the
         // schema query is skipped.
         List<BizTalkOrchestrationPublishModel> publishes = orchestrations.SelectMany(o => o.Publishes).Where(p => !string.IsNullOrEmpty(p.MessageTypeFullName)).ToList();
         if (publishes.Count == 0)
         {
            return;
         }

         // The keys are ordinal, so CLR type names must match exactly, including case.
         Dictionary<string, string> byClrType = new(StringComparer.Ordinal);

         await using (SqlDataReader reader = await ExecuteAsync(connection, Sql.SchemaMessageTypes, ct))
         {
            while (await reader.ReadAsync(ct))
            {
               string? clr = Str(reader, "ClrType");
               string? messageType = Str(reader, "MessageType");
               if (!string.IsNullOrEmpty(clr) && !string.IsNullOrEmpty(messageType))
               {
                  // TryAdd keeps the first schema row for a CLR type. When several deployed
                  // schemas share one type name, row order decides which message type wins.
                  byClrType.TryAdd(clr, messageType);
               }
            }
         }

         foreach (BizTalkOrchestrationPublishModel publish in publishes)
         {
            // A type with no deployed schema gets null. For example, "Ns.Schemas.Order" matches
            // the row whose namespace is "Ns.Schemas" and whose type name is "Order".
            publish.BizTalkMessageType = byClrType.GetValueOrDefault(publish.MessageTypeFullName!);
         }
      }

      /* Filters and configuration --------------------------------------------- */

      private static BizTalkFilterModel Filter(string? filterXml)
      {
         // The model is created empty first. A filter whose groups all come back without
         // statements therefore yields a model with no groups, never null.
         BizTalkFilterModel filter = new();
         BizTalkSubscriptionFilterDto dto = BizTalkSubscriptionFilterParser.Parse(filterXml);

         // Groups are copied in parser order, and each group's statements stay together.
         foreach (BizTalkFilterGroupDto group in dto.Groups)
         {
            BizTalkFilterGroupModel copy = new();
            foreach (BizTalkFilterStatementDto statement in group.Statements)
            {
               copy.Statements.Add(new BizTalkFilterStatementModel
               {
                  Property = statement.Property,
                  Operator = statement.Operator,
                  OperatorSymbol = statement.Operator switch
                  {
                     0 => "==",
                     1 => "<",
                     2 => "<=",
                     3 => ">",
                     4 => ">=",
                     5 => "!=",
                     6 => "Exists",
                     _ => statement.OperatorSymbol
                  },
                  Value = statement.Operator == 6 ? null : statement.Value
               });
            }

            // A group with no statements is dropped rather than kept as an empty entry.
            if (copy.Statements.Count > 0)
            {
               filter.Groups.Add(copy);
            }
         }

         return filter;
      }

      private static void PipelineConfiguration(SensitiveValueScanner scanner, BizTalkEnvironmentModel model,
         string artifactKind, string? artifactName, string? pipelineDataXml, List<BizTalkPipelineInstanceComponentModel> target)
      {
         // Each stage and component the parser returns is visited in parser order. Components only
         // enter target when they carry properties.
         foreach (BizTalkPipelineStageDto stage in BizTalkPipelineDefinitionParser.Parse(pipelineDataXml))
         {
            foreach (BizTalkPipelineComponentDto component in stage.Components)
            {
               if (component.Properties is null || component.Properties.Count == 0)
               {
                  continue;                     // empty <Property /> - no values to carry
               }

               // ComponentTypeName takes the parser's RawName as it is, and the stage name comes
               // from the parsed stage.
               BizTalkPipelineInstanceComponentModel copy = new() { StageName = stage.StageName, ComponentTypeName = component.RawName };
               foreach (KeyValuePair<string, string?> property in component.Properties)
               {
                  // Each property goes through the scanner, which returns it masked or unchanged.
                  // A masked property is recorded by its key against the artifact.
                  BizTalkConfigurationPropertyModel masked = scanner.Property(property.Key, property.Value);
                  if (masked.IsMasked)
                  {
                     model.SensitiveData.Add(artifactKind, artifactName, "pipeline configuration", $"property \"{property.Key}\"", false);
                  }

                  copy.Properties.Add(masked);
               }

               // Ordinal name order within a component keeps two environments' lists aligned. The
               // components themselves stay in parser order.
               copy.Properties.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
               target.Add(copy);
            }
         }
      }

      private static void AdapterConfiguration(SensitiveValueScanner scanner, BizTalkEnvironmentModel model,
         string artifactKind, string? artifactName, string? configurationXml, List<BizTalkConfigurationPropertyModel> target)
      {
         // Null, empty or whitespace-only configuration adds nothing to target.
         if (string.IsNullOrWhiteSpace(configurationXml))
         {
            return;
         }

         XDocument document;
         try
         {
            document = XDocument.Parse(configurationXml);
         }
         catch (System.Xml.XmlException)
         {
            // Not XML (rare). Keep it, masked, as one opaque value.
            string masked = scanner.MaskFreeText(configurationXml, out int lost);
            // MaskFreeText reports how many fragments it replaced. Any count above zero records
            // one finding for the whole text.
            if (lost > 0)
            {
               model.SensitiveData.Add(artifactKind, artifactName, "adapter configuration", "secret-like text", false);
            }

            // The fallback is a single property named Configuration that holds the masked text.
            target.Add(new BizTalkConfigurationPropertyModel { Name = "Configuration", Value = masked, IsMasked = lost > 0 });
            return;
         }

         // Only leaf elements become properties, named by their local name without a namespace.
         // Parents are ignored, so nested settings are flattened and two leaves with the same
         // local name both appear. For example, a root holding Uri and Password leaves yields the
         // properties Uri and Password.
         foreach (XElement element in document.Descendants().Where(e => !e.HasElements))
         {
            BizTalkConfigurationPropertyModel property = scanner.Property(element.Name.LocalName, element.Value);
            if (property.IsMasked)
            {
               model.SensitiveData.Add(artifactKind, artifactName, "adapter configuration", $"property \"{element.Name.LocalName}\"", false);
            }

            target.Add(property);
         }

         // Sorted by ordinal name after every leaf is added. The sort also covers any entries
         // already in target.
         target.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
      }

      /// <summary>
      /// Masks embedded credentials in an address and records that it did.
      /// </summary>
      private static string? Address(SensitiveValueScanner scanner, BizTalkEnvironmentModel model, string artifactKind, string? artifactName, string? address)
      {
         // hadPassword decides whether a finding is recorded. The masked address is returned
         // either way, and a null address is handed to the scanner as it is.
         string? masked = scanner.MaskAddress(address, out bool hadPassword);
         if (hadPassword)
         {
            model.SensitiveData.Add(artifactKind, artifactName, "address", "credentials in the address", false);
         }
         return masked;
      }

      private static string? FreeText(SensitiveValueScanner scanner, BizTalkEnvironmentModel model, string artifactKind, string? artifactName, string? text)
      {
         // replaced counts the masked fragments. For example, 3 gives the note "3 secret-like
         // fragments" and 1 gives "a secret-like fragment". The last argument is true here and
         // false in the other recorders.
         string masked = scanner.MaskFreeText(text, out int replaced);
         if (replaced > 0)
         {
            model.SensitiveData.Add(artifactKind, artifactName, "description", replaced == 1 ? "a secret-like fragment" : $"{replaced} secret-like fragments", true);
         }

         return masked;
      }

      private static void Sort(BizTalkEnvironmentModel model)
      {
         // Top-level lists sort by the name or full name that environments are compared on. Nested
         // lists sort by their stored sequence where they have one.
         model.Applications.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
         foreach (BizTalkApplicationModel application in model.Applications)
         {
            application.ReferencedApplicationNames.Sort(StringComparer.Ordinal);
         }

         model.Hosts.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
         model.Maps.Sort((a, b) => string.CompareOrdinal(a.FullName, b.FullName));

         model.Pipelines.Sort((a, b) => string.CompareOrdinal(a.FullName, b.FullName));
         foreach (BizTalkPipelineModel pipeline in model.Pipelines)
         {
            // Stage and component order follows the sequences read from the database, not the
            // order rows arrived in.
            pipeline.Stages.Sort((a, b) => a.Sequence.CompareTo(b.Sequence));
            foreach (BizTalkPipelineStageModel stage in pipeline.Stages)
            {
               stage.Components.Sort((a, b) => a.Sequence.CompareTo(b.Sequence));
            }
         }

         model.ReceivePorts.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
         foreach (BizTalkReceivePortModel port in model.ReceivePorts)
         {
            // Locations have no sequence, so they are ordered by name.
            port.Locations.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
            port.InboundMaps.Sort((a, b) => a.Sequence.CompareTo(b.Sequence));
            port.OutboundMaps.Sort((a, b) => a.Sequence.CompareTo(b.Sequence));
         }

         model.SendPorts.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
         foreach (BizTalkSendPortModel port in model.SendPorts)
         {
            port.InboundMaps.Sort((a, b) => a.Sequence.CompareTo(b.Sequence));
            port.OutboundMaps.Sort((a, b) => a.Sequence.CompareTo(b.Sequence));
            // Only the port side of group membership is sorted here. A group's member list keeps
            // the query's sequence order.
            port.SendPortGroupNames.Sort(StringComparer.Ordinal);
         }

         // Groups are ordered by name, but their SendPortNames are left as they are.
         model.SendPortGroups.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));

         model.Orchestrations.Sort((a, b) => string.CompareOrdinal(a.FullName, b.FullName));
         foreach (BizTalkOrchestrationModel orchestration in model.Orchestrations)
         {
            // Orchestration ports are ordered by name, and activations within each port by
            // operation name.
            orchestration.Ports.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
            foreach (BizTalkOrchestrationPortModel port in orchestration.Ports)
            {
               port.Activations.Sort((a, b) => string.CompareOrdinal(a.OperationName, b.OperationName));
            }

            // Invocations are ordered by the invoked orchestration's full name. InvokeType does
            // not take part in the ordering.
            orchestration.Invocations.Sort((a, b) => string.CompareOrdinal(a.InvokedOrchestrationFullName, b.InvokedOrchestrationFullName));
         }
      }

      private async Task<SqlDataReader> ExecuteAsync(SqlConnection connection, string sql, CancellationToken ct)
      {
         // Each query text has its listed tables qualified with the scope's database path. A table
         // that a query uses must appear in MgmtTableNames to be part of the list handed to the
         // qualifier.
         SqlCommand command = connection.CreateCommand();
         command.CommandText = BizTalkSqlQualifier.QualifyTableReferences(sql, _scope.MgmtDatabasePath, MgmtTableNames);
         // Two minutes per query, given in seconds as SqlCommand expects.
         command.CommandTimeout = 120;

         // The caller owns the returned reader and must dispose it before running the next query
         // on this connection.
         SqlDataReader reader = await command.ExecuteReaderAsync(ct);
         return reader;
      }

      private static string? Str(SqlDataReader reader, string column)
      {
         // GetOrdinal throws if the alias is absent, so renaming a column alias in Sql means
         // renaming it here too. This holds for all four column helpers.
         int ordinal = reader.GetOrdinal(column);
         // Any column type is turned into its invariant-culture string, and DBNull gives null.
         return reader.IsDBNull(ordinal) ? null : Convert.ToString(reader.GetValue(ordinal), CultureInfo.InvariantCulture);
      }

      private static int Int(SqlDataReader reader, string column)
      {
         int ordinal = reader.GetOrdinal(column);
         // DBNull reads as 0, which every kind and status switch above maps to Unknown. Priority
         // and retry values read 0 as well.
         return reader.IsDBNull(ordinal) ? 0 : Convert.ToInt32(reader.GetValue(ordinal), CultureInfo.InvariantCulture);
      }

      private static bool Bool(SqlDataReader reader, string column)
      {
         int ordinal = reader.GetOrdinal(column);
         // Null reads as false.
         if (reader.IsDBNull(ordinal))
         {
            return false;
         }

         object value = reader.GetValue(ordinal);
         // bit columns arrive as bool. Other numeric types count as true when nonzero, for example
         // a tinyint 1 or an int 2.
         return value is bool b ? b : Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
      }

      private static string? TimeOfDay(SqlDataReader reader, string column)
      {
         int ordinal = reader.GetOrdinal(column);
         if (reader.IsDBNull(ordinal))
         {
            return null;
         }

         // The column is DATETIME with an agreed dummy date - only the time is meaningful.
         object value = reader.GetValue(ordinal);
         // A DATETIME keeps only the hour and minute in 24-hour form, for example 14:30:59 gives
         // "14:30". Any other type is converted to a string as it is.
         return value is DateTime dt ? dt.ToString("HH:mm", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// Every alias here is read by name through Str, Int, Bool or GetOrdinal, so an alias and the
      /// code that reads it must change together. Table names are left unqualified, because
      /// ExecuteAsync qualifies them.
      /// </summary>
      private static class Sql
      {
         public const string Applications = @"SELECT a.nvcName AS Name, a.nvcDescription AS Description, a.isSystem AS IsSystem
FROM bts_application a;";

         public const string ApplicationReferences = @"SELECT a.nvcName AS Name, r.nvcName AS ReferencedName
FROM bts_application_reference ar
INNER JOIN bts_application a ON a.nID = ar.nApplicationID
INNER JOIN bts_application r ON r.nID = ar.nReferencedApplicationID;";

         public const string Hosts = @"SELECT h.Name, h.HostType, h.HostTracking, h.IsHost32BitOnly
FROM adm_Host h;";

         /// <summary>
         /// FullName turns a null spec name into an empty string, so one missing side still gives a
         /// name like " -&gt; B.Out". OUTER APPLY with TOP 1 takes one document spec per name, and
         /// an empty or unmatched message type falls back to the spec name.
         /// </summary>
         public const string Maps = @"SELECT m.id AS MapId,
       ISNULL(m.indoc_docspec_name, N'') + N' -> ' + ISNULL(m.outdoc_docspec_name, N'') AS FullName,
       COALESCE(NULLIF(dsIn.msgtype, N''), m.indoc_docspec_name) AS SourceSchema,
       COALESCE(NULLIF(dsOut.msgtype, N''), m.outdoc_docspec_name) AS TargetSchema,
       m.description AS Description,
       a.nvcName AS ApplicationName
FROM bt_MapSpec m
INNER JOIN bts_assembly asm ON asm.nID = m.assemblyid
INNER JOIN bts_application a ON a.nID = asm.nApplicationID
OUTER APPLY (SELECT TOP 1 dsi.msgtype FROM bt_DocumentSpec dsi WHERE dsi.docspec_name = m.indoc_docspec_name) dsIn
OUTER APPLY (SELECT TOP 1 dso.msgtype FROM bt_DocumentSpec dso WHERE dso.docspec_name = m.outdoc_docspec_name) dsOut;";

         /// <summary>
         /// A pipeline counts as a system pipeline when either its assembly or its application is
         /// flagged as system. ISNULL treats a missing flag as not set.
         /// </summary>
         public const string Pipelines = @"SELECT p.Id, p.Name, p.FullyQualifiedName AS FullName, p.Category, p.nvcDescription AS Description,
       a.nvcName AS ApplicationName,
       CASE WHEN ISNULL(asm.nSystemAssembly, 0) <> 0 OR ISNULL(a.isSystem, 0) <> 0 THEN 1 ELSE 0 END AS IsSystem
FROM bts_pipeline p
INNER JOIN bts_assembly asm ON asm.nID = p.nAssemblyID
INNER JOIN bts_application a ON a.nID = asm.nApplicationID;";

         /// <summary>
         /// One row per component per stage per pipeline. A stage with no components yields no row
         /// because of the inner joins.
         /// </summary>
         public const string PipelineStages = @"SELECT pc.PipelineID AS PipelineId, s.Name AS StageName, pc.Sequence AS StageSequence,
       c.Name AS ComponentName, c.TypeName, sc.Sequence AS ComponentSequence
FROM bts_pipeline_config pc
INNER JOIN bts_pipeline_stage s ON s.Id = pc.StageID
INNER JOIN bts_stage_config sc ON sc.StageID = s.Id
INNER JOIN bts_component c ON c.Id = sc.CompID;";

         public const string ReceivePorts = @"SELECT rp.nvcName AS Name, a.nvcName AS ApplicationName, rp.nvcDescription AS Description,
       rp.bTwoWay AS IsTwoWay, rp.nTracking AS Tracking, rp.bRouteFailedMessage AS RoutesFailedMessages
FROM bts_receiveport rp
INNER JOIN bts_application a ON a.nID = rp.nApplicationID;";

         /// <summary>
         /// The pipeline data and adapter configuration columns are cast to NVARCHAR(MAX), so Str
         /// reads them as text for the XML parsers. Adapter, host and pipeline joins are LEFT, so a
         /// location without them still appears.
         /// </summary>
         public const string ReceiveLocations = @"SELECT rl.Name, rp.nvcName AS ReceivePortName, rl.InboundTransportURL AS Address, ad.Name AS AdapterName,
       rl.Disabled, rl.IsPrimary, h.Name AS HostName, rl.Comment AS Description,
       recvPl.Name AS ReceivePipelineName, sendPl.Name AS SendPipelineName,
       CAST(rl.ReceivePipelineData AS NVARCHAR(MAX)) AS ReceivePipelineData,
       CAST(rl.SendPipelineData AS NVARCHAR(MAX)) AS SendPipelineData,
       CAST(rl.CustomCfg AS NVARCHAR(MAX)) AS AdapterConfiguration
FROM adm_ReceiveLocation rl
INNER JOIN bts_receiveport rp ON rp.nID = rl.ReceivePortId
LEFT JOIN adm_Adapter ad ON ad.Id = rl.AdapterId
LEFT JOIN adm_ReceiveHandler rh ON rh.Id = rl.ReceiveHandlerId
LEFT JOIN adm_Host h ON h.Id = rh.HostId
LEFT JOIN bts_pipeline recvPl ON recvPl.Id = rl.ReceivePipelineId
LEFT JOIN bts_pipeline sendPl ON sendPl.Id = rl.SendPipelineId;";

         public const string ReceivePortMaps = @"SELECT rp.nvcName AS PortName, rt.uidTransformGUID AS MapId, rt.bTransmit AS IsOutbound, rt.nSequence AS Sequence
FROM bts_receiveport_transform rt
INNER JOIN bts_receiveport rp ON rp.nID = rt.nReceivePortID;";

         public const string SendPorts = @"SELECT sp.nvcName AS Name, a.nvcName AS ApplicationName, sp.nvcDescription AS Description,
       sp.bDynamic AS IsDynamic, sp.bTwoWay AS IsTwoWay, sp.nPortStatus AS Status, sp.nTracking AS Tracking,
       sp.bRouteFailedMessage AS RoutesFailedMessages, sp.bStopSendingOnFailure AS StopsSendingOnFailure,
       sp.nPriority AS Priority, sp.nvcFilter AS FilterXml,
       sendPl.Name AS SendPipelineName, recvPl.Name AS ReceivePipelineName,
       CAST(sp.nvcSendPipelineData AS NVARCHAR(MAX)) AS SendPipelineData,
       CAST(sp.nvcReceivePipelineData AS NVARCHAR(MAX)) AS ReceivePipelineData
FROM bts_sendport sp
INNER JOIN bts_application a ON a.nID = sp.nApplicationID
LEFT JOIN bts_pipeline sendPl ON sendPl.Id = sp.nSendPipelineID
LEFT JOIN bts_pipeline recvPl ON recvPl.Id = sp.nReceivePipelineID;";

         /// <summary>
         /// The adapter, handler and host are LEFT JOINed, so a transport row with none of them
         /// still arrives, with null names. The empty-backup check relies on that.
         /// </summary>
         public const string SendPortTransports = @"SELECT sp.nvcName AS SendPortName, spt.bIsPrimary AS IsPrimary, spt.nvcAddress AS Address, ad.Name AS AdapterName,
       h.Name AS HostName, spt.nRetryCount AS RetryCount, spt.nRetryInterval AS RetryInterval,
       spt.bOrderedDelivery AS OrderedDelivery, spt.bIsServiceWindow AS HasServiceWindow,
       spt.dtFromTime AS FromTime, spt.dtToTime AS ToTime,
       CAST(spt.nvcTransportTypeData AS NVARCHAR(MAX)) AS AdapterConfiguration
FROM bts_sendport_transport spt
INNER JOIN bts_sendport sp ON sp.nID = spt.nSendPortID
LEFT JOIN adm_Adapter ad ON ad.Id = spt.nTransportTypeId
LEFT JOIN adm_SendHandler sh ON sh.Id = spt.nSendHandlerID
LEFT JOIN adm_Host h ON h.Id = sh.HostId;";

         public const string SendPortMaps = @"SELECT sp.nvcName AS PortName, st.uidTransformGUID AS MapId, st.bReceive AS IsInbound, st.nSequence AS Sequence
FROM bts_sendport_transform st
INNER JOIN bts_sendport sp ON sp.nID = st.nSendPortID;";

         public const string SendPortGroups = @"SELECT spg.nvcName AS Name, a.nvcName AS ApplicationName, spg.nPortStatus AS Status, spg.nvcDescription AS Description, spg.nvcFilter AS FilterXml
FROM bts_sendportgroup spg
INNER JOIN bts_application a ON a.nID = spg.nApplicationID;";

         /// <summary>
         /// The ORDER BY gives each group's member list its stored order, because Sort leaves that
         /// list untouched.
         /// </summary>
         public const string SendPortGroupMembers = @"SELECT spg.nvcName AS GroupName, sp.nvcName AS SendPortName, m.nSequence AS Sequence
FROM bts_spg_sendport m
INNER JOIN bts_sendportgroup spg ON spg.nID = m.nSendPortGroupID
INNER JOIN bts_sendport sp ON sp.nID = m.nSendPortID
ORDER BY spg.nvcName, m.nSequence;";

         public const string Orchestrations = @"SELECT o.nID AS Id, o.nAssemblyID AS AssemblyId, o.nvcName AS Name, o.nvcFullName AS FullName, a.nvcName AS ApplicationName,
       asm.nvcName AS AssemblyName, o.nvcDescription AS Description, o.nOrchestrationStatus AS Status, h.Name AS HostName
FROM bts_orchestration o
INNER JOIN bts_assembly asm ON asm.nID = o.nAssemblyID
INNER JOIN bts_application a ON a.nID = asm.nApplicationID
LEFT JOIN adm_Host h ON h.Id = o.nAdminHostID;";

         /// <summary>
         /// One row per port and binding row. The three bound names come from separate LEFT JOINs
         /// on the binding's ids.
         /// </summary>
         public const string OrchestrationPorts = @"SELECT op.nID AS PortId, op.nOrchestrationID AS OrchestrationId, op.nvcName AS Name, op.nPolarity AS Polarity,
       op.nBindingOption AS BindingOption, rp.nvcName AS ReceivePortName, sp.nvcName AS SendPortName, spg.nvcName AS SendPortGroupName
FROM bts_orchestration_port op
LEFT JOIN bts_orchestration_port_binding opb ON opb.nOrcPortID = op.nID
LEFT JOIN bts_receiveport rp ON rp.nID = opb.nReceivePortID
LEFT JOIN bts_sendport sp ON sp.nID = opb.nSendPortID
LEFT JOIN bts_sendportgroup spg ON spg.nID = opb.nSpgID;";

         /// <summary>
         /// The message type join is LEFT, so operations without one are kept, and DISTINCT removes
         /// duplicate port, operation and type rows.
         /// </summary>
         public const string OrchestrationActivations = @"SELECT DISTINCT pao.nPortID AS PortId, pto.nvcName AS OperationName, mt.nvcFullName AS MessageType
FROM bts_port_activation_operation pao
INNER JOIN bts_porttype_operation pto ON pto.nID = pao.nOperationID
LEFT JOIN bts_operation_msgtype omt ON omt.nOperationID = pto.nID AND omt.nType = 1
LEFT JOIN bts_messagetype mt ON mt.nID = omt.nMessageTypeID;";

         /// <summary>
         /// LEFT JOIN, so every orchestration assembly appears and a missing cabinet shows as a
         /// null CabinetLength. Both sides of the name comparison are forced to the database
         /// collation so they can be compared.
         /// </summary>
         public const string OrchestrationAssemblyVersions = @"SELECT asm.nID AS AssemblyId, asm.nvcFullName AS AssemblyFullName, asm.dtDateModified AS Modified, DATALENGTH(sat.cabContent) AS CabinetLength
FROM bts_assembly asm
LEFT JOIN adpl_sat sat ON sat.luid COLLATE DATABASE_DEFAULT = asm.nvcFullName COLLATE DATABASE_DEFAULT
WHERE asm.nID IN (SELECT o.nAssemblyID FROM bts_orchestration o);";

         /// <summary>
         /// INNER JOIN, so only assemblies that have a stored cabinet return rows. The same
         /// assembly filter as the version query keeps the two aligned.
         /// </summary>
         public const string OrchestrationAssemblyCabinets = @"SELECT asm.nID AS AssemblyId, sat.cabContent AS Cabinet
FROM bts_assembly asm
INNER JOIN adpl_sat sat ON sat.luid COLLATE DATABASE_DEFAULT = asm.nvcFullName COLLATE DATABASE_DEFAULT
WHERE asm.nID IN (SELECT o.nAssemblyID FROM bts_orchestration o);";

         /// <summary>
         /// If clr_namespace is null the concatenation gives null, and the C# side skips such rows.
         /// </summary>
         public const string SchemaMessageTypes = @"SELECT ds.clr_namespace + N'.' + ds.clr_typename AS ClrType, ds.msgtype AS MessageType
FROM bt_DocumentSpec ds
WHERE ds.clr_typename IS NOT NULL AND ds.msgtype IS NOT NULL;";

         /// <summary>
         /// INNER JOIN, so an invocation whose target orchestration row is absent is dropped.
         /// </summary>
         public const string OrchestrationInvocations = @"SELECT inv.nOrchestrationID AS OrchestrationId, o2.nvcFullName AS InvokedFullName, inv.nInvokeType AS InvokeType
FROM bts_orchestration_invocation inv
INNER JOIN bts_orchestration o2 ON o2.nID = inv.nInvokedOrchestrationID;";
      }
   }
}
