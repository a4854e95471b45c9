using System.IO.Compression;
using System.Text;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.BizTalk.Articles;
using Gallerel.Libraries.Core.BizTalk.Articles.Subscriptions;
using Gallerel.Libraries.Core.ContentSearch;
using Gallerel.Libraries.Model.Config;
using Microsoft.Data.SqlClient;
using SkiaSharp;

namespace Gallerel.Tests.Core;

public class CoreTests
{
    private const string Odx = "<om:MetaModel xmlns:om=\"http://schemas.microsoft.com/BizTalk/2003/DesignerData\">"
        + "<om:Element Type=\"Module\"><om:Property Name=\"Name\" Value=\"Orders\" />"
        + "<om:Element Type=\"ServiceDeclaration\"><om:Property Name=\"Name\" Value=\"Intake\" />"
        + "<om:Element Type=\"Receive\"><om:Property Name=\"Name\" Value=\"ReceiveOrder\" /><om:Property Name=\"Activate\" Value=\"True\" />"
        + "<om:Property Name=\"PortName\" Value=\"OrderIn\" /></om:Element></om:Element></om:Element></om:MetaModel>";

    private sealed class Documents(params SearchableDocument[] documents) : IContentSearchProvider
    {
        public Task<ContentSearchCandidateSet> GetCandidatesAsync(ContentSearchScope scope, CancellationToken ct = default)
            => Task.FromResult(new ContentSearchCandidateSet { Documents = [.. documents], TotalCandidates = documents.Length });
    }

    private static SearchableDocument Doc(int id, string title, string body) => new()
    {
        ArticleId = id,
        Title = title,
        Fields =
        [
            new() { Kind = ContentSearchFieldKind.Title, Name = "Title", Text = title },
            new() { Kind = ContentSearchFieldKind.Body, Name = "Content", Text = body }
        ]
    };

    [Fact]
    public async Task ContentSearchNeedsEveryWordAndRanksTheNameMatchFirst()
    {
        var manager = new ContentSearchManager("Server=127.0.0.1", "tester", new Documents(
            Doc(1, "Order flow", "# Intake\nThe invoice approval runs nightly."),
            Doc(2, "Invoice approval", "Steps."),
            Doc(3, "Invoices", "No second word here.")), new ContentSearchLimits());

        var result = await manager.SearchAsync(new ContentSearchQuery { Text = "invoice approval" });

        Assert.Equal([2, 1], result.Items.Select(hit => hit.ArticleId));
        var match = Assert.Single(result.Items[1].Matches);
        Assert.Equal("Intake", match.HeadingPath);
        Assert.Equal(["invoice", "approval"], match.Highlights.Select(h => match.Excerpt.Substring(h.Start, h.Length)));
        await Assert.ThrowsAsync<ContentSearchQueryException>(() => manager.SearchAsync(new ContentSearchQuery { Text = "(", Mode = ContentSearchMode.Regex }));
    }

    [Fact]
    public void MermaidC4DiagramIsImportedAndExported()
    {
        var model = C4MermaidParser.Parse("C4Container\ntitle Orders\nContainer(api, \"Order API\", \"ASP.NET\")\nContainerDb(db, \"Order DB\", \"SQL\")\nRel(api, db, \"Stores\")");

        Assert.Equal(["api", "db"], model.Containers.Select(c => c.Alias));
        Assert.Equal("Stores", Assert.Single(model.Relationships).Label);
        Assert.Throws<C4MermaidParseException>(() => C4MermaidParser.Parse("graph TD; a-->b"));

        var mermaid = C4MermaidGenerator.Generate(new C4DiagramModel { Name = "Orders", DiagramType = Gallerel.Libraries.Model.Config.Types.C4DiagramType.Container });
        Assert.StartsWith("C4Container", mermaid);
        Assert.Contains("title Orders", mermaid);
    }

    [Fact]
    public void StructurizrBlocksWithBodiesKeepTheElementsAfterThem()
    {
        var model = new StructurizrDslParser().Parse("workspace {\n model {\n  group \"Team\" {\n   u = person \"User\"\n  }\n"
            + "  s = softwareSystem \"Shop\" {\n   api = container \"API\" {\n    tags \"web\"\n   }\n   db = container \"DB\"\n  }\n }\n}");

        Assert.Equal([("api", "s"), ("db", "s")], model.Containers.Select(c => (c.Alias, c.BoundaryAlias)));
        Assert.Equal("u", Assert.Single(model.Actors).Alias);
    }

    [Fact]
    public void HeadingAnchorsStayUniqueWhenASlugEqualsAnEarlierSuffixedId()
    {
        var anchors = new AnchorAllocator(AnchorRule.Markdig);

        Assert.Equal(["setup", "setup-1", "setup-1-1"], new[] { "Setup", "Setup", "Setup 1" }.Select(h => anchors.Allocate(h)));
    }

    [Fact]
    public void AssistanceSuggestsAServiceThatAnotherDiagramOfTheSetShows()
    {
        var diagram = new C4DiagramModel { C4DiagramId = 1, DiagramType = Gallerel.Libraries.Model.Config.Types.C4DiagramType.Container };
        var other = new C4DiagramModel { C4DiagramId = 2, DiagramType = Gallerel.Libraries.Model.Config.Types.C4DiagramType.Container };
        other.Nodes.Add(new() { C4DiagramNodeId = 5, Alias = "orders", DisplayName = "Orders", RepositoryEntityType = Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.Service, RepositoryEntityId = 42 });

        var suggestions = C4DiagramAssistanceService.ComputeSuggestions(diagram, [diagram, other], [], false);

        Assert.Contains(suggestions, s => s.RuleId == "C4-ADD-001" && s.AffectedEntityId == 42);
    }

    [Fact]
    public void AssistanceCountsTheScopeSystemAsPresent()
    {
        var diagram = new C4DiagramModel { C4DiagramId = 1, DiagramType = Gallerel.Libraries.Model.Config.Types.C4DiagramType.SystemContext, ScopeEntityType = 1, ScopeEntityId = 7, ScopeEntityName = "Shop" };
        var other = new C4DiagramModel { C4DiagramId = 2, DiagramType = Gallerel.Libraries.Model.Config.Types.C4DiagramType.SystemContext };
        other.Nodes.Add(new() { C4DiagramNodeId = 5, Alias = "shop", DisplayName = "Shop", RepositoryEntityType = Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.System, RepositoryEntityId = 7 });

        var suggestions = C4DiagramAssistanceService.ComputeSuggestions(diagram, [diagram, other], [], false);

        Assert.DoesNotContain(suggestions, s => s.AffectedEntityId == 7);
    }

    [Fact]
    public void FocalNodeProjectionExpandsItsBoundary()
    {
        var graph = new C4DiagramModel { Nodes = [new() { C4DiagramNodeId = 1, Alias = "api", C4DiagramBoundaryId = 9 }, new() { C4DiagramNodeId = 2, Alias = "db", C4DiagramBoundaryId = 9 }] };
        graph.Boundaries.Add(new() { C4DiagramBoundaryId = 9, Alias = "shop" });

        var result = new C4ProjectionService().Project(graph, new C4ProjectionRequest { FocalNodeId = 1 });

        Assert.Equal([1, 2], result.Nodes.Select(n => n.NodeId));
        Assert.Equal([9], result.ViewHints.ExpandedBoundaryIds);
    }

    [Fact]
    public void StructurizrWritesContainersAsContainers()
    {
        var model = new C4DiagramModel { Name = "Shop", Nodes = [new() { C4DiagramNodeId = 1, Alias = "api", DisplayName = "API", C4ElementKind = Gallerel.Libraries.Model.Config.Types.C4ElementKind.Container }] };

        Assert.Contains("api = container \"API\"", StructurizrDslGenerator.Generate(model));
    }

    [Fact]
    public void StructurizrWritesTheViewOfTheDiagramsLevel()
    {
        static string Dsl(Gallerel.Libraries.Model.Config.Types.C4DiagramType type) => StructurizrDslGenerator.Generate(
            new C4DiagramModel { Name = "Shop", DiagramType = type, Boundaries = [new() { C4DiagramBoundaryId = 9, Alias = "shop", DisplayName = "Shop" }] });

        Assert.Contains("    container shop {", Dsl(Gallerel.Libraries.Model.Config.Types.C4DiagramType.Container));
        Assert.Contains("    component shop {", Dsl(Gallerel.Libraries.Model.Config.Types.C4DiagramType.Component));
    }

    [Fact]
    public void MergedSourceRelationshipJoinsTheTargetsNodes()
    {
        static C4DiagramModel Diagram(int api, int db) => new() { Nodes = [new() { C4DiagramNodeId = api, Alias = "api" }, new() { C4DiagramNodeId = db, Alias = "db" }] };
        var source = Diagram(10, 11);
        source.Connectors.Add(new() { C4DiagramConnectorId = 1, SourceC4DiagramNodeId = 10, TargetC4DiagramNodeId = 11, Label = "Stores" });

        var connector = Assert.Single(new C4GraphMergeService().Merge(source, Diagram(1, 2)).Merged.Connectors);

        Assert.Equal((1, 2), (connector.SourceC4DiagramNodeId, connector.TargetC4DiagramNodeId));
    }

    [Fact]
    public void LargeImagesGetAWebpThumbnailAndSmallOnesNone()
    {
        using var bitmap = new SKBitmap(800, 400);
        using var png = bitmap.Encode(SKEncodedImageFormat.Png, 100);

        using var thumbnail = SKBitmap.Decode(SharedAssetManager.CreateThumbnail(png.ToArray(), "image/png", 200));

        Assert.Equal((200, 100), (thumbnail.Width, thumbnail.Height));
        Assert.Null(SharedAssetManager.CreateThumbnail(png.ToArray(), "image/png", 1000));
    }

    [Fact]
    public void OrchestrationSubscriptionsAreReadFromAStoredMszipCabinet()
    {
        // The test assembly holds the Odx literal, as a compiled orchestration holds its designer model.
        var assembly = File.ReadAllBytes(typeof(CoreTests).Assembly.Location);
        Assert.Contains(Odx, BizTalkOrchestrationOdxReader.ReadDesignerModels(assembly));

        var read = new BizTalkOrchestrationSubscriptionReader().Read("key", Cabinet(assembly));

        var receive = Assert.Single(read.ByOrchestration["Orders.Intake"].ActivatingReceives);
        Assert.Equal(("ReceiveOrder", "OrderIn"), (receive.ShapeName, receive.PortName));
        Assert.Equal("the stored assembly could not be read", new BizTalkOrchestrationSubscriptionReader().Read("k2", [1, 2, 3]).NotReadReason);
    }

    [Fact]
    public void BodyEncodingFollowsContextThenDeclarationThenEndPoint()
    {
        var context = new Dictionary<string, string> { [Gallerel.Libraries.Contracts.LogRestApi.DefaultContextProperties.Encoding] = "utf-16" };
        var declared = MessageEncodingManager.DetectXmlDeclarationEncoding("<?xml version=\"1.0\" encoding=\"windows-1252\"?><a/>");

        Assert.Equal(MessageEncodingType.UTF16, MessageEncodingManager.ResolveEffective(context, declared, MessageEncodingType.ASCII, null).MessageEncodingType);
        Assert.Equal(MessageEncodingSource.XmlDeclaration, MessageEncodingManager.ResolveEffective(null, declared, MessageEncodingType.ASCII, null).Source);
        Assert.Equal(MessageEncodingSource.EndPoint, MessageEncodingManager.ResolveEffective(null, XmlDeclarationEncoding.None, MessageEncodingType.ASCII, MessageEncodingType.UTF16).Source);
        Assert.Equal("é", MessageEncodingManager.DecodeToString([0xE9], MessageEncodingType.Windows1252));
        Assert.Throws<FormatException>(() => MessageEncodingManager.DecodeToString([0xE9], MessageEncodingType.UTF8));
    }

    [Fact]
    public void SecretsAreMaskedInAddressesAndText()
    {
        var scanner = new SensitiveValueScanner(["pin"]);

        Assert.Equal("ftp://bob:********@host/in", scanner.MaskAddress("ftp://bob:s3cret@host/in", out var hadPassword));
        Assert.True(hadPassword);
        Assert.Equal("Server=db;Password=********;Pin=********", scanner.MaskFreeText("Server=db;Password=x1;Pin=42", out var replaced));
        Assert.Equal(2, replaced);
        Assert.True(scanner.Property("AdminPassword", "x").IsMasked);
        Assert.False(scanner.Property("Uri", "http://host/").IsMasked);
    }

    [Fact]
    public void ManagerReachesSqlServerWithTheConnectionItWasBuiltWith()
    {
        // A silent listener stands in for SQL Server: the login times out once the manager has connected to it.
        using var server = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        server.Start();
        var connected = server.AcceptTcpClientAsync();
        var manager = new SystemParameterManager($"Server=127.0.0.1,{((System.Net.IPEndPoint)server.LocalEndpoint).Port};Database=GallerelConfig;User Id=gallerel;Password=x;Connect Timeout=1;ConnectRetryCount=0;Encrypt=False", "DOMAIN\\tester");

        Assert.ThrowsAny<SqlException>(() => manager.GetByKey(SystemParameterKeys.ContentSearchMaxResults));

        Assert.True(connected.Wait(TimeSpan.FromSeconds(5)));
    }

    /// <summary>An MSCF cabinet of one file in one MSZIP folder, each 32 KB block deflated on its own.</summary>
    private static byte[] Cabinet(byte[] file)
    {
        var blocks = file.Chunk(32768).Select(chunk =>
        {
            using var packed = new MemoryStream();
            packed.Write("CK"u8);
            using (var deflate = new DeflateStream(packed, CompressionLevel.Optimal, true)) deflate.Write(chunk);
            return (Data: packed.ToArray(), chunk.Length);
        }).ToList();
        using var cab = new MemoryStream();
        var w = new BinaryWriter(cab);
        // Header: signature, size, files at 44, version 1.3, one folder, one file, no flags.
        w.Write("MSCF"u8); w.Write(0); w.Write(0); w.Write(0); w.Write(44); w.Write(0);
        w.Write((ushort)0x0103); w.Write((ushort)1); w.Write((ushort)1); w.Write((ushort)0); w.Write(0);
        // Folder: data at 66, its block count, MSZIP. File: size, offset 0 in folder 0, name.
        w.Write(66); w.Write((ushort)blocks.Count); w.Write((ushort)1);
        w.Write(file.Length); w.Write(0); w.Write((ushort)0); w.Write(0); w.Write((ushort)0); w.Write("a.dll\0"u8);
        foreach (var (data, length) in blocks)
        {
            w.Write(0); w.Write((ushort)data.Length); w.Write((ushort)length); w.Write(data);
        }

        return cab.ToArray();
    }
}
