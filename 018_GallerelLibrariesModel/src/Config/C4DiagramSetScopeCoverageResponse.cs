/*
 * Coverage result for a diagram set, returned as a list of rows that starts empty rather than
 * null.
 */
using System;
using System.Collections.Generic;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Config.Types;

#nullable enable

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class C4DiagramSetScopeCoverageResponse
{
    public List<C4DiagramSetScopeCoverageRow> Rows { get; set; } = new();
}
