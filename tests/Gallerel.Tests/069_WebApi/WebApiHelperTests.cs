using System.Reflection;
using Gallerel.Libraries.Models.Generic.Metrics.Control;
using Gallerel.Libraries.Models.Generic.Metrics.Options;
using Gallerel.Libraries.Models.Generic.Metrics.Options.Scales;
using Gallerel.Libraries.Models.Generic.Metrics.Options.Scales.YAxesScale;
using Gallerel.WebAPICore.Helper;
using Gallerel.WebAPICore.Services;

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
}
