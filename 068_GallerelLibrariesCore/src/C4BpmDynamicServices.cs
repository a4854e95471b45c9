/*
 * Immutable records for a dynamic process plan: participant service ids, plus labelled steps
 * between source and target services.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Core;

public sealed record C4BpmDynamicPlan(IReadOnlyList<int> ParticipantServiceIds, IReadOnlyList<C4BpmDynamicStep> Steps);

public sealed record C4BpmDynamicStep(int SourceServiceId, int TargetServiceId, string Label);
