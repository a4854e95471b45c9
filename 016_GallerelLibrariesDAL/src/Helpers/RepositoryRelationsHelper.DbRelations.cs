/*
 * Builds a lookup from an ordered pair of MapType values to the SQL join path that leads from the
 * first type to the second. Each path is a DBRelationList that names the source type and holds an
 * ordered list of DBRelation steps. A step is either a bridge table, or a SQL source built by a
 * Build...Sql helper, with an alias and a join column; or it is a typed step that may name a
 * foreign-key column. In every path except the article-to-article link, the last step is the
 * target type. Fixed relations are stored first through the indexer, contract relations follow
 * only when the useContracts argument is true, and one tag relation is added for each entry in
 * TaggableItemTypes. Column names and aliases are read from ColumnNames and Aliases while the
 * table is built.
 */
namespace Gallerel.Libraries.DAL.Helpers;

using System.Collections.Generic;

using Gallerel.Libraries.DAL.Log.Helpers;
using Gallerel.Libraries.Model.Config.Types;

public partial class RepositoryRelationsHelper : FlowSearchHelper
{
    /// <summary>
    /// Builds a fresh dictionary on each call, so each caller gets its own instance. The contract
    /// block and the tag loop at the end read the useContracts argument and TaggableItemTypes as they stand when
    /// the call runs.
    /// </summary>
    private Dictionary<(MapType, MapType), DBRelationList> CreateDBRelationStructure(bool useContracts)
    {



        // The key is an ordered pair, so (Integration, System) and (System, Integration) are
        // different keys, and only the direction written here is stored. The element names from
        // and to only document the pair; tuple element names do not affect conversion to the
        // return type's unnamed tuple.
        var result = new Dictionary<(MapType from, MapType to),DBRelationList>();

        // Integration reaches System only by way of Service. The [ServicesInIntegrations] bridge
        // (alias SI) is joined on the integration column, then come Service and then System. The
        // dictionary holds no Integration-to-Service key. Bridge-table steps like this one pass
        // true as their fourth argument, while steps whose source comes from a Build...Sql helper
        // pass enterpriseOnly: false.
        result[(MapType.Integration, MapType.System)] = new DBRelationList(MapType.Integration,
            new List<DBRelation>
            {
                new DBRelation(table: "[ServicesInIntegrations]", alias: "SI", joinColumn: ColumnNames[MapType.Integration], true),
                new(MapType.Service),
                new(MapType.System)
            });


        // A one-step path with no bridge table and no alias. Service is reached through a
        // foreign-key column named after System.
        result[(MapType.System, MapType.Service)] = new(MapType.System, relation: new List<DBRelation>
        {
            new(MapType.Service, foreignKeyName: ColumnNames[MapType.System])

        });



        // Uses the same foreign-key form as System to Service, keyed here on the Service column.
        result[(MapType.Service, MapType.TransportContract)] = new DBRelationList(MapType.Service,
            relation: new List<DBRelation>
            {
                 new(MapType.TransportContract, foreignKeyName: ColumnNames[MapType.Service])
            });


        // Message types hang off a transport contract through the
        // [MessageTypesInTransportContracts] bridge (alias MTITC), joined on the
        // transport-contract column.
        result[(MapType.TransportContract, MapType.Messagetype)] = new DBRelationList(MapType.TransportContract,
             relation: new List<DBRelation>
             {
                 new(table: "[MessageTypesInTransportContracts]", alias: "MTITC", joinColumn: ColumnNames[MapType.TransportContract], true),
                 new(MapType.Messagetype),
             });

        // Endpoints use the same bridge-then-target shape as message types, through
        // [EndPointsInTransportContracts] under alias EPITC.
        result[(MapType.TransportContract, MapType.Endpoint)] = new(MapType.TransportContract,
             relation: new List<DBRelation>
             {
                new DBRelation(table: "[EndPointsInTransportContracts]", alias: "EPITC", joinColumn: ColumnNames[MapType.TransportContract], true),
                new(MapType.Endpoint),
             });


        // Resources, BPMs and domains reached from Service all start with a bridge table joined on
        // the Service column.
        result[(MapType.Service, MapType.Resource)] = new DBRelationList(MapType.Service,
             relation: new List<DBRelation>
             {
                new DBRelation(table: "[ResourcesInServices]", alias: "RIS", joinColumn: ColumnNames[MapType.Service], true),
                 new(MapType.Resource),
             });


        result[(MapType.Service, MapType.Bpm)] = new DBRelationList(MapType.Service,
             relation: new List<DBRelation>
             {
                 new DBRelation(table: "[BPMServices]", alias: "BS", joinColumn: ColumnNames[MapType.Service], true),
                 new(MapType.Bpm),
             });

        // Domains are found through BPM lanes: [BPMLanes] (alias BL) is joined on the BPM column
        // before the Domain step.
        result[(MapType.Bpm, MapType.Domain)] = new DBRelationList(MapType.Bpm,
             relation: new List<DBRelation>
             {
                 new DBRelation(table: "[BPMLanes]", alias: "BL", joinColumn: ColumnNames[MapType.Bpm], true),
                 new(MapType.Domain),
             });

        // This path is Service-to-Bpm followed by Bpm-to-Domain, with the same tables and the same
        // aliases BS and BL. If either of those entries changes, this one needs the same change to
        // stay consistent with them.
        result[(MapType.Service, MapType.Domain)] = new DBRelationList(MapType.Service,
           relation: new List<DBRelation>
           {

                new DBRelation(table: "[BPMServices]", alias: "BS", joinColumn: ColumnNames[MapType.Service], true),
                 new(MapType.Bpm),
                 new DBRelation(table: "[BPMLanes]", alias: "BL", joinColumn: ColumnNames[MapType.Bpm], true),
                 new(MapType.Domain),
           });

        // Custom fields always take three steps. First the owner's link table is joined on the
        // owner's column, then [CustomValues] (alias CV) is joined on [CustomValueId], and finally
        // Customfield is reached through [CustomMetaDataId]. Each later custom-field entry repeats
        // this shape and changes only the link table and its alias. CV occurs once per path, so
        // reusing it across entries gives no clash inside a path.
        result[(MapType.Integration, MapType.Customfield)] = new DBRelationList(MapType.Integration,
           relation: new List<DBRelation>
           {
               new DBRelation(table: "[CustomFieldsInIntegrations]", alias: "CFII", joinColumn: ColumnNames[MapType.Integration], true),
               new DBRelation(table: "[CustomValues]", alias: "CV", joinColumn: "[CustomValueId]", true),
               new DBRelation(MapType.Customfield, foreignKeyName: "[CustomMetaDataId]"),
           });


        // The System owner uses [CustomFieldsInSystems] with alias CFISY, which keeps it apart
        // from the Service owner's CFIS.
        result[(MapType.System, MapType.Customfield)] = new DBRelationList(MapType.System,
           relation: new List<DBRelation>
           {
               new DBRelation(table: "[CustomFieldsInSystems]", alias: "CFISY", joinColumn: ColumnNames[MapType.System], true),
               new DBRelation(table: "[CustomValues]", alias: "CV", joinColumn: "[CustomValueId]", true),
               new DBRelation(MapType.Customfield, foreignKeyName: "[CustomMetaDataId]"),
           });

        // The Service owner's link table is joined on the Service column. The CV and Customfield
        // steps are the same as for every other owner.
        result[(MapType.Service, MapType.Customfield)] = new DBRelationList(MapType.Service,
          relation: new List<DBRelation>
          {
              new DBRelation(table: "[CustomFieldsInServices]", alias: "CFIS", joinColumn: ColumnNames[MapType.Service], true),
              new DBRelation(table: "[CustomValues]", alias: "CV", joinColumn: "[CustomValueId]", true),
              new DBRelation(MapType.Customfield, foreignKeyName: "[CustomMetaDataId]"),
          });

        // The BPM owner follows the three-step custom-field shape, through [CustomFieldsInBPMs]
        // under alias CFIB.
        result[(MapType.Bpm, MapType.Customfield)] = new DBRelationList(MapType.Bpm,
         relation: new List<DBRelation>
         {
             new DBRelation(table: "[CustomFieldsInBPMs]", alias: "CFIB", joinColumn: ColumnNames[MapType.Bpm], true),
             new DBRelation(table: "[CustomValues]", alias: "CV", joinColumn: "[CustomValueId]", true),
             new DBRelation(MapType.Customfield, foreignKeyName: "[CustomMetaDataId]"),
         });

        // The Domain owner follows the same shape, through [CustomFieldsInDomains] under alias
        // CFID.
        result[(MapType.Domain, MapType.Customfield)] = new DBRelationList(MapType.Domain,
         relation: new List<DBRelation>
         {
             new DBRelation(table: "[CustomFieldsInDomains]", alias: "CFID", joinColumn: ColumnNames[MapType.Domain], true),
             new DBRelation(table: "[CustomValues]", alias: "CV", joinColumn: "[CustomValueId]", true),
             new DBRelation(MapType.Customfield, foreignKeyName: "[CustomMetaDataId]"),
         });

        // The endpoint, message-type and resource owners differ from those above only in link
        // table and alias.
        result[(MapType.Endpoint, MapType.Customfield)] = new DBRelationList(MapType.Endpoint,
             relation: new List<DBRelation>
             {
                 new DBRelation(table: "[CustomFieldsInEndPoints]", alias: "CFIEP", joinColumn: ColumnNames[MapType.Endpoint], true),
                 new DBRelation(table: "[CustomValues]", alias: "CV", joinColumn: "[CustomValueId]", true),
                 new DBRelation(MapType.Customfield, foreignKeyName: "[CustomMetaDataId]"),
             });

        result[(MapType.Messagetype, MapType.Customfield)] = new DBRelationList(MapType.Messagetype,
             relation: new List<DBRelation>
             {
                 new DBRelation(table: "[CustomFieldsInMessageTypes]", alias: "CFIMT", joinColumn: ColumnNames[MapType.Messagetype], true),
                 new DBRelation(table: "[CustomValues]", alias: "CV", joinColumn: "[CustomValueId]", true),
                 new DBRelation(MapType.Customfield, foreignKeyName: "[CustomMetaDataId]"),
             });

        result[(MapType.Resource, MapType.Customfield)] = new DBRelationList(MapType.Resource,
             relation: new List<DBRelation>
             {
                 new DBRelation(table: "[CustomFieldsInResources]", alias: "CFIR", joinColumn: ColumnNames[MapType.Resource], true),
                 new DBRelation(table: "[CustomValues]", alias: "CV", joinColumn: "[CustomValueId]", true),
                 new DBRelation(MapType.Customfield, foreignKeyName: "[CustomMetaDataId]"),
             });

        // Article links come from BuildArticleLinkSourceSql, which is given the owner's MapType
        // and the matching ArticleLinkEntityType side by side. The result is joined on the owner's
        // column under an alias of its own, here ILA, and the typed Article step follows.
        result[(MapType.Integration, MapType.Article)] = new DBRelationList(MapType.Integration,
            relation: new List<DBRelation>
            {
                new DBRelation(table: BuildArticleLinkSourceSql(MapType.Integration, ArticleLinkEntityType.Integration),
                               alias: "ILA",
                               joinColumn: ColumnNames[MapType.Integration],
                               useNoLock: false),
                new DBRelation(MapType.Article)
            });

        // The System owner uses alias SYLA and ArticleLinkEntityType.System, so its source differs
        // from Service's SVLA path.
        result[(MapType.System, MapType.Article)] = new DBRelationList(MapType.System,
            relation: new List<DBRelation>
            {
                new DBRelation(table: BuildArticleLinkSourceSql(MapType.System, ArticleLinkEntityType.System),
                               alias: "SYLA",
                               joinColumn: ColumnNames[MapType.System],
                               useNoLock: false),
                new DBRelation(MapType.Article)
            });

        result[(MapType.Service, MapType.Article)] = new DBRelationList(MapType.Service,
            relation: new List<DBRelation>
            {
                new DBRelation(table: BuildArticleLinkSourceSql(MapType.Service, ArticleLinkEntityType.Service),
                               alias: "SVLA",
                               joinColumn: ColumnNames[MapType.Service],
                               useNoLock: false),
                new DBRelation(MapType.Article)
            });

        // The message-type owner passes ArticleLinkEntityType.MessageType and uses alias MTLA.
        result[(MapType.Messagetype, MapType.Article)] = new DBRelationList(MapType.Messagetype,
            relation: new List<DBRelation>
            {
                new DBRelation(table: BuildArticleLinkSourceSql(MapType.Messagetype, ArticleLinkEntityType.MessageType),
                               alias: "MTLA",
                               joinColumn: ColumnNames[MapType.Messagetype],
                               useNoLock: false),
                new DBRelation(MapType.Article)
            });

        result[(MapType.Endpoint, MapType.Article)] = new DBRelationList(MapType.Endpoint,
            relation: new List<DBRelation>
            {
                new DBRelation(table: BuildArticleLinkSourceSql(MapType.Endpoint, ArticleLinkEntityType.EndPoint),
                               alias: "EPLA",
                               joinColumn: ColumnNames[MapType.Endpoint],
                               useNoLock: false),
                new DBRelation(MapType.Article)
            });

        result[(MapType.Domain, MapType.Article)] = new DBRelationList(MapType.Domain,
            relation: new List<DBRelation>
            {
                new DBRelation(table: BuildArticleLinkSourceSql(MapType.Domain, ArticleLinkEntityType.Domain),
                               alias: "DOLA",
                               joinColumn: ColumnNames[MapType.Domain],
                               useNoLock: false),
                new DBRelation(MapType.Article)
            });

        // Resource, Application and Category article paths use aliases RIA, AIA and CIA. Each is
        // built the same way as the paths above, with its own entity type.
        result[(MapType.Resource, MapType.Article)] = new DBRelationList(MapType.Resource,
            relation: new List<DBRelation>
            {
                new DBRelation(table: BuildArticleLinkSourceSql(MapType.Resource, ArticleLinkEntityType.Resource),
                               alias: "RIA",
                               joinColumn: ColumnNames[MapType.Resource],
                               useNoLock: false),
                new DBRelation(MapType.Article)
            });

        result[(MapType.Application, MapType.Article)] = new DBRelationList(MapType.Application,
            relation: new List<DBRelation>
            {
                new DBRelation(table: BuildArticleLinkSourceSql(MapType.Application, ArticleLinkEntityType.Application),
                               alias: "AIA",
                               joinColumn: ColumnNames[MapType.Application],
                               useNoLock: false),
                new DBRelation(MapType.Article)
            });

        result[(MapType.Category, MapType.Article)] = new DBRelationList(MapType.Category,
            relation: new List<DBRelation>
            {
                new DBRelation(table: BuildArticleLinkSourceSql(MapType.Category, ArticleLinkEntityType.Category),
                               alias: "CIA",
                               joinColumn: ColumnNames[MapType.Category],
                               useNoLock: false),
                new DBRelation(MapType.Article)
            });

        // Articles carry custom fields like any other owner, through [CustomFieldsInArticles]
        // under alias CFIA.
        result[(MapType.Article, MapType.Customfield)] = new DBRelationList(MapType.Article,
                        relation: new List<DBRelation>
                        {
                            new DBRelation(table: "[CustomFieldsInArticles]", alias: "CFIA", joinColumn: ColumnNames[MapType.Article], true),
                            new DBRelation(table: "[CustomValues]", alias: "CV", joinColumn: "[CustomValueId]", true),
                            new DBRelation(MapType.Customfield, foreignKeyName: "[CustomMetaDataId]"),
                        });

        // The article-to-article path ends in a second SQL source, not a typed Article step.
        // BuildArticleLinksSourceSql is joined on the article column under alias AL.
        // ArticleTargetSourceSql is then joined on [OtherArticleId] under the alias from
        // SelfEdgeTargetAlias(MapType.Article). Source and target are the same type, so the target
        // step carries its own alias instead of a bare MapType step. Both steps pass false as
        // their fourth argument.
        result[(MapType.Article, MapType.Article)] = new DBRelationList(MapType.Article,
            relation: new List<DBRelation>
            {
                new DBRelation(table: BuildArticleLinksSourceSql(), alias: "AL", joinColumn: ColumnNames[MapType.Article], false),
                new DBRelation(table: ArticleTargetSourceSql, alias: SelfEdgeTargetAlias(MapType.Article), joinColumn: "[OtherArticleId]", false)
            });

        // Image references and file references both come from BuildAssetArticleReferenceSourceSql
        // and differ only in the AssetKind passed (Image or File), the alias (ARIMG or ARFIL) and
        // the target type.
        result[(MapType.Article, MapType.AssetArticleReference)] = new DBRelationList(MapType.Article,
            relation: new List<DBRelation>
            {
                new DBRelation(table: BuildAssetArticleReferenceSourceSql(AssetKind.Image),
                               alias: "ARIMG",
                               joinColumn: ColumnNames[MapType.Article],
                               useNoLock: false),
                new DBRelation(MapType.AssetArticleReference)
            });

        // The file-reference path mirrors the image path above, with AssetKind.File, alias ARFIL
        // and FileAssetArticleReference as the final step.
        result[(MapType.Article, MapType.FileAssetArticleReference)] =
                        new DBRelationList(MapType.Article,
                                           relation: new List<DBRelation>
                                           {
                                               new DBRelation(table: BuildAssetArticleReferenceSourceSql(AssetKind.File),
                                                              alias: "ARFIL",
                                                              joinColumn: ColumnNames[MapType.Article],
                                                              useNoLock: false),
                                               new DBRelation(MapType.FileAssetArticleReference)
                                           });

        // Component types are reached through BuildComponentTypeBridgeSql, which receives the
        // source MapType. Its result is joined on the source's column under an alias ending in
        // CTSRC, and Componenttype follows.
        result[(MapType.Messagetype, MapType.Componenttype)] = new DBRelationList(MapType.Messagetype,
                        relation: new List<DBRelation>
                        {
                            new DBRelation(table: BuildComponentTypeBridgeSql(MapType.Messagetype),
                                           alias: "MTCTSRC",
                                           joinColumn: ColumnNames[MapType.Messagetype],
                                           useNoLock: false),
                            new DBRelation(MapType.Componenttype)
                        });

        result[(MapType.Endpoint, MapType.Componenttype)] = new DBRelationList(MapType.Endpoint,
                        relation: new List<DBRelation>
                        {
                            new DBRelation(table: BuildComponentTypeBridgeSql(MapType.Endpoint),
                                           alias: "EPCTSRC",
                                           joinColumn: ColumnNames[MapType.Endpoint],
                                           useNoLock: false),
                            new DBRelation(MapType.Componenttype)
                        });

        result[(MapType.Service, MapType.Componenttype)] = new DBRelationList(MapType.Service,
                        relation: new List<DBRelation>
                        {
                            new DBRelation(table: BuildComponentTypeBridgeSql(MapType.Service),
                                           alias: "SCTSRC",
                                           joinColumn: ColumnNames[MapType.Service],
                                           useNoLock: false),
                            new DBRelation(MapType.Componenttype)
                        });

        // System, Integration and Domain use the same component-type shape, with aliases SYCTSRC,
        // ICTSRC and DCTSRC.
        result[(MapType.System, MapType.Componenttype)] = new DBRelationList(MapType.System,
                        relation: new List<DBRelation>
                        {
                            new DBRelation(table: BuildComponentTypeBridgeSql(MapType.System),
                                           alias: "SYCTSRC",
                                           joinColumn: ColumnNames[MapType.System],
                                           useNoLock: false),
                            new DBRelation(MapType.Componenttype)
                        });

        result[(MapType.Integration, MapType.Componenttype)] = new DBRelationList(MapType.Integration,
                        relation: new List<DBRelation>
                        {
                            new DBRelation(table: BuildComponentTypeBridgeSql(MapType.Integration),
                                           alias: "ICTSRC",
                                           joinColumn: ColumnNames[MapType.Integration],
                                           useNoLock: false),
                            new DBRelation(MapType.Componenttype)
                        });


        result[(MapType.Domain, MapType.Componenttype)] = new DBRelationList(MapType.Domain,
                        relation: new List<DBRelation>
                        {
                            new DBRelation(table: BuildComponentTypeBridgeSql(MapType.Domain),
                                           alias: "DCTSRC",
                                           joinColumn: ColumnNames[MapType.Domain],
                                           useNoLock: false),
                            new DBRelation(MapType.Componenttype)
                        });




        // A diagram set reaches its diagrams in one step, through a foreign key named after the
        // C4DiagramSet column. Named arguments let the foreign key be listed before the type here.
        result[(MapType.C4DiagramSet, MapType.C4Diagram)] = new DBRelationList(MapType.C4DiagramSet,
                                                                               relation: new List<DBRelation>
                                                                               {
                                                                                   new DBRelation(foreignKeyName: ColumnNames[MapType.C4DiagramSet],
                                                                                                  type: MapType.C4Diagram)
                                                                               });


        // Diagram nodes are mapped to entities through BuildC4DiagramNodeEntityBridgeSql, which is
        // given a C4NodeEntityType and the target's column name and is joined on the diagram
        // column. The System path passes C4NodeEntityType.SystemEndpoint as its node type.
        result[(MapType.C4Diagram, MapType.System)] = new DBRelationList(MapType.C4Diagram,
                                                                            relation: new List<DBRelation>
                                                                            {
                                                                                new DBRelation(table: BuildC4DiagramNodeEntityBridgeSql(C4NodeEntityType.System,
                                                                                                                                        ColumnNames[MapType.System]),
                                                                                               alias: "C4DNSY",
                                                                                               joinColumn: ColumnNames[MapType.C4Diagram],
                                                                                               useNoLock: false),
                                                                                new DBRelation(MapType.System)
                                                                            });

        // The Service path uses the same node bridge with C4NodeEntityType.Service and the Service
        // column, under alias C4DNS.
        result[(MapType.C4Diagram, MapType.Service)] = new DBRelationList(MapType.C4Diagram,
                                                                             relation: new List<DBRelation>
                                                                             {
                                                                                 new DBRelation(table: BuildC4DiagramNodeEntityBridgeSql(C4NodeEntityType.Service,
                                                                                                                                         ColumnNames[MapType.Service]),
                                                                                                alias: "C4DNS",
                                                                                                joinColumn: ColumnNames[MapType.C4Diagram],
                                                                                                useNoLock: false),
                                                                                 new DBRelation(MapType.Service)
                                                                             });

        // The Integration path passes C4NodeEntityType.Integration and the Integration column,
        // under alias C4DNI.
        result[(MapType.C4Diagram, MapType.Integration)] = new DBRelationList(MapType.C4Diagram,
                                                                                 relation: new List<DBRelation>
                                                                                 {
                                                                                     new DBRelation(table: BuildC4DiagramNodeEntityBridgeSql(C4NodeEntityType.Integration,
                                                                                                                                             ColumnNames[MapType.Integration]),
                                                                                                    alias: "C4DNI",
                                                                                                    joinColumn: ColumnNames[MapType.C4Diagram],
                                                                                                    useNoLock: false),
                                                                                     new DBRelation(MapType.Integration)
                                                                                 });

        // Domains come from diagram boundaries, not from nodes. [C4DiagramBoundaries] is a plain
        // bridge table joined on the diagram column.
        result[(MapType.C4Diagram, MapType.Domain)] = new DBRelationList(MapType.C4Diagram,
                                         relation: new List<DBRelation>
                                         {
                                             new DBRelation(table: "[C4DiagramBoundaries]", alias: "C4DB", joinColumn: ColumnNames[MapType.C4Diagram], true),
                                             new DBRelation(MapType.Domain),
                                         });

        // Articles linked from diagram nodes come from BuildC4DiagramNodeArticleSourceSql, which
        // takes no argument, joined on the diagram column.
        result[(MapType.C4Diagram, MapType.Article)] = new DBRelationList(MapType.C4Diagram,
                        relation: new List<DBRelation>
                        {
                            new DBRelation(table: BuildC4DiagramNodeArticleSourceSql(),
                                           alias: "C4DNA",
                                           joinColumn: ColumnNames[MapType.C4Diagram],
                                           useNoLock: false),
                            new DBRelation(MapType.Article)
                        });

        // Diagrams carry custom fields through [CustomFieldsInC4Diagrams] under alias CFIC4D,
        // followed by the shared CV and Customfield steps.
        result[(MapType.C4Diagram, MapType.Customfield)] = new DBRelationList(MapType.C4Diagram,
                                             relation: new List<DBRelation>
                                             {
                                                 new DBRelation(table: "[CustomFieldsInC4Diagrams]", alias: "CFIC4D", joinColumn: ColumnNames[MapType.C4Diagram], true),
                                                 new DBRelation(table: "[CustomValues]", alias: "CV", joinColumn: "[CustomValueId]", true),
                                                 new DBRelation(MapType.Customfield, foreignKeyName: "[CustomMetaDataId]"),
                                             });




        // Resource, Application, Category and Source paths all use
        // BuildResourcesInMonitorViewsSourceSql, each passing the target's column name. The four
        // paths from a monitor view differ only in that column, the alias (MVR, MVA, MVC or MVS)
        // and the final typed step.
        result[(MapType.Monitorview, MapType.Resource)] = new DBRelationList(MapType.Monitorview,
                    relation: new List<DBRelation>
                    {
                        new DBRelation(table: BuildResourcesInMonitorViewsSourceSql(ColumnNames[MapType.Resource]),
                                       alias: "MVR",
                                       joinColumn: ColumnNames[MapType.Monitorview],
                                       useNoLock: false),
                        new DBRelation(MapType.Resource)
                    });

        result[(MapType.Monitorview, MapType.Application)] = new DBRelationList(MapType.Monitorview,
                    relation: new List<DBRelation>
                    {
                        new DBRelation(table: BuildResourcesInMonitorViewsSourceSql(ColumnNames[MapType.Application]),
                                       alias: "MVA",
                                       joinColumn: ColumnNames[MapType.Monitorview],
                                       useNoLock: false),
                        new DBRelation(MapType.Application)
                    });

        result[(MapType.Monitorview, MapType.Category)] = new DBRelationList(MapType.Monitorview,
                    relation: new List<DBRelation>
                    {
                        new DBRelation(table: BuildResourcesInMonitorViewsSourceSql(ColumnNames[MapType.Category]),
                                       alias: "MVC",
                                       joinColumn: ColumnNames[MapType.Monitorview],
                                       useNoLock: false),
                        new DBRelation(MapType.Category)
                    });

        // Alarm plugins are linked to monitor views through the plain [AlarmsInMessageViews]
        // bridge under alias ALIMV.
        result[(MapType.Monitorview, MapType.Alarmplugin)] = new DBRelationList(MapType.Monitorview,
                    relation: new List<DBRelation>
                    {
                        new DBRelation(table: "[AlarmsInMessageViews]", alias: "ALIMV", joinColumn: ColumnNames[MapType.Monitorview], true),
                        new DBRelation(MapType.Alarmplugin)
                    });

        // The display-field configuration comes from BuildMessageViewProjectedSourceSql, which is
        // passed the [CustomizedColumnsOnDisplayFieldConfigurationId] column and the
        // Displayfieldconfiguration column. The Logview path below passes the same pair under
        // alias LVDFC.
        result[(MapType.Monitorview, MapType.Displayfieldconfiguration)] = new DBRelationList(MapType.Monitorview,
                    relation: new List<DBRelation>
                    {
                        new DBRelation(table: BuildMessageViewProjectedSourceSql("[CustomizedColumnsOnDisplayFieldConfigurationId]", ColumnNames[MapType.Displayfieldconfiguration]),
                                       alias: "MVDFC",
                                       joinColumn: ColumnNames[MapType.Monitorview],
                                       useNoLock: false),
                        new DBRelation(MapType.Displayfieldconfiguration)
                    });

        // User notifications hang off monitor views through [MessageViewsInUserNotifications]
        // under alias MVIUN.
        result[(MapType.Monitorview, MapType.Usernotification)] = new DBRelationList(MapType.Monitorview,
                    relation: new List<DBRelation>
                    {
                        new DBRelation(table: "[MessageViewsInUserNotifications]", alias: "MVIUN", joinColumn: ColumnNames[MapType.Monitorview], true),
                        new DBRelation(MapType.Usernotification)
                    });

        result[(MapType.Monitorview, MapType.Source)] = new DBRelationList(MapType.Monitorview,
                    relation: new List<DBRelation>
                    {
                        new DBRelation(table: BuildResourcesInMonitorViewsSourceSql(ColumnNames[MapType.Source]),
                                       alias: "MVS",
                                       joinColumn: ColumnNames[MapType.Monitorview],
                                       useNoLock: false),
                        new DBRelation(MapType.Source)
                    });

        // Application, Category and Resource are each reached from Source in one step, with the
        // Source column as the foreign key and no alias.
        result[(MapType.Source, MapType.Application)] = new DBRelationList(MapType.Source,
                    relation: new List<DBRelation>
                    {
                        new DBRelation(MapType.Application, foreignKeyName: ColumnNames[MapType.Source]),
                    });

        result[(MapType.Source, MapType.Category)] = new DBRelationList(MapType.Source,
                    relation: new List<DBRelation>
                    {
                        new DBRelation(MapType.Category, foreignKeyName: ColumnNames[MapType.Source]),
                    });

        result[(MapType.Source, MapType.Resource)] = new DBRelationList(MapType.Source,
                    relation: new List<DBRelation>
                    {
                        new DBRelation(MapType.Resource, foreignKeyName: ColumnNames[MapType.Source]),
                    });

        // Application and Category reach Resource the same way, each using its own column as the
        // foreign key.
        result[(MapType.Application, MapType.Resource)] = new DBRelationList(MapType.Application,
                    relation: new List<DBRelation>
                    {
                        new DBRelation(MapType.Resource, foreignKeyName: ColumnNames[MapType.Application]),
                    });

        result[(MapType.Category, MapType.Resource)] = new DBRelationList(MapType.Category,
                    relation: new List<DBRelation>
                    {
                        new DBRelation(MapType.Resource, foreignKeyName: ColumnNames[MapType.Category]),
                    });

        // Log agents are linked to log views through [LogAgentSourcesInMessageViews] under alias
        // LASIMV, joined on the Logview column.
        result[(MapType.Logview, MapType.Logagent)] = new DBRelationList(MapType.Logview,
                    relation: new List<DBRelation>
                    {
                        new DBRelation(table: "[LogAgentSourcesInMessageViews]", alias: "LASIMV", joinColumn: ColumnNames[MapType.Logview], true),
                        new DBRelation(MapType.Logagent)
                    });

        result[(MapType.Logview, MapType.Displayfieldconfiguration)] = new DBRelationList(MapType.Logview,
                    relation: new List<DBRelation>
                    {
                        new DBRelation(table: BuildMessageViewProjectedSourceSql("[CustomizedColumnsOnDisplayFieldConfigurationId]", ColumnNames[MapType.Displayfieldconfiguration]),
                                       alias: "LVDFC",
                                       joinColumn: ColumnNames[MapType.Logview],
                                       useNoLock: false),
                        new DBRelation(MapType.Displayfieldconfiguration)
                    });

        // Display fields for a log view come from BuildEffectiveLogViewDisplayFieldSourceSql,
        // which takes no argument and is joined on the Logview column.
        result[(MapType.Logview, MapType.Displayfield)] = new DBRelationList(MapType.Logview,
                    relation: new List<DBRelation>
                    {
                        new DBRelation(table: BuildEffectiveLogViewDisplayFieldSourceSql(),
                                       alias: "LVDF",
                                       joinColumn: ColumnNames[MapType.Logview],
                                       useNoLock: false),
                        new DBRelation(MapType.Displayfield)
                    });

        // Here BuildMessageViewProjectedSourceSql gets the Timeintervalconfig column name as both
        // of its arguments. The display-field configuration paths pass two different names.
        result[(MapType.Logview, MapType.Timeintervalconfig)] = new DBRelationList(MapType.Logview,
                    relation: new List<DBRelation>
                    {
                        new DBRelation(table: BuildMessageViewProjectedSourceSql(ColumnNames[MapType.Timeintervalconfig], ColumnNames[MapType.Timeintervalconfig]),
                                       alias: "LVTIC",
                                       joinColumn: ColumnNames[MapType.Logview],
                                       useNoLock: false),
                        new DBRelation(MapType.Timeintervalconfig)
                    });


        // Endpoints and log-agent values are each reached from a log agent in one step, through
        // the Logagent column as foreign key.
        result[(MapType.Logagent, MapType.Endpoint)] = new DBRelationList(MapType.Logagent,
                    relation: new List<DBRelation>
                    {
                        new DBRelation(MapType.Endpoint, foreignKeyName: ColumnNames[MapType.Logagent])
                    });

        result[(MapType.Logagent, MapType.Logagentvalue)] = new DBRelationList(MapType.Logagent,
                    relation: new List<DBRelation>
                    {
                        new DBRelation(MapType.Logagentvalue, foreignKeyName: ColumnNames[MapType.Logagent])
                    });


        // Display fields belong to a configuration through the
        // [DisplayFieldsInDisplayFieldConfigurations] bridge under alias DFIDFC.
        result[(MapType.Displayfieldconfiguration, MapType.Displayfield)] = new DBRelationList(MapType.Displayfieldconfiguration,
                    relation: new List<DBRelation>
                    {
                        new DBRelation(table: "[DisplayFieldsInDisplayFieldConfigurations]", alias: "DFIDFC", joinColumn: ColumnNames[MapType.Displayfieldconfiguration], true),
                        new DBRelation(MapType.Displayfield)
                    });


        // Unlike most foreign-key steps, this one names the target's column (Searchfield) rather
        // than the source's. The next entry uses that same Searchfield column as its foreign key,
        // this time with Searchfield as the source.
        result[(MapType.Displayfield, MapType.Searchfield)] = new DBRelationList(MapType.Displayfield,
                    relation: new List<DBRelation>
                    {
                        new DBRelation(MapType.Searchfield, foreignKeyName: ColumnNames[MapType.Searchfield])
                    });

        // Expressions are reached from a search field through the Searchfield column as foreign
        // key.
        result[(MapType.Searchfield, MapType.Searchfieldexpression)] = new DBRelationList(MapType.Searchfield,
                    relation: new List<DBRelation>
                    {
                        new DBRelation(MapType.Searchfieldexpression, foreignKeyName: ColumnNames[MapType.Searchfield])
                    });

        // Message types reach search field expressions through the
        // [MessageTypesInSearchFieldExpressions] bridge under alias MTISFE.
        result[(MapType.Messagetype, MapType.Searchfieldexpression)] = new DBRelationList(MapType.Messagetype,
                    relation: new List<DBRelation>
                    {
                        new DBRelation(table: "[MessageTypesInSearchFieldExpressions]", alias: "MTISFE", joinColumn: ColumnNames[MapType.Messagetype], true),
                        new DBRelation(MapType.Searchfieldexpression)
                    });

        // Alarm plugins are reached from a stylesheet through the Stylesheets column as foreign
        // key. Message types need the [StyleSheetsInMessageTypes] bridge instead.
        result[(MapType.Stylesheets, MapType.Alarmplugin)] = new DBRelationList(MapType.Stylesheets,
                    relation: new List<DBRelation>
                    {
                        new DBRelation(MapType.Alarmplugin, foreignKeyName: ColumnNames[MapType.Stylesheets])
                    });

        result[(MapType.Stylesheets, MapType.Messagetype)] = new DBRelationList(MapType.Stylesheets,
                    relation: new List<DBRelation>
                    {
                        new DBRelation(table: "[StyleSheetsInMessageTypes]", alias: "SSIMT", joinColumn: ColumnNames[MapType.Stylesheets], true),
                        new DBRelation(MapType.Messagetype)
                    });

        // Role to Logview and Role to Monitorview share the [RolesInMessageViews] table and the
        // alias RIMV, so the two paths differ only in their final typed step.
        result[(MapType.Role, MapType.Logview)] = new DBRelationList(MapType.Role,
                    relation: new List<DBRelation>
                    {
                        new DBRelation(table: "[RolesInMessageViews]", alias: "RIMV", joinColumn: ColumnNames[MapType.Role], true),
                        new DBRelation(MapType.Logview)
                    });

        result[(MapType.Role, MapType.Monitorview)] = new DBRelationList(MapType.Role,
            relation: new List<DBRelation>
            {
                new DBRelation(table: "[RolesInMessageViews]", alias: "RIMV", joinColumn: ColumnNames[MapType.Role], true),
                new DBRelation(MapType.Monitorview)
            });

        // Notifications are linked to roles through [UserNotificationsInRoles] under alias UNIR.
        result[(MapType.Role, MapType.Usernotification)] = new DBRelationList(MapType.Role,
            relation: new List<DBRelation>
            {
                new DBRelation(table: "[UserNotificationsInRoles]", alias: "UNIR", joinColumn: ColumnNames[MapType.Role], true),
                new DBRelation(MapType.Usernotification)
            });

       // Diagram sets are linked to roles through [RolesInC4DiagramSets] under alias RIC4DS.
       result[(MapType.Role, MapType.C4DiagramSet)] = new DBRelationList(MapType.Role,
          relation: new List<DBRelation>
          {
                new DBRelation(table: "[RolesInC4DiagramSets]", alias: "RIC4DS", joinColumn: ColumnNames[MapType.Role], true),
                new DBRelation(MapType.C4DiagramSet)
          });

        // User, ActiveDirectoryGroup and Policy each reach Role through their own bridge ending in
        // InRoles, and Claim reaches Policy the same way. There is no Claim-to-Role key, so a
        // claim's roles lie across two entries.
        result[(MapType.User, MapType.Role)] = new DBRelationList(MapType.User,
                relation: new List<DBRelation>
                {
                        new DBRelation(table: "[UsersInRoles]", alias: "UIR", joinColumn: ColumnNames[MapType.User], true),
                        new DBRelation(MapType.Role),
                });

        result[(MapType.ActiveDirectoryGroup, MapType.Role)] = new DBRelationList(MapType.ActiveDirectoryGroup,
                relation: new List<DBRelation>
                {
                        new DBRelation(table: "[ActiveDirectoryGroupsInRoles]", alias: "ADGIR", joinColumn: ColumnNames[MapType.ActiveDirectoryGroup], true),
                        new DBRelation(MapType.Role),
                });

        result[(MapType.Policy, MapType.Role)] = new DBRelationList(MapType.Policy,
                relation: new List<DBRelation>
                {
                        new DBRelation(table: "[PoliciesInRoles]", alias: "PIR", joinColumn: ColumnNames[MapType.Policy], true),
                        new DBRelation(MapType.Role),
                });

        result[(MapType.Claim, MapType.Policy)] = new DBRelationList(MapType.Claim,
                relation: new List<DBRelation>
                {
                        new DBRelation(table: "[ClaimsInPolicies]", alias: "CIP", joinColumn: ColumnNames[MapType.Claim], true),
                        new DBRelation(MapType.Policy),
                });




        // The notification path names the target's Timeintervalconfig column as its foreign key,
        // the same choice as Displayfield to Searchfield.
        result[(MapType.Usernotification, MapType.Timeintervalconfig)] = new DBRelationList(MapType.Usernotification,
                    relation: new List<DBRelation>
                    {
                        new DBRelation(MapType.Timeintervalconfig, foreignKeyName: ColumnNames[MapType.Timeintervalconfig]),
                    });


        // Interval definitions are reached through [TimeIntervalsInTimeIntervalConfigs] under
        // alias TIITIC, joined on the config column.
        result[(MapType.Timeintervalconfig, MapType.Timeintervaldefinition)] = new DBRelationList(MapType.Timeintervalconfig,
            relation: new List<DBRelation>
            {
                new DBRelation(table: "[TimeIntervalsInTimeIntervalConfigs]", alias: "TIITIC", joinColumn: ColumnNames[MapType.Timeintervalconfig], true),
                new DBRelation(MapType.Timeintervaldefinition),
            });

        // Contract relations are added only when useContracts is true. Otherwise no key has
        // Contract as its source, and the C4Diagram-to-Contract key is also missing. These entries
        // use Add rather than the indexer, so a key already present throws ArgumentException
        // instead of being overwritten; none of these pairs is set above.
        if (useContracts == true)
        {
            // The contract's article path follows the same BuildArticleLinkSourceSql shape as the
            // other owners, under alias COLA.
            result.Add((MapType.Contract, MapType.Article),
                       new DBRelationList(MapType.Contract,
                                          relation: new List<DBRelation>
                                          {
                                              new DBRelation(table: BuildArticleLinkSourceSql(MapType.Contract, ArticleLinkEntityType.Contract),
                                                             alias: "COLA",
                                                             joinColumn: ColumnNames[MapType.Contract],
                                                             useNoLock: false),
                                              new DBRelation(MapType.Article)
                                          }));
            // Service and System are reached from Contract through foreign keys named after the
            // target type's column.
            result.Add((MapType.Contract, MapType.Service),
                        new DBRelationList(MapType.Contract,
                                           relation: new List<DBRelation>
                                           {
                                               new DBRelation(MapType.Service, foreignKeyName:  ColumnNames[MapType.Service])
                                           }));

            result.Add((MapType.Contract, MapType.System),
                        new DBRelationList(MapType.Contract,
                                           relation: new List<DBRelation>
                                           {
                                               new DBRelation(MapType.System, foreignKeyName:  ColumnNames[MapType.System])
                                           }));


            // Transport contracts are a single typed step, with no foreign-key name and no bridge
            // table.
            result.Add((MapType.Contract, MapType.TransportContract),
                        new DBRelationList(MapType.Contract,
                                           relation: new List<DBRelation>
                                           {
                                               new DBRelation(MapType.TransportContract)
                                           }));


            // Resources are linked to contracts through [ResourcesInContracts] under alias RIC,
            // joined on the Contract column.
            result.Add((MapType.Contract, MapType.Resource),
                       new DBRelationList(MapType.Contract,
                                          relation: new List<DBRelation>
                                          {
                                              new DBRelation(table: "[ResourcesInContracts]", alias: "RIC", joinColumn: ColumnNames[MapType.Contract], true),
                                              new DBRelation(MapType.Resource),
                                          }));

            // Contract custom fields follow the usual three steps, through
            // [CustomFieldsInContracts] under alias CFIC.
            result.Add((MapType.Contract, MapType.Customfield),
                       new DBRelationList(MapType.Contract,
                                          relation: new List<DBRelation>
                                          {
                                              new DBRelation(table: "[CustomFieldsInContracts]", alias: "CFIC", joinColumn: ColumnNames[MapType.Contract], true),
                                              new DBRelation(table: "[CustomValues]", alias: "CV", joinColumn: "[CustomValueId]", true),
                                              new DBRelation(MapType.Customfield, foreignKeyName: "[CustomMetaDataId]")
                                          }));



            // The component-type path for contracts uses
            // BuildComponentTypeBridgeSql(MapType.Contract) under alias CCTSRC.
            result.Add((MapType.Contract, MapType.Componenttype),
                        new DBRelationList(MapType.Contract,
                                           relation: new List<DBRelation>
                                           {
                                               new DBRelation(table: BuildComponentTypeBridgeSql(MapType.Contract),
                                                              alias: "CCTSRC",
                                                              joinColumn: ColumnNames[MapType.Contract],
                                                              useNoLock: false),
                                               new DBRelation(MapType.Componenttype)
                                           }));

            // This is the only entry in the contract block whose source is not Contract. It uses
            // node type SystemEndpointContract with the Contract column, under alias C4DNC.
            result.Add((MapType.C4Diagram, MapType.Contract),
                        new DBRelationList(MapType.C4Diagram,
                                           relation: new List<DBRelation>
                                           {
                                               new DBRelation(table: BuildC4DiagramNodeEntityBridgeSql(C4NodeEntityType.Contract,
                                                                                                       ColumnNames[MapType.Contract]),
                                                              alias: "C4DNC",
                                                              joinColumn: ColumnNames[MapType.C4Diagram],
                                                              useNoLock: false),
                                               new DBRelation(MapType.Contract)
                                           }));
        }

        // Each element of TaggableItemTypes is split into a MapType and the tag value handed to
        // BuildTagsInItemsSourceSql. One (type, Tag) key is added per element that passes the
        // check below.
        foreach (var (type, tag) in TaggableItemTypes)
        {
            // Contract gets a tag path only when useContracts is true, matching the contract block
            // above. Every other listed type always gets one.
            if (type != MapType.Contract || useContracts == true)
            {
                // Add throws ArgumentException if TaggableItemTypes lists the same type twice. The
                // alias is the type's Aliases entry with TG appended, so if Aliases[type] were
                // "SY" the alias would be "SYTG". The source is joined on the type's column, then
                // the Tag step follows.
                result.Add((type, MapType.Tag),
                            new DBRelationList(type,
                                               relation: new List<DBRelation>
                                               {
                                                   new DBRelation(table: BuildTagsInItemsSourceSql(tag, ColumnNames[type]),
                                                                  alias: Aliases[type] + "TG",
                                                                  joinColumn: ColumnNames[type],
                                                                  useNoLock: false),
                                                   new DBRelation(MapType.Tag)
                                               }));
            }


        }


        // A pair with no key in this dictionary has no direct relation defined here, and the code
        // neither checks nor orders the paths it returns.
        return result;
    }
}
