/*
 * Builds, on each call, a fresh ordered list of directed (source, target) MapType pairs and
 * returns it as an immutable list. The pairs go into one mutable list in three stages: a base set,
 * a block added only when contracts are on, and a trailing set added in every case. Nothing is
 * cached or shared between calls, so two calls with the same flag give equal but separate lists.
 */
#nullable enable

using System.Collections.Generic;
using System.Collections.Immutable;
using Gallerel.Libraries.DAL.Log.Helpers;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.DAL.Helpers
{
	/// <summary>
	/// Only the static method below is declared here, and it reads no instance or base-class state.
	/// </summary>
	public partial class RepositoryRelationsHelper: FlowSearchHelper
	{
		/// <summary>
		/// The result's first element is the source of a link and Dependency is its target. Without
		/// contracts it holds 52 base pairs plus 44 trailing pairs, 96 in all. With contracts the 9
		/// extra pairs sit between the two groups, giving 105.
		/// </summary>
		public static ImmutableList<(MapType MapType, MapType Dependency)> CreateRelationStructure(bool useContracts)
		{
			// The local tuple names From and To differ from the return type's MapType and
			// Dependency. Tuple element names are not part of the type, so the conversion at the
			// end keeps each pair's values in place: From becomes MapType and To becomes
			// Dependency. No check removes duplicates, and (Process, Process) links a kind to
			// itself.
			List<(MapType From, MapType To)> dependencies =
			[
				(MapType.LogicalOperation, MapType.ExecutionInstance),
				(MapType.ExecutionInstance, MapType.Message),

				(MapType.Message, MapType.Artifact),
				(MapType.Artifact, MapType.Context),

				(MapType.Artifact, MapType.Properties),
				(MapType.Message, MapType.Data),
				(MapType.Message, MapType.ErrorData),
				(MapType.ErrorData, MapType.ErrorProperties),
				(MapType.Message, MapType.ErrorProperties),

				(MapType.LogicalOperation, MapType.Environment),
				(MapType.ExecutionInstance, MapType.Environment),
				(MapType.Message, MapType.Environment),
				(MapType.ErrorData, MapType.Environment),
				(MapType.ErrorProperties, MapType.Environment),
				(MapType.Properties, MapType.Environment),
				(MapType.Context, MapType.Environment),

				(MapType.LogicalOperation, MapType.ProcessingServer),
				(MapType.ExecutionInstance, MapType.ProcessingServer),
				(MapType.Message, MapType.ProcessingServer),
				(MapType.Context, MapType.ProcessingServer),
				(MapType.Properties, MapType.ProcessingServer),
				(MapType.ErrorData, MapType.ProcessingServer),
				(MapType.ErrorProperties, MapType.ProcessingServer),
				(MapType.Environment, MapType.ProcessingServer),

				(MapType.LogicalOperation, MapType.Process),
				(MapType.ExecutionInstance, MapType.Process),
				(MapType.Message, MapType.Process),
				(MapType.Context, MapType.Process),
				(MapType.Properties, MapType.Process),
				(MapType.ErrorProperties, MapType.Process),
				(MapType.Process, MapType.Process),
				(MapType.Process, MapType.ProcessingServer),
				(MapType.Process, MapType.Environment),
				(MapType.Process, MapType.ProcessStep),
				(MapType.Process, MapType.ProcessTrigger),
				(MapType.ProcessStep, MapType.ProcessingServer),
				(MapType.ProcessTrigger, MapType.ProcessingServer),

				(MapType.LogicalOperation, MapType.ProcessGroup),
				(MapType.ExecutionInstance, MapType.ProcessGroup),
				(MapType.Message, MapType.ProcessGroup),
				(MapType.Context, MapType.ProcessGroup),
				(MapType.Properties, MapType.ProcessGroup),
				(MapType.ErrorProperties, MapType.ProcessGroup),

				(MapType.Profile, MapType.subscription),
				(MapType.Profile, MapType.ProcessingServer),

				(MapType.subscription, MapType.ExecutionInstance),
				(MapType.subscription, MapType.Message),
				(MapType.subscription, MapType.LogicalOperation),
				(MapType.subscription, MapType.ErrorProperties),
				(MapType.subscription, MapType.Process),
				(MapType.subscription, MapType.ProcessingServer),
				(MapType.subscription, MapType.Environment),
			];

			// When the flag is false, no pair anywhere in the result contains MapType.Server.
			if (useContracts)
			{
				// Eight of these pairs start at Server. The last one, (subscription, Server), is
				// the only way to reach Server from another kind.
				dependencies.AddRange(
				[
					(MapType.Server, MapType.Message),
					(MapType.Server, MapType.ExecutionInstance),
					(MapType.Server, MapType.Artifact),
					(MapType.Server, MapType.Data),
					(MapType.Server, MapType.Environment),
					(MapType.Server, MapType.ProcessGroup),
					(MapType.Server, MapType.Process),
					(MapType.Server, MapType.ProcessingServer),
					(MapType.subscription, MapType.Server)
				]);
			}

			// These pairs go after the optional block whatever the flag is. The contract pairs
			// therefore sit in the middle of the list, and the trailing pairs start at index 52
			// without contracts and at 61 with them.
			dependencies.AddRange(
			[
				(MapType.Data, MapType.Process),
				(MapType.Data, MapType.Environment),
				(MapType.Data, MapType.ProcessingServer),

				(MapType.ActivityInstance, MapType.Data),
				(MapType.ActivityInstance, MapType.Operation),
				(MapType.ActivityInstance, MapType.Protocol),
				(MapType.ActivityInstance, MapType.Schema),
				(MapType.ActivityInstance, MapType.Service),
				(MapType.ActivityInstance, MapType.Step),
				(MapType.ActivityInstance, MapType.ProcessingServer),
				(MapType.ActivityInstance, MapType.Endpoint),

				(MapType.Endpoint, MapType.Operation),
				(MapType.Endpoint, MapType.Protocol),
				(MapType.Endpoint, MapType.Data),
				(MapType.Endpoint, MapType.ProcessingServer),

				(MapType.Operation, MapType.Data),
				(MapType.Protocol, MapType.Data),
				(MapType.Operation, MapType.Process),
				(MapType.Protocol, MapType.Process),

				(MapType.Application, MapType.Module),
				(MapType.Application, MapType.Service),
				(MapType.Application, MapType.ServiceGroup),
				(MapType.Application, MapType.Action),
				(MapType.Application, MapType.ProcessingServer),

				(MapType.Module, MapType.Properties),
				(MapType.Module, MapType.Setting),
				(MapType.Module, MapType.ProcessingServer),

				(MapType.Service, MapType.ServiceGroup),
				(MapType.ServiceGroup, MapType.Resource),
				(MapType.Resource, MapType.Category),
				(MapType.Resource, MapType.ProcessingServer),
				(MapType.Context, MapType.Category),

				(MapType.Rule, MapType.Schema),
				(MapType.Rule, MapType.Context),

				(MapType.Workflow, MapType.Application),
				(MapType.Workflow, MapType.ActivityInstance),
				(MapType.Workflow, MapType.Step),
				(MapType.Workflow, MapType.Profile),

				(MapType.Trigger, MapType.Workflow),
				(MapType.Schedule, MapType.Workflow),
				(MapType.Template, MapType.Workflow),
				(MapType.TemplateVersion, MapType.Template),

				(MapType.Step, MapType.Action),
				(MapType.Action, MapType.Parameter),
			]);

			// The copy keeps insertion order. The mutable list stays local, so callers only ever
			// see the immutable result.
			return dependencies.ToImmutableList();
		}
	}
}
