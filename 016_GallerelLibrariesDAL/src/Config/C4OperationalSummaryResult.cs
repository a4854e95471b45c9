/*
 * Holds operational summaries in two dictionaries, both starting empty: node summaries keyed by
 * the pair of C4NodeEntityType and entity id, and boundary summaries keyed by an int id.
 */
using System.Collections.Generic;
using System.Data.Common;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.DAL.Config;

public class C4OperationalSummaryResult
{
    public Dictionary<(C4NodeEntityType entityType, int entityId), C4OperationalSummaryBase> NodeSummaries { get; init; } = new();

    public Dictionary<int, C4OperationalSummaryBase> BoundarySummaries { get; init; } = new();
}
