/*
 * Builds a lookup table that maps an ordered pair of MapType entities to the chain of database
 * hops linking the first to the second. Each value is a DBRelationList that names its source type
 * and lists DBRelation hops in the order the route walks them. A hop is either a bridge source,
 * given by a table, an alias, a key column and a restrictAccess flag, or a hop onto a target
 * MapType, sometimes with an explicit key column. Key columns mostly come from ColumnNames.
 * Several bridge sources come from the class's Build…Sql helpers and ArticleTargetSourceSql, and
 * the Contract routes are included only on request.
 */
namespace Gallerel.Libraries.DAL.Helpers;

using System.Collections.Generic;

using Gallerel.Libraries.DAL.Log.Helpers;
using Gallerel.Libraries.Model.Config.Types;

public partial class RepositoryRelationsHelper :
    FlowSearchHelper
{
    /// <summary>
    /// Each call builds and returns a new dictionary, so the Build…Sql helpers run again on every
    /// call. Callers that look up pairs get separate instances each time. The only input is
    /// useContracts, which decides whether the Contract routes at the end are added. Every other
    /// route is fixed in the initializer, so two calls with the same flag return tables with the
    /// same keys. The method reads the ColumnNames member and the SQL builders of this partial
    /// class, so they must be ready before it is called. A MapType missing from ColumnNames makes
    /// the indexer access fail while the table is being built.
    /// </summary>
    private Dictionary<(MapType Source, MapType Target), DBRelationList> CreateDBRelationStructure(bool useContracts)
    {
        // The collection initializer calls Add for each entry, so a repeated (Source, Target) pair
        // throws ArgumentException while the table is being built. In this table, literal
        // bracketed table names are passed with restrictAccess true, and sources built by helpers
        // with false. A target hop's id is usually the source's column, as in System to Service.
        // DisplayField to SearchField and UserNotification to TimeIntervalConfiguration pass the
        // target's column instead. Every CustomMetaData route is three hops: a CustomFieldsIn
        // bridge keyed by the source column, [CustomValues] joined on [CustomValueId], then
        // CustomMetaData on [CustomMetaDataId]. (Service, Domain) repeats the hops of (Service,
        // BPM) and then (BPM, Domain), four in all, so an edit to either of those should be copied
        // there.
        var directRelation = new Dictionary<(MapType Source, MapType Target), DBRelationList>()
        {
            // Integration (ServicesInIntegrations) -> Service -> System
            {
                (MapType.Integration, MapType.System),
                new (
                    source: MapType.Integration,
                    dbRelations: new List<DBRelation>()
                    {
                        // Integration -> ServicesInIntegrations
                        new (
                            table: "[ServicesInIntegrations]",
                            alias: "SI",
                            id: ColumnNames[MapType.Integration],
                            restrictAccess: true),

                        // Services (Service)
                        new (
                            target: MapType.Service),

                        // System
                        new (
                            target: MapType.System)
                    }
                )
            },

            // System -> Service
            {
                (MapType.System, MapType.Service),
                new (
                    source: MapType.System,
                    dbRelations: new List<DBRelation>()
                    {
                        // System -> Service
                        new (
                            target: MapType.Service,
                            id: ColumnNames[MapType.System])
                    }
                )
            },

            // Service -> TransportContract
            {
                (MapType.Service, MapType.TransportContract),
                new (
                    source: MapType.Service,
                    dbRelations: new List<DBRelation>()
                    {
                        // Service -> TransportContract
                        new (
                            target: MapType.TransportContract,
                            id: ColumnNames[MapType.Service])
                    }
                )
            },

            // TransportContract (MessageTypesInTransportContracts)
            {
                (MapType.TransportContract, MapType.MessageType),
                new (
                    source: MapType.TransportContract,
                    dbRelations: new List<DBRelation>()
                    {
                        // TransportContract -> MessageTypesInTransportContracts
                        new (
                            table: "[MessageTypesInTransportContracts]",
                            alias: "MTITC",
                            id: ColumnNames[MapType.TransportContract],
                            restrictAccess: true),

                        // MessageType
                        new (
                            target: MapType.MessageType)
                    }
                )
            },

            // TransportContract (EndPointsInTransportContracts)
            {
                (MapType.TransportContract, MapType.EndPointInProcess),
                new (
                    source: MapType.TransportContract,
                    dbRelations: new List<DBRelation>()
                    {
                        // TransportContract -> EndPointsInTransportContracts
                        new (
                            table: "[EndPointsInTransportContracts]",
                            alias: "EPITC",
                            id: ColumnNames[MapType.TransportContract],
                            restrictAccess: true),

                        // Endpoint
                        new (
                            target: MapType.EndPointInProcess)
                    }
                )
            },

            // Service (ResourcesInServices)
            {
                (MapType.Service, MapType.Resource),
                new (
                    source: MapType.Service,
                    dbRelations: new List<DBRelation>()
                    {
                        // Service -> ResourcesInServices
                        new (
                            table: "[ResourcesInServices]",
                            alias: "RIS",
                            id: ColumnNames[MapType.Service],
                            restrictAccess: true),

                        // Resource
                        new (
                            target: MapType.Resource)
                    }
                )
            },

            // Service (BPMServices)
            {
                (MapType.Service, MapType.BPM),
                new (
                    source: MapType.Service,
                    dbRelations: new List<DBRelation>()
                    {
                        // Service -> BPMServices
                        new (
                            table: "[BPMServices]",
                            alias: "BS",
                            id: ColumnNames[MapType.Service],
                            restrictAccess: true),

                        // BPM
                        new (
                            target: MapType.BPM)
                    }
                )
            },

            // BPM (BPMLanes)
            {
                (MapType.BPM, MapType.Domain),
                new (
                    source: MapType.BPM,
                    dbRelations: new List<DBRelation>()
                    {
                        // BPM -> BPMLanes
                        new (
                            table: "[BPMLanes]",
                            alias: "BL",
                            id: ColumnNames[MapType.BPM],
                            restrictAccess: true),

                        // Domain
                        new (
                            target: MapType.Domain)
                    }
                )
            },

            // Service -> BPMServices -> BPM -> BPMLanes -> Domain
            {
                (MapType.Service, MapType.Domain),
                new (
                    source: MapType.Service,
                    dbRelations: new List<DBRelation>()
                    {
                        // Service -> BPMServices
                        new (
                            table: "[BPMServices]",
                            alias: "BS",
                            id: ColumnNames[MapType.Service],
                            restrictAccess: true),

                        // BPM
                        new (
                            target: MapType.BPM),

                        // BPM -> BPMLanes
                        new (
                            table: "[BPMLanes]",
                            alias: "BL",
                            id: ColumnNames[MapType.BPM],
                            restrictAccess: true),

                        // Domain
                        new (
                            target: MapType.Domain)
                    }
                )
            },

            // Integration -> CustomValues
            {
                (MapType.Integration, MapType.CustomMetaData),
                new (
                    source: MapType.Integration,
                    dbRelations: new List<DBRelation>()
                    {
                        // Integration -> CustomValueToIntegration
                        new (
                            table: "[CustomFieldsInIntegrations]",
                            alias: "CFII",
                            id: ColumnNames[MapType.Integration],
                            restrictAccess: true),

                        // CMDB support.
                        new (
                            table: "[CustomValues]",
                            alias: "CV",
                            id: "[CustomValueId]",
                            restrictAccess: true),

                        // -> CustomValue
                        new (
                            target: MapType.CustomMetaData,
                            id: "[CustomMetaDataId]")
                    }
                )
            },

            // System -> CustomValues
            {
                (MapType.System, MapType.CustomMetaData),
                new (
                    source: MapType.System,
                    dbRelations: new List<DBRelation>()
                    {
                        // System -> CustomValueToSystem
                        new (
                            table: "[CustomFieldsInSystems]",
                            alias: "CFISY",
                            id: ColumnNames[MapType.System],
                            restrictAccess: true),

                        // CMDB support.
                        new (
                            table: "[CustomValues]",
                            alias: "CV",
                            id: "[CustomValueId]",
                            restrictAccess: true),

                        // -> CustomValue
                        new (
                            target: MapType.CustomMetaData,
                            id: "[CustomMetaDataId]")
                    }
                )
            },

            // Service -> CustomValues
            {
                (MapType.Service, MapType.CustomMetaData),
                new (
                    source: MapType.Service,
                    dbRelations: new List<DBRelation>()
                    {
                        // Service -> CustomValueToService
                        new (
                            table: "[CustomFieldsInServices]",
                            alias: "CFIS",
                            id: ColumnNames[MapType.Service],
                            restrictAccess: true),

                        // CMDB support.
                        new (
                            table: "[CustomValues]",
                            alias: "CV",
                            id: "[CustomValueId]",
                            restrictAccess: true),

                        // -> CustomValue
                        new (
                            target: MapType.CustomMetaData,
                            id: "[CustomMetaDataId]")
                    }
                )
            },

            // BPM -> CustomValues
            {
                (MapType.BPM, MapType.CustomMetaData),
                new (
                    source: MapType.BPM,
                    dbRelations: new List<DBRelation>()
                    {
                        // BPM -> CustomValueToBPM
                        new (
                            table: "[CustomFieldsInBPMs]",
                            alias: "CFIB",
                            id: ColumnNames[MapType.BPM],
                            restrictAccess: true),

                        // CMDB support.
                        new (
                            table: "[CustomValues]",
                            alias: "CV",
                            id: "[CustomValueId]",
                            restrictAccess: true),

                        // -> CustomValue
                        new (
                            target: MapType.CustomMetaData,
                            id: "[CustomMetaDataId]")
                    }
                )
            },

            // Domain(s) -> CustomValues
            {
                (MapType.Domain, MapType.CustomMetaData),
                new (
                    source: MapType.Domain,
                    dbRelations: new List<DBRelation>()
                    {
                        // Domain -> CustomValueToDomain
                        new (
                            table: "[CustomFieldsInDomains]",
                            alias: "CFID",
                            id: ColumnNames[MapType.Domain],
                            restrictAccess: true),

                        // CMDB support.
                        new (
                            table: "[CustomValues]",
                            alias: "CV",
                            id: "[CustomValueId]",
                            restrictAccess: true),

                        // -> CustomValue
                        new (
                            target: MapType.CustomMetaData,
                            id: "[CustomMetaDataId]")
                    }
                )
            },

            // EndPoint(s) -> CustomValue
            {
                (MapType.EndPointInProcess, MapType.CustomMetaData),
                new (
                    source: MapType.EndPointInProcess,
                    dbRelations: new List<DBRelation>()
                    {
                        // EndPoint(s) -> CustomValueToEndpoint
                        new (
                            table: "[CustomFieldsInEndPoints]",
                            alias: "CFIEP",
                            id: ColumnNames[MapType.EndPointInProcess],
                            restrictAccess: true),

                        // CMDB support.
                        new (
                            table: "[CustomValues]",
                            alias: "CV",
                            id: "[CustomValueId]",
                            restrictAccess: true),

                        // -> CustomValue
                        new (
                            target: MapType.CustomMetaData,
                            id: "[CustomMetaDataId]")
                    }
                )
            },

            // MessageType(s) -> CustomValues
            {
                (MapType.MessageType, MapType.CustomMetaData),
                new (
                    source: MapType.MessageType,
                    dbRelations: new List<DBRelation>()
                    {
                        // MessageType -> CustomValueToMessageType
                        new (
                            table: "[CustomFieldsInMessageTypes]",
                            alias: "CFIMT",
                            id: ColumnNames[MapType.MessageType],
                            restrictAccess: true),

                        // CMDB support.
                        new (
                            table: "[CustomValues]",
                            alias: "CV",
                            id: "[CustomValueId]",
                            restrictAccess: true),

                        // -> CustomValue
                        new (
                            target: MapType.CustomMetaData,
                            id: "[CustomMetaDataId]")
                    }
                )
            },

            // Resource(s) -> CustomValues
            {
                (MapType.Resource, MapType.CustomMetaData),
                new (
                    source: MapType.Resource,
                    dbRelations: new List<DBRelation>()
                    {
                        // Resource -> CustomValueToResource
                        new (
                            table: "[CustomFieldsInResources]",
                            alias: "CFIR",
                            id: ColumnNames[MapType.Resource],
                            restrictAccess: true),

                        // CMDB support.
                        new (
                            table: "[CustomValues]",
                            alias: "CV",
                            id: "[CustomValueId]",
                            restrictAccess: true),

                        // -> CustomValue
                        new (
                            target: MapType.CustomMetaData,
                            id: "[CustomMetaDataId]")
                    }
                )
            },

            #region Articles

            // Integration -> ArticleLinks -> Article.
            {
                (MapType.Integration, MapType.Article),
                new (
                    source: MapType.Integration,
                    dbRelations: new List<DBRelation>()
                    {
                        // Integration -> ArticleLinks
                        new (
                            table: BuildArticleLinkSourceSql(MapType.Integration, ArticleLinkEntityType.Integration),
                            alias: "ILA",
                            id: ColumnNames[MapType.Integration],
                            restrictAccess: false),

                        // Article
                        new (
                            target: MapType.Article)
                    }
                )
            },

            // System -> ArticleLinks -> Article.
            {
                (MapType.System, MapType.Article),
                new (
                    source: MapType.System,
                    dbRelations: new List<DBRelation>()
                    {
                        // System -> ArticleLinks
                        new (
                            table: BuildArticleLinkSourceSql(MapType.System, ArticleLinkEntityType.System),
                            alias: "SYLA",
                            id: ColumnNames[MapType.System],
                            restrictAccess: false),

                        // Article
                        new (
                            target: MapType.Article)
                    }
                )
            },

            // Service -> ArticleLinks -> Article.
            {
                (MapType.Service, MapType.Article),
                new (
                    source: MapType.Service,
                    dbRelations: new List<DBRelation>()
                    {
                        // Service -> ArticleLinks
                        new (
                            table: BuildArticleLinkSourceSql(MapType.Service, ArticleLinkEntityType.Service),
                            alias: "SVLA",
                            id: ColumnNames[MapType.Service],
                            restrictAccess: false),

                        // Article
                        new (
                            target: MapType.Article)
                    }
                )
            },

            // MessageType -> ArticleLinks -> Article.
            {
                (MapType.MessageType, MapType.Article),
                new (
                    source: MapType.MessageType,
                    dbRelations: new List<DBRelation>()
                    {
                        // MessageType -> ArticleLinks
                        new (
                            table: BuildArticleLinkSourceSql(MapType.MessageType, ArticleLinkEntityType.MessageType),
                            alias: "MTLA",
                            id: ColumnNames[MapType.MessageType],
                            restrictAccess: false),

                        // Article
                        new (
                            target: MapType.Article)
                    }
                )
            },

            // Endpoint -> ArticleLinks -> Article (EndpointsArea).
            {
                (MapType.EndPointInProcess, MapType.Article),
                new (
                    source: MapType.EndPointInProcess,
                    dbRelations: new List<DBRelation>()
                    {
                        // Endpoint -> ArticleLinks
                        new (
                            table: BuildArticleLinkSourceSql(MapType.EndPointInProcess, ArticleLinkEntityType.EndpointsArea),
                            alias: "EPLA",
                            id: ColumnNames[MapType.EndPointInProcess],
                            restrictAccess: false),

                        // Article (EndpointsArea)
                        new (
                            target: MapType.Article)
                    }
                )
            },

            // Domain -> ArticleLinks -> Article (DomainsArea).
            {
                (MapType.Domain, MapType.Article),
                new (
                    source: MapType.Domain,
                    dbRelations: new List<DBRelation>()
                    {
                        // Domain -> ArticleLinks
                        new (
                            table: BuildArticleLinkSourceSql(MapType.Domain, ArticleLinkEntityType.DomainsArea),
                            alias: "DOLA",
                            id: ColumnNames[MapType.Domain],
                            restrictAccess: false),

                        // Article (DomainsArea)
                        new (
                            target: MapType.Article)
                    }
                )
            },

            // Resource -> ArticleLinks -> Article (ResourcesArea).
            {
                (MapType.Resource, MapType.Article),
                new (
                    source: MapType.Resource,
                    dbRelations: new List<DBRelation>()
                    {
                        // Resource -> ArticleLinks
                        new (
                            table: BuildArticleLinkSourceSql(MapType.Resource, ArticleLinkEntityType.ResourcesArea),
                            alias: "RIA",
                            id: ColumnNames[MapType.Resource],
                            restrictAccess: false),

                        // Article (ResourcesArea)
                        new (
                            target: MapType.Article)
                    }
                )
            },

            // Application -> ArticleLinks -> Article (ApplicationsArea).
            {
                (MapType.MonitorApplication, MapType.Article),
                new (
                    source: MapType.MonitorApplication,
                    dbRelations: new List<DBRelation>()
                    {
                        // Application -> ArticleLinks
                        new (
                            table: BuildArticleLinkSourceSql(MapType.MonitorApplication, ArticleLinkEntityType.ApplicationsArea),
                            alias: "AIA",
                            id: ColumnNames[MapType.MonitorApplication],
                            restrictAccess: false),

                        // Article (ApplicationsArea)
                        new (
                            target: MapType.Article)
                    }
                )
            },

            // Category -> ArticleLinks -> Article (CategoriesArea).
            {
                (MapType.MonitorCategory, MapType.Article),
                new (
                    source: MapType.MonitorCategory,
                    dbRelations: new List<DBRelation>()
                    {
                        // Category -> ArticleLinks
                        new (
                            table: BuildArticleLinkSourceSql(MapType.MonitorCategory, ArticleLinkEntityType.CategoriesArea),
                            alias: "CIA",
                            id: ColumnNames[MapType.MonitorCategory],
                            restrictAccess: false),

                        // Article (CategoriesArea)
                        new (
                            target: MapType.Article)
                    }
                )
            },

            // Article -> CustomValues
            {
                (MapType.Article, MapType.CustomMetaData),
                new (
                    source: MapType.Article,
                    dbRelations: new List<DBRelation>()
                    {
                        // Article -> CustomValueToArticle
                        new (
                            table: "[CustomFieldsInArticles]",
                            alias: "CFIA",
                            id: ColumnNames[MapType.Article],
                            restrictAccess: true),

                        // CMDB support.
                        new (
                            table: "[CustomValues]",
                            alias: "CV",
                            id: "[CustomValueId]",
                            restrictAccess: true),

                        // -> CustomValue
                        new (
                            target: MapType.CustomMetaData,
                            id: "[CustomMetaDataId]")
                    }
                )
            },

            // Article -> ArticleLinks -> Article (self).
            {
                (MapType.Article, MapType.Article),
                new (
                    source: MapType.Article,
                    dbRelations: new List<DBRelation>()
                    {
                        // Article -> ArticleLinks
                        new (
                            table: BuildArticleLinksSourceSql(),
                            alias: "AL",
                            id: ColumnNames[MapType.Article],
                            restrictAccess: false),

                        // Article (other side of the link)
                        new (
                            table: ArticleTargetSourceSql,
                            alias: SelfEdgeTargetAlias(MapType.Article),
                            id: "[OtherArticleId]",
                            restrictAccess: false)
                    }
                )
            },

            // Article -> ArticleTags (M2M).
            {
                (MapType.Article, MapType.ArticleTag),
                new (
                    source: MapType.Article,
                    dbRelations: new List<DBRelation>()
                    {
                        // Article -> ArticleTagsInArticles
                        new (
                            table: "[ArticleTagsInArticles]",
                            alias: "ATIA",
                            id: ColumnNames[MapType.Article],
                            restrictAccess: true),

                        // ArticleTag
                        new (
                            target: MapType.ArticleTag)
                    }
                )
            },

            #endregion Articles

            // Integration -> ConnectedComponentType.
            {
                (MapType.Integration, MapType.ConnectedComponentType),
                new (
                    source: MapType.Integration,
                    dbRelations: new List<DBRelation>()
                    {
                        // Integration -> ConnectedComponentType bridge
                        new (
                            table: BuildComponentTypeBridgeSql(MapType.Integration),
                            alias: "ICTSRC",
                            id: ColumnNames[MapType.Integration],
                            restrictAccess: false),

                        // ConnectedComponentType
                        new (
                            target: MapType.ConnectedComponentType)
                    }
                )
            },

            // System -> ConnectedComponentType.
            {
                (MapType.System, MapType.ConnectedComponentType),
                new (
                    source: MapType.System,
                    dbRelations: new List<DBRelation>()
                    {
                        // System -> ConnectedComponentType bridge
                        new (
                            table: BuildComponentTypeBridgeSql(MapType.System),
                            alias: "SYCTSRC",
                            id: ColumnNames[MapType.System],
                            restrictAccess: false),

                        // ConnectedComponentType
                        new (
                            target: MapType.ConnectedComponentType)
                    }
                )
            },

            // Service -> ConnectedComponentType.
            {
                (MapType.Service, MapType.ConnectedComponentType),
                new (
                    source: MapType.Service,
                    dbRelations: new List<DBRelation>()
                    {
                        // Service -> ConnectedComponentType bridge
                        new (
                            table: BuildComponentTypeBridgeSql(MapType.Service),
                            alias: "SCTSRC",
                            id: ColumnNames[MapType.Service],
                            restrictAccess: false),

                        // ConnectedComponentType
                        new (
                            target: MapType.ConnectedComponentType)
                    }
                )
            },

            // MessageType -> ConnectedComponentType.
            {
                (MapType.MessageType, MapType.ConnectedComponentType),
                new (
                    source: MapType.MessageType,
                    dbRelations: new List<DBRelation>()
                    {
                        // MessageType -> ConnectedComponentType bridge
                        new (
                            table: BuildComponentTypeBridgeSql(MapType.MessageType),
                            alias: "MTCTSRC",
                            id: ColumnNames[MapType.MessageType],
                            restrictAccess: false),

                        // ConnectedComponentType
                        new (
                            target: MapType.ConnectedComponentType)
                    }
                )
            },

            // Endpoint -> ConnectedComponentType.
            {
                (MapType.EndPointInProcess, MapType.ConnectedComponentType),
                new (
                    source: MapType.EndPointInProcess,
                    dbRelations: new List<DBRelation>()
                    {
                        // Endpoint -> ConnectedComponentType bridge
                        new (
                            table: BuildComponentTypeBridgeSql(MapType.EndPointInProcess),
                            alias: "EPCTSRC",
                            id: ColumnNames[MapType.EndPointInProcess],
                            restrictAccess: false),

                        // ConnectedComponentType
                        new (
                            target: MapType.ConnectedComponentType)
                    }
                )
            },

            // Domain -> ConnectedComponentType.
            {
                (MapType.Domain, MapType.ConnectedComponentType),
                new (
                    source: MapType.Domain,
                    dbRelations: new List<DBRelation>()
                    {
                        // Domain -> ConnectedComponentType bridge
                        new (
                            table: BuildComponentTypeBridgeSql(MapType.Domain),
                            alias: "DCTSRC",
                            id: ColumnNames[MapType.Domain],
                            restrictAccess: false),

                        // ConnectedComponentType
                        new (
                            target: MapType.ConnectedComponentType)
                    }
                )
            },

            #region C4 Diagram

            // Diagram set -> Diagram
            {
                (MapType.C4DiagramSet, MapType.C4DiagramNode),
                new (
                    source: MapType.C4DiagramSet,
                    dbRelations: new List<DBRelation>()
                    {
                        // C4DiagramSet -> C4DiagramNode
                        new (
                            target: MapType.C4DiagramNode,
                            id: ColumnNames[MapType.C4DiagramSet])
                    }
                )
            },

            // Diagram set -> Tags
            {
                (MapType.C4DiagramSet, MapType.ArticleTag),
                new (
                    source: MapType.C4DiagramSet,
                    dbRelations: new List<DBRelation>()
                    {
                        // C4DiagramSet -> TagsInC4DiagramSets
                        new (
                            table: BuildC4TagSourceSql(ColumnNames[MapType.C4DiagramSet], "[TagsInC4DiagramSets]"),
                            alias: "TIC4DS",
                            id: ColumnNames[MapType.C4DiagramSet],
                            restrictAccess: false),

                        // ArticleTag
                        new (
                            target: MapType.ArticleTag)
                    }
                )
            },

            // C4DiagramNode -> SYSTEM
            {
                (MapType.C4DiagramNode, MapType.System),
                new (
                    source: MapType.C4DiagramNode,
                    dbRelations: new List<DBRelation>()
                    {
                        // C4DiagramNode -> System bridge
                        new (
                            table: BuildC4DiagramNodeEntityBridgeSql(C4NodeEntityType.System, ColumnNames[MapType.System]),
                            alias: "C4DNSY",
                            id: ColumnNames[MapType.C4DiagramNode],
                            restrictAccess: false),

                        // System
                        new (
                            target: MapType.System)
                    }
                )
            },

            // C4DiagramNode -> SERVICE
            {
                (MapType.C4DiagramNode, MapType.Service),
                new (
                    source: MapType.C4DiagramNode,
                    dbRelations: new List<DBRelation>()
                    {
                        // C4DiagramNode -> Service bridge
                        new (
                            table: BuildC4DiagramNodeEntityBridgeSql(C4NodeEntityType.Service, ColumnNames[MapType.Service]),
                            alias: "C4DNS",
                            id: ColumnNames[MapType.C4DiagramNode],
                            restrictAccess: false),

                        // Service
                        new (
                            target: MapType.Service)
                    }
                )
            },

            // C4DiagramNode -> INTEGRATION
            {
                (MapType.C4DiagramNode, MapType.Integration),
                new (
                    source: MapType.C4DiagramNode,
                    dbRelations: new List<DBRelation>()
                    {
                        // C4DiagramNode -> Integration bridge
                        new (
                            table: BuildC4DiagramNodeEntityBridgeSql(C4NodeEntityType.Integration, ColumnNames[MapType.Integration]),
                            alias: "C4DNI",
                            id: ColumnNames[MapType.C4DiagramNode],
                            restrictAccess: false),

                        // Integration
                        new (
                            target: MapType.Integration)
                    }
                )
            },

            // C4DiagramNode -> Domain (boundaries)
            {
                (MapType.C4DiagramNode, MapType.Domain),
                new (
                    source: MapType.C4DiagramNode,
                    dbRelations: new List<DBRelation>()
                    {
                        // C4DiagramNode -> C4DiagramBoundaries
                        new (
                            table: "[C4DiagramBoundaries]",
                            alias: "C4DB",
                            id: ColumnNames[MapType.C4DiagramNode],
                            restrictAccess: true),

                        // Domain
                        new (
                            target: MapType.Domain)
                    }
                )
            },

            // C4DiagramNode -> ARTICLE
            {
                (MapType.C4DiagramNode, MapType.Article),
                new (
                    source: MapType.C4DiagramNode,
                    dbRelations: new List<DBRelation>()
                    {
                        // C4DiagramNode -> ArticleLinks
                        new (
                            table: BuildC4DiagramNodeArticleSourceSql(),
                            alias: "C4DNA",
                            id: ColumnNames[MapType.C4DiagramNode],
                            restrictAccess: false),

                        // Article
                        new (
                            target: MapType.Article)
                    }
                )
            },

            // Diagram -> Tags
            {
                (MapType.C4DiagramNode, MapType.ArticleTag),
                new (
                    source: MapType.C4DiagramNode,
                    dbRelations: new List<DBRelation>()
                    {
                        // C4DiagramNode -> TagsInC4Diagrams
                        new (
                            table: BuildC4TagSourceSql(ColumnNames[MapType.C4DiagramNode], "[TagsInC4Diagrams]"),
                            alias: "TIC4D",
                            id: ColumnNames[MapType.C4DiagramNode],
                            restrictAccess: false),

                        // ArticleTag
                        new (
                            target: MapType.ArticleTag)
                    }
                )
            },

            // Diagram -> CustomValues
            {
                (MapType.C4DiagramNode, MapType.CustomMetaData),
                new (
                    source: MapType.C4DiagramNode,
                    dbRelations: new List<DBRelation>()
                    {
                        // C4DiagramNode -> CustomValueToC4Diagram
                        new (
                            table: "[CustomFieldsInC4Diagrams]",
                            alias: "CFIC4D",
                            id: ColumnNames[MapType.C4DiagramNode],
                            restrictAccess: true),

                        // CMDB support.
                        new (
                            table: "[CustomValues]",
                            alias: "CV",
                            id: "[CustomValueId]",
                            restrictAccess: true),

                        // -> CustomValue
                        new (
                            target: MapType.CustomMetaData,
                            id: "[CustomMetaDataId]")
                    }
                )
            },

            #endregion C4 Diagram

            #region Monitoring

            // MonitorView -> Resource.
            {
                (MapType.MonitorView, MapType.Resource),
                new (
                    source: MapType.MonitorView,
                    dbRelations: new List<DBRelation>()
                    {
                        // MonitorView -> ResourcesInMonitorViews
                        new (
                            table: BuildResourcesInMonitorViewsSourceSql(ColumnNames[MapType.Resource]),
                            alias: "MVR",
                            id: ColumnNames[MapType.MonitorView],
                            restrictAccess: false),

                        // -> Resource
                        new (
                            target: MapType.Resource)
                    }
                )
            },

            // MonitorView -> Application.
            {
                (MapType.MonitorView, MapType.MonitorApplication),
                new (
                    source: MapType.MonitorView,
                    dbRelations: new List<DBRelation>()
                    {
                        // MonitorView -> ResourcesInMonitorViews
                        new (
                            table: BuildResourcesInMonitorViewsSourceSql(ColumnNames[MapType.MonitorApplication]),
                            alias: "MVA",
                            id: ColumnNames[MapType.MonitorView],
                            restrictAccess: false),

                        // -> Application
                        new (
                            target: MapType.MonitorApplication)
                    }
                )
            },

            // MonitorView -> Category.
            {
                (MapType.MonitorView, MapType.MonitorCategory),
                new (
                    source: MapType.MonitorView,
                    dbRelations: new List<DBRelation>()
                    {
                        // MonitorView -> ResourcesInMonitorViews
                        new (
                            table: BuildResourcesInMonitorViewsSourceSql(ColumnNames[MapType.MonitorCategory]),
                            alias: "MVC",
                            id: ColumnNames[MapType.MonitorView],
                            restrictAccess: false),

                        // -> Category
                        new (
                            target: MapType.MonitorCategory)
                    }
                )
            },

            // MonitorView -> Alarms
            {
                (MapType.MonitorView, MapType.MonitorAlarm),
                new (
                    source: MapType.MonitorView,
                    dbRelations: new List<DBRelation>()
                    {
                        // MonitorView -> AlarmsInMessageViews
                        new (
                            table: "[AlarmsInMessageViews]",
                            alias: "ALIMV",
                            id: ColumnNames[MapType.MonitorView],
                            restrictAccess: true),

                        // MonitorAlarm
                        new (
                            target: MapType.MonitorAlarm)
                    }
                )
            },

            // MonitorView -> DisplayFieldConfiguration
            {
                (MapType.MonitorView, MapType.DisplayFieldConfiguration),
                new (
                    source: MapType.MonitorView,
                    dbRelations: new List<DBRelation>()
                    {
                        // MonitorView -> MessageView
                        new (
                            table: BuildMessageViewProjectedSourceSql("[CustomizedColumnsOnDisplayFieldConfigurationId]", ColumnNames[MapType.DisplayFieldConfiguration]),
                            alias: "MVDFC",
                            id: ColumnNames[MapType.MonitorView],
                            restrictAccess: false),

                        // DisplayFieldConfiguration
                        new (
                            target: MapType.DisplayFieldConfiguration)
                    }
                )
            },

            // MonitorView -> UserNotifications
            {
                (MapType.MonitorView, MapType.UserNotification),
                new (
                    source: MapType.MonitorView,
                    dbRelations: new List<DBRelation>()
                    {
                        // MonitorView -> MessageViewsInUserNotifications
                        new (
                            table: "[MessageViewsInUserNotifications]",
                            alias: "MVIUN",
                            id: ColumnNames[MapType.MonitorView],
                            restrictAccess: true),

                        // UserNotification
                        new (
                            target: MapType.UserNotification)
                    }
                )
            },

            // MonitorView -> Tags
            {
                (MapType.MonitorView, MapType.ArticleTag),
                new (
                    source: MapType.MonitorView,
                    dbRelations: new List<DBRelation>()
                    {
                        // MonitorView -> MessageView tags
                        new (
                            table: BuildMessageViewArticleTagSourceSql(),
                            alias: "MVAT",
                            id: ColumnNames[MapType.MonitorView],
                            restrictAccess: false),

                        // ArticleTag
                        new (
                            target: MapType.ArticleTag)
                    }
                )
            },

            // MonitorView -> Source
            {
                (MapType.MonitorView, MapType.MonitorSource),
                new (
                    source: MapType.MonitorView,
                    dbRelations: new List<DBRelation>()
                    {
                        // MonitorView -> ResourcesInMonitorViews
                        new (
                            table: BuildResourcesInMonitorViewsSourceSql(ColumnNames[MapType.MonitorSource]),
                            alias: "MVS",
                            id: ColumnNames[MapType.MonitorView],
                            restrictAccess: false),

                        // Source
                        new (
                            target: MapType.MonitorSource)
                    }
                )
            },

            // Source -> Application
            {
                (MapType.MonitorSource, MapType.MonitorApplication),
                new (
                    source: MapType.MonitorSource,
                    dbRelations: new List<DBRelation>()
                    {
                        // Source -> Application
                        new (
                            target: MapType.MonitorApplication,
                            id: ColumnNames[MapType.MonitorSource])
                    }
                )
            },

            // Source -> Category
            {
                (MapType.MonitorSource, MapType.MonitorCategory),
                new (
                    source: MapType.MonitorSource,
                    dbRelations: new List<DBRelation>()
                    {
                        // Source -> Category
                        new (
                            target: MapType.MonitorCategory,
                            id: ColumnNames[MapType.MonitorSource])
                    }
                )
            },

            // Source -> Resource
            {
                (MapType.MonitorSource, MapType.Resource),
                new (
                    source: MapType.MonitorSource,
                    dbRelations: new List<DBRelation>()
                    {
                        // Source -> Resource
                        new (
                            target: MapType.Resource,
                            id: ColumnNames[MapType.MonitorSource])
                    }
                )
            },

            // Application -> Resource
            {
                (MapType.MonitorApplication, MapType.Resource),
                new (
                    source: MapType.MonitorApplication,
                    dbRelations: new List<DBRelation>()
                    {
                        // Application -> Resource
                        new (
                            target: MapType.Resource,
                            id: ColumnNames[MapType.MonitorApplication])
                    }
                )
            },

            // Category -> Resource
            {
                (MapType.MonitorCategory, MapType.Resource),
                new (
                    source: MapType.MonitorCategory,
                    dbRelations: new List<DBRelation>()
                    {
                        // Category -> Resource
                        new (
                            target: MapType.Resource,
                            id: ColumnNames[MapType.MonitorCategory])
                    }
                )
            },

            #endregion Monitoring

            #region Log Analyzer

            // LogView -> LogAgentSources
            {
                (MapType.LogView, MapType.LogAgentSource),
                new (
                    source: MapType.LogView,
                    dbRelations: new List<DBRelation>()
                    {
                        // LogView -> LogAgentSourcesInMessageViews
                        new (
                            table: "[LogAgentSourcesInMessageViews]",
                            alias: "LASIMV",
                            id: ColumnNames[MapType.LogView],
                            restrictAccess: true),

                        // LogAgentSource
                        new (
                            target: MapType.LogAgentSource)
                    }
                )
            },

            // LogView -> DisplayFieldConfiguration
            {
                (MapType.LogView, MapType.DisplayFieldConfiguration),
                new (
                    source: MapType.LogView,
                    dbRelations: new List<DBRelation>()
                    {
                        // LogView -> MessageView
                        new (
                            table: BuildMessageViewProjectedSourceSql("[CustomizedColumnsOnDisplayFieldConfigurationId]", ColumnNames[MapType.DisplayFieldConfiguration]),
                            alias: "LVDFC",
                            id: ColumnNames[MapType.LogView],
                            restrictAccess: false),

                        // DisplayFieldConfiguration
                        new (
                            target: MapType.DisplayFieldConfiguration)
                    }
                )
            },

            // LogView -> DisplayFields
            {
                (MapType.LogView, MapType.DisplayField),
                new (
                    source: MapType.LogView,
                    dbRelations: new List<DBRelation>()
                    {
                        // LogView -> effective display fields
                        new (
                            table: BuildEffectiveLogViewDisplayFieldSourceSql(),
                            alias: "LVDF",
                            id: ColumnNames[MapType.LogView],
                            restrictAccess: false),

                        // DisplayField
                        new (
                            target: MapType.DisplayField)
                    }
                )
            },

            // LogView -> TimeIntervalConfiguration
            {
                (MapType.LogView, MapType.TimeIntervalConfiguration),
                new (
                    source: MapType.LogView,
                    dbRelations: new List<DBRelation>()
                    {
                        // LogView -> MessageView
                        new (
                            table: BuildMessageViewProjectedSourceSql(ColumnNames[MapType.TimeIntervalConfiguration], ColumnNames[MapType.TimeIntervalConfiguration]),
                            alias: "LVTIC",
                            id: ColumnNames[MapType.LogView],
                            restrictAccess: false),

                        // TimeIntervalConfiguration
                        new (
                            target: MapType.TimeIntervalConfiguration)
                    }
                )
            },

            // LogView -> Tags
            {
                (MapType.LogView, MapType.ArticleTag),
                new (
                    source: MapType.LogView,
                    dbRelations: new List<DBRelation>()
                    {
                        // LogView -> MessageView tags
                        new (
                            table: BuildMessageViewArticleTagSourceSql(),
                            alias: "LVAT",
                            id: ColumnNames[MapType.LogView],
                            restrictAccess: false),

                        // ArticleTag
                        new (
                            target: MapType.ArticleTag)
                    }
                )
            },

            // LogAgentSource -> Endpoint
            {
                (MapType.LogAgentSource, MapType.EndPointInProcess),
                new (
                    source: MapType.LogAgentSource,
                    dbRelations: new List<DBRelation>()
                    {
                        // LogAgentSource -> Endpoint
                        new (
                            target: MapType.EndPointInProcess,
                            id: ColumnNames[MapType.LogAgentSource])
                    }
                )
            },

            // LogAgentSource -> LogStatusCode
            {
                (MapType.LogAgentSource, MapType.LogStatusCode),
                new (
                    source: MapType.LogAgentSource,
                    dbRelations: new List<DBRelation>()
                    {
                        // LogAgentSource -> LogStatusCode
                        new (
                            target: MapType.LogStatusCode,
                            id: ColumnNames[MapType.LogAgentSource])
                    }
                )
            },

            // DisplayFieldConfiguration -> DisplayFields
            {
                (MapType.DisplayFieldConfiguration, MapType.DisplayField),
                new (
                    source: MapType.DisplayFieldConfiguration,
                    dbRelations: new List<DBRelation>()
                    {
                        // DisplayFieldConfiguration -> DisplayFieldsInDisplayFieldConfigurations
                        new (
                            table: "[DisplayFieldsInDisplayFieldConfigurations]",
                            alias: "DFIDFC",
                            id: ColumnNames[MapType.DisplayFieldConfiguration],
                            restrictAccess: true),

                        // DisplayField
                        new (
                            target: MapType.DisplayField)
                    }
                )
            },

            // DisplayField -> SearchField
            {
                (MapType.DisplayField, MapType.SearchField),
                new (
                    source: MapType.DisplayField,
                    dbRelations: new List<DBRelation>()
                    {
                        // DisplayField -> SearchField
                        new (
                            target: MapType.SearchField,
                            id: ColumnNames[MapType.SearchField])
                    }
                )
            },

            // SearchField -> SearchFieldExpression
            {
                (MapType.SearchField, MapType.SearchFieldExpression),
                new (
                    source: MapType.SearchField,
                    dbRelations: new List<DBRelation>()
                    {
                        // SearchField -> SearchFieldExpression
                        new (
                            target: MapType.SearchFieldExpression,
                            id: ColumnNames[MapType.SearchField])
                    }
                )
            },

            // MessageType -> SearchFieldExpressions
            {
                (MapType.MessageType, MapType.SearchFieldExpression),
                new (
                    source: MapType.MessageType,
                    dbRelations: new List<DBRelation>()
                    {
                        // MessageType -> MessageTypesInSearchFieldExpressions
                        new (
                            table: "[MessageTypesInSearchFieldExpressions]",
                            alias: "MTISFE",
                            id: ColumnNames[MapType.MessageType],
                            restrictAccess: true),

                        // SearchFieldExpression
                        new (
                            target: MapType.SearchFieldExpression)
                    }
                )
            },

            // StyleSheet -> Alarm
            {
                (MapType.StyleSheet, MapType.MonitorAlarm),
                new (
                    source: MapType.StyleSheet,
                    dbRelations: new List<DBRelation>()
                    {
                        // StyleSheet -> MonitorAlarm
                        new (
                            target: MapType.MonitorAlarm,
                            id: ColumnNames[MapType.StyleSheet])
                    }
                )
            },

            // StyleSheet -> MessageTypes
            {
                (MapType.StyleSheet, MapType.MessageType),
                new (
                    source: MapType.StyleSheet,
                    dbRelations: new List<DBRelation>()
                    {
                        // StyleSheet -> StyleSheetsInMessageTypes
                        new (
                            table: "[StyleSheetsInMessageTypes]",
                            alias: "SSIMT",
                            id: ColumnNames[MapType.StyleSheet],
                            restrictAccess: true),

                        // MessageType
                        new (
                            target: MapType.MessageType)
                    }
                )
            },

            #endregion Log Analyzer

            #region Roles

            // Role -> LogViews
            {
                (MapType.Role, MapType.LogView),
                new (
                    source: MapType.Role,
                    dbRelations: new List<DBRelation>()
                    {
                        // Role -> RolesInMessageViews
                        new (
                            table: "[RolesInMessageViews]",
                            alias: "RIMV",
                            id: ColumnNames[MapType.Role],
                            restrictAccess: true),

                        // LogView
                        new (
                            target: MapType.LogView)
                    }
                )
            },

            // Role -> MonitorViews
            {
                (MapType.Role, MapType.MonitorView),
                new (
                    source: MapType.Role,
                    dbRelations: new List<DBRelation>()
                    {
                        // Role -> RolesInMessageViews
                        new (
                            table: "[RolesInMessageViews]",
                            alias: "RIMV",
                            id: ColumnNames[MapType.Role],
                            restrictAccess: true),

                        // MonitorView
                        new (
                            target: MapType.MonitorView)
                    }
                )
            },

            // Role -> UserNotifications
            {
                (MapType.Role, MapType.UserNotification),
                new (
                    source: MapType.Role,
                    dbRelations: new List<DBRelation>()
                    {
                        // Role -> UserNotificationsInRoles
                        new (
                            table: "[UserNotificationsInRoles]",
                            alias: "UNIR",
                            id: ColumnNames[MapType.Role],
                            restrictAccess: true),

                        // UserNotification
                        new (
                            target: MapType.UserNotification)
                    }
                )
            },

            // Role -> Diagram sets
            {
                (MapType.Role, MapType.C4DiagramSet),
                new (
                    source: MapType.Role,
                    dbRelations: new List<DBRelation>()
                    {
                        // Role -> RolesInC4DiagramSets
                        new (
                            table: "[RolesInC4DiagramSets]",
                            alias: "RIC4DS",
                            id: ColumnNames[MapType.Role],
                            restrictAccess: true),

                        // C4DiagramSet
                        new (
                            target: MapType.C4DiagramSet)
                    }
                )
            },

            #endregion Roles

            #region User Notifications

            // UserNotification -> TimeIntervalConfiguration
            {
                (MapType.UserNotification, MapType.TimeIntervalConfiguration),
                new (
                    source: MapType.UserNotification,
                    dbRelations: new List<DBRelation>()
                    {
                        // UserNotification -> TimeIntervalConfiguration
                        new (
                            target: MapType.TimeIntervalConfiguration,
                            id: ColumnNames[MapType.TimeIntervalConfiguration])
                    }
                )
            },

            // TimeIntervalConfiguration -> TimeIntervals
            {
                (MapType.TimeIntervalConfiguration, MapType.TimeInterval),
                new (
                    source: MapType.TimeIntervalConfiguration,
                    dbRelations: new List<DBRelation>()
                    {
                        // TimeIntervalConfiguration -> TimeIntervalsInTimeIntervalConfigs
                        new (
                            table: "[TimeIntervalsInTimeIntervalConfigs]",
                            alias: "TIITIC",
                            id: ColumnNames[MapType.TimeIntervalConfiguration],
                            restrictAccess: true),

                        // TimeInterval
                        new (
                            target: MapType.TimeInterval)
                    }
                )
            },

            #endregion User Notifications
        };

#region Contracts
        // Contract routes are added only when useContracts is true. When it is false, no key has
        // Contract as its Source, and the one key that targets Contract, (C4DiagramNode,
        // Contract), is also missing. A lookup for any of these pairs then finds nothing.
        // Dictionary.Add throws ArgumentException if the key already exists. None of the pairs
        // added here appear in the initializer above, and that must stay true: moving any of them
        // into the initializer would make this block throw whenever contracts are enabled. The
        // Contract entries follow the same hop rules as the rest. Contract to TransportContract
        // has a single target hop with no id argument. Contract to Service and Contract to System
        // pass the target's own column from ColumnNames as the id, not the Contract column.
        if (useContracts)
        {
            // Contract -> ArticleLinks -> Article
            directRelation.Add(
                (MapType.Contract, MapType.Article),
                new(
                    source: MapType.Contract,
                    dbRelations: new List<DBRelation>() {
                        // Contract -> ArticleLinks
                        new(
                            table: BuildArticleLinkSourceSql(MapType.Contract, ArticleLinkEntityType.Contract),
                            alias: "COLA",
                            id: ColumnNames[MapType.Contract],
                            restrictAccess: false),
                        // Article
                        new (target: MapType.Article)
                    }
                )
            );

            // Contract -> Service
            directRelation.Add(
                (MapType.Contract, MapType.Service),
                new(
                    source: MapType.Contract,
                    dbRelations: new List<DBRelation>() {
                        new(target: MapType.Service, id: ColumnNames[MapType.Service])
                    }
                )
            );

            // Contract -> System
            directRelation.Add(
                (MapType.Contract, MapType.System),
                new(
                    source: MapType.Contract,
                    dbRelations: new List<DBRelation>() {
                        new(target: MapType.System, id: ColumnNames[MapType.System])
                    }
                )
            );

            // Contract -> TransportContract
            directRelation.Add(
                (MapType.Contract, MapType.TransportContract),
                new(
                    source: MapType.Contract,
                    dbRelations: new List<DBRelation>() {
                        new(target: MapType.TransportContract)
                    }
                )
            );

            // Contract -> ResourcesInContracts -> Resource
            directRelation.Add(
                (MapType.Contract, MapType.Resource),
                new(
                    source: MapType.Contract,
                    dbRelations: new List<DBRelation>() {
                        new(
                            table: "[ResourcesInContracts]",
                            alias: "RIC",
                            id: ColumnNames[MapType.Contract],
                            restrictAccess: true),
                        // Resource
                        new (
                            target: MapType.Resource)
                    }
                )
            );

            // Contract -> CustomValues
            directRelation.Add(
                (MapType.Contract, MapType.CustomMetaData),
                new(
                    source: MapType.Contract,
                    dbRelations: new List<DBRelation>() {
                        // Contract -> CustomValueToContract
                        new(
                            table: "[CustomFieldsInContracts]",
                            alias: "CFIC",
                            id: ColumnNames[MapType.Contract],
                            restrictAccess: true),

                        // CMDB support.
                        new (
                            table: "[CustomValues]",
                            alias: "CV",
                            id: "[CustomValueId]",
                            restrictAccess: true),

                        // -> CustomValue
                        new (
                            target: MapType.CustomMetaData,
                            id: "[CustomMetaDataId]")
                    }
                )
            );

            // Contract -> ConnectedComponentType
            directRelation.Add(
                (MapType.Contract, MapType.ConnectedComponentType),
                new(
                    source: MapType.Contract,
                    dbRelations: new List<DBRelation>() {
                        // Contract -> ConnectedComponentType bridge
                        new(
                            table: BuildComponentTypeBridgeSql(MapType.Contract),
                            alias: "CCTSRC",
                            id: ColumnNames[MapType.Contract],
                            restrictAccess: false),

                        // -> ConnectedComponentType
                        new (target: MapType.ConnectedComponentType)
                    }
                )
            );

            // C4DiagramNode -> CONTRACT
            directRelation.Add(
                (MapType.C4DiagramNode, MapType.Contract),
                new(
                    source: MapType.C4DiagramNode,
                    dbRelations: new List<DBRelation>() {
                        // C4DiagramNode -> Contract bridge
                        new(
                            table: BuildC4DiagramNodeEntityBridgeSql(C4NodeEntityType.Contract, ColumnNames[MapType.Contract]),
                            alias: "C4DNC",
                            id: ColumnNames[MapType.C4DiagramNode],
                            restrictAccess: false),

                        // Contract
                        new (target: MapType.Contract)
                    }
                )
            );
        }
#endregion Contracts
        // The returned table holds only the routes listed above, plus the Contract routes when
        // useContracts is true. Pairs that are not listed are never inferred here, neither by
        // reversing a key nor by chaining two entries together.
        return directRelation;
    }
}
