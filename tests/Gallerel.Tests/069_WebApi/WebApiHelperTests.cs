using System.Data;
using System.Data.Common;
using System.Reflection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging.Abstractions;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Models.Generic.Metrics.Control;
using Gallerel.Libraries.Models.Generic.Metrics.Options;
using Gallerel.Libraries.Models.Generic.Metrics.Options.Scales;
using Gallerel.Libraries.Models.Generic.Metrics.Options.Scales.YAxesScale;
using Gallerel.WebAPICore.Helper;
using Gallerel.WebAPICore.Services;
using Gallerel.WebApiCore.ApiControllers;

namespace Gallerel.Tests.WebApi;

public class WebApiHelperTests
{
    // The standard stage categories of a pipeline: Validate ends in 410d, Resolve Party in 410e and Pre-Assemble in 4101.
    [Fact]
    public void PipelineParser_NamesAndOrdersTheStandardStages()
    {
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

        Assert.Equal(["Validate:3:XML Validator", "Resolve Party:4:Party Resolution", "Pre-Assemble:5:PreAsm"],
            stages.Select(s => $"{s.StageName}:{s.StageOrder}:{s.Components.Single().DisplayName}"));
    }

    // A graph action without options still gets its y axes back, with no x axes.
    [Fact]
    public void TimeScale_WithoutOptions_KeepsTheYAxes()
    {
        var getTimeScale = typeof(MetricsHelper).GetMethod("GetTimeScale", BindingFlags.Static | BindingFlags.NonPublic)!;
        var yAxes = new List<IYAxesScale> { new LineYAxesStackedLableTicksBeginAtZeroScale("Number of events") };

        var options = (ScalesResponsiveTooltipsOptions)getTimeScale.Invoke(null, [new GraphAction(), yAxes])!;

        var scales = Assert.IsType<XYAxesScales>(options.scales);
        Assert.Same(yAxes, scales.YAxes);
        Assert.Null(scales.XAxes);
    }

    // Listing with deleted expression types included counts the deleted ones too, as the page it fetches does.
    [Fact]
    public void SearchFieldExpressionTypes_ListWithDeleted_CountsTheDeletedToo()
    {
        var db = new OneRowConnection();
        var manager = new SearchFieldManager("Server=127.0.0.1,1;", "tester");
        typeof(SearchFieldManager).GetField("searchFieldExpressionTypesContext", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(manager, new ExpressionTypeRows(db));
        var controller = new SearchFieldExpressionTypesController(NullLogger<SearchFieldExpressionTypesController>.Instance, null!, manager, null!)
        {
            ControllerContext = new ControllerContext { HttpContext = new DefaultHttpContext() }
        };
        controller.Request.Scheme = "http";
        controller.Request.Host = new HostString("localhost");

        controller.List(includeDeleted: true);

        Assert.NotEmpty(db.IncludeDeleted);
        Assert.All(db.IncludeDeleted, value => Assert.Equal(true, value));
    }

    private sealed class ExpressionTypeRows(DbConnection db) : SearchFieldExpressionTypes("Server=127.0.0.1,1;", "tester")
    {
        protected override DbConnection CreateConnection() => db;
    }

    // An open connection whose every command answers one row holding 1, keeping the @includeDeleted each was sent.
    private sealed class OneRowConnection : DbConnection
    {
        public List<object> IncludeDeleted { get; } = [];

        public override string ConnectionString { get; set; } = "";
        public override string Database => "";
        public override string DataSource => "";
        public override string ServerVersion => "";
        public override ConnectionState State => ConnectionState.Open;
        public override void ChangeDatabase(string databaseName) { }
        public override void Close() { }
        public override void Open() { }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new NotSupportedException();
        protected override DbCommand CreateDbCommand() => new OneRowCommand(this);

        private sealed class OneRowCommand(OneRowConnection db) : DbCommand
        {
            private readonly SqlCommand _parameters = new();

            public override string CommandText { get; set; } = "";
            public override int CommandTimeout { get; set; }
            public override CommandType CommandType { get; set; }
            public override bool DesignTimeVisible { get; set; }
            public override UpdateRowSource UpdatedRowSource { get; set; }
            protected override DbConnection? DbConnection { get; set; }
            protected override DbParameterCollection DbParameterCollection => _parameters.Parameters;
            protected override DbTransaction? DbTransaction { get; set; }
            public override void Cancel() { }
            public override int ExecuteNonQuery() => 1;
            public override object? ExecuteScalar() => 1;
            public override void Prepare() { }
            protected override DbParameter CreateDbParameter() => _parameters.CreateParameter();

            protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
            {
                db.IncludeDeleted.Add(_parameters.Parameters.Cast<SqlParameter>().Single(p => p.ParameterName.TrimStart('@') == "includeDeleted").Value);
                var rows = new DataTable();
                rows.Columns.Add("Count", typeof(int));
                rows.Rows.Add(1);
                return rows.CreateDataReader();
            }
        }
    }
}
