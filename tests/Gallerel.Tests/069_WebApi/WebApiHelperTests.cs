/*
 * Controller and helper checks that run without the host. Two of them replace a manager's private
 * data context, via reflection, with a subclass whose CreateConnection returns a DalTests.Capture.
 * The capture records each command's text and parameter values, so the test can inspect what would
 * have been sent. The other checks call the pipeline parser, a private MetricsHelper method and
 * the duplicate preparation directly.
 */
using System.Data.Common;
using System.Reflection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging.Abstractions;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Metrics.Control;
using Gallerel.Libraries.Models.Generic.Metrics.Options;
using Gallerel.Libraries.Models.Generic.Metrics.Options.Scales;
using Gallerel.Libraries.Models.Generic.Metrics.Options.Scales.YAxesScale;
using Gallerel.WebAPICore.Helper;
using Gallerel.WebAPICore.Services;
using Gallerel.WebApiCore.ApiControllers;
using Gallerel.WebApiCore.Extensions;
using Gallerel.WebApi.ApiControllers;
using Gallerel.Tests.DAL;

namespace Gallerel.Tests.WebApi;

public class WebApiHelperTests
{
    // The standard stage categories of a pipeline: Validate ends in 410d, Resolve Party in 410e and Pre-Assemble in 4101.
    [Fact]
    public void PipelineParser_NamesAndOrdersTheStandardStages()
    {
        // The stages appear in reverse order and one id has braces, so the expected result shows
        // the parser orders by stage and accepts either id form.
        const string xml = """
            <Document>
              <Stages>
                <Stage CategoryId="{9d0e4101-4cce-4536-83fa-4a5040674ad6}"><Components><Component Name="My.Pipes.PreAsm" /></Components></Stage>
                <Stage CategoryId="9d0e410e-4cce-4536-83fa-4a5040674ad6"><Components><Component Name="Microsoft.BizTalk.Component.PartyResolution" /></Components></Stage>
                <Stage CategoryId="9d0e410d-4cce-4536-83fa-4a5040674ad6"><Components><Component Name="Microsoft.BizTalk.Component.XmlValidator" /></Components></Stage>
              </Stages>
            </Document>
            """;

        var stages = BizTalkPipelineDefinitionParser.Parse(xml);

        // Non-standard components keep only their last dotted segment (My.Pipes.PreAsm gives
        // PreAsm), while standard ones get a spaced name.
        Assert.Equal(["Validate:3:XML Validator", "Resolve Party:4:Party Resolution", "Pre-Assemble:5:PreAsm"],
            stages.Select(s => $"{s.StageName}:{s.StageOrder}:{s.Components.Single().DisplayName}"));
    }

    // A graph action without options still gets its y axes back, with no x axes.
    [Fact]
    public void TimeScale_WithoutOptions_KeepsTheYAxes()
    {
        // GetTimeScale is private, so it is reached by reflection; a renamed method would make
        // GetMethod return null and the test fail.
        var getTimeScale = typeof(MetricsHelper).GetMethod("GetTimeScale", BindingFlags.Static | BindingFlags.NonPublic)!;
        var yAxes = new List<IYAxesScale> { new LineYAxesStackedLableTicksBeginAtZeroScale("Number of events") };

        // A bare GraphAction has no options set, which is the case under test.
        var options = (ScalesResponsiveTooltipsOptions)getTimeScale.Invoke(null, [new GraphAction(), yAxes])!;

        var scales = Assert.IsType<XYAxesScales>(options.scales);
        // Same checks reference identity: the caller's list itself is placed on the scales.
        Assert.Same(yAxes, scales.YAxes);
        Assert.Null(scales.XAxes);
    }

    // Listing with deleted expression types included counts the deleted ones too, as the page it fetches does.
    [Fact]
    public void SearchFieldExpressionTypes_ListWithDeleted_CountsTheDeletedToo()
    {
        // The capture is given a one-row result with Count 1, so the count read has a value to
        // return.
        var db = new DalTests.Capture();
        db.Rows.Columns.Add("Count", typeof(int));
        db.Rows.Rows.Add(1);
        var manager = new SearchFieldManager("Server=127.0.0.1,1;", "tester");
        // The field name must match the manager's private context field, or SetValue fails on
        // null.
        typeof(SearchFieldManager).GetField("searchFieldExpressionTypesContext", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(manager, new ExpressionTypeRows(db));
        // The dependencies passed as null are not touched by List.
        var controller = new SearchFieldExpressionTypesController(NullLogger<SearchFieldExpressionTypesController>.Instance, null!, manager, null!)
        {
            ControllerContext = new ControllerContext { HttpContext = new DefaultHttpContext() }
        };
        // Request belongs to the DefaultHttpContext, so its scheme and host can be set after the
        // controller is built.
        controller.Request.Scheme = "http";
        controller.Request.Host = new HostString("localhost");

        // The return value is ignored; only the recorded commands are checked.
        controller.List(includeDeleted: true);

        Assert.NotEmpty(db.Commands);
        // Every command, the count as well as the page, must carry @includeDeleted true.
        Assert.All(db.Commands, command => Assert.Equal(true, command.Values["@includeDeleted"]));
    }

    // A time interval that is deleted answers with the Deleted status, as the other deletes do.
    [Fact]
    public void TimeIntervalDelete_AnswersDeleted()
    {
        var db = new DalTests.Capture();
        var manager = new TimeIntervalManager("Server=127.0.0.1,1;", "tester");
        typeof(TimeIntervalManager).GetField("timeIntervalContext", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(manager, new TimeIntervalRows(db));
        var controller = new TimeIntervalsController(NullLogger<TimeIntervalsController>.Instance, manager, null!)
        {
            ControllerContext = new ControllerContext { HttpContext = new DefaultHttpContext() }
        };
        controller.Request.Scheme = "http";
        controller.Request.Host = new HostString("localhost");

        // The cast fails unless the delete answers with OkObjectResult.
        var result = (OkObjectResult)controller.Delete(7).Result!;

        // Exactly one command runs, the delete stored procedure.
        Assert.Equal("cnfg_TimeIntervals_Delete", Assert.Single(db.Commands).CommandText);
        Assert.Equal("Deleted", ((ApiCollection)result.Value!).Collection.Items.Single().Data);
    }

    // Before a duplicate, static table values (which the copy is only linked to) keep their ids; all other values lose
    // them, so the copy gets rows of its own. Contracts go through CustomValueService, the other items through the extension.
    [Fact]
    public void Duplicate_KeepsOnlyStaticTableValueIds()
    {
        // Builds a contract with three metadata entries (static table, user and role), whose value
        // ids are 5, 6 and 7 from 5 + i.
        Contract Item() => new() { CustomMetaDatas = [.. new[] { CustomMetaDataType.CustomStaticTable, CustomMetaDataType.User, CustomMetaDataType.Role }
            .Select((type, i) => new CustomMetaData { DataType = type, CustomValues = [new CustomValue { CustomValueId = 5 + i }] })] };
        // Two separate instances keep the service path and the extension path from seeing each
        // other's changes.
        var viaService = Item();
        var viaExtension = Item();

        new CustomValueService().UpdateCustomValueBeforeDuplicate(viaService);
        viaExtension.UpdateCustomValueBeforeDuplicate();

        // Only the static table value keeps id 5; the user and role values become null.
        Assert.All(new[] { viaService, viaExtension }, item => Assert.Equal([5, null, null], item.CustomMetaDatas.Select(m => m.CustomValues.Single().CustomValueId)));
    }

    /// <summary>
    /// Overriding CreateConnection sends every command of the context to the capture instead of SQL
    /// Server.
    /// </summary>
    private sealed class ExpressionTypeRows(DbConnection db) : SearchFieldExpressionTypes("Server=127.0.0.1,1;", "tester")
    {
        protected override DbConnection CreateConnection() => db;
    }

    private sealed class TimeIntervalRows(DbConnection db) : TimeIntervals("Server=127.0.0.1,1;", "tester")
    {
        protected override DbConnection CreateConnection() => db;
    }
}
