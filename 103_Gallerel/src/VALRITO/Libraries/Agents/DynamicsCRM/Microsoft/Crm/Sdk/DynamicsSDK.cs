/*
 * Declares int-backed enums marked for data-contract serialization, so a DataContractSerializer
 * writes and reads them as member names rather than numbers. The first namespace holds a large set
 * of named numeric codes called ImportMapTargetEntity, plus the two-value ImportModeCode. The
 * nested Messages namespace holds small option sets whose names begin with Incident, Invoice,
 * InvoiceDetail and LeadAddress1. No type has methods, shared state or a required call order;
 * callers cast between these enums and int, and a serializer converts them to and from text. Every
 * member has an explicit number, so the order members are listed in never changes any value.
 */
namespace VALRITO.Libraries.Agents.DynamicsCRM.Microsoft.Crm.Sdk
{
    /// <summary>
    /// DataContractAttribute sets no Name, so the contract name is the type name itself; renaming
    /// the enum changes the name serialized data is matched against. Serializer output holds member
    /// names, so Lead is written as the text Lead, not the number 4. Any int can be cast to this
    /// type, including numbers with no member, so incoming numbers need an Enum.IsDefined check
    /// before they are relied on. For example, (ImportMapTargetEntity)11 has no name, and its
    /// ToString returns "11".
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CrmSvcUtil", "7.1.0000.1059")]
    public enum ImportMapTargetEntity
    {
        /// <summary>
        /// Every member in this document carries EnumMemberAttribute without arguments. In a
        /// data-contract enum, a member without that attribute is left out of the contract, so a
        /// member added here without it could not be serialized. Members are not listed in numeric
        /// order. Enum.GetValues and Enum.GetNames sort by value, so they begin with Account (1),
        /// not with the first-listed Notification (4110).
        /// </summary>
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Notification = 4110,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Site = 4009,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        BusinessDataLocalizedLabel = 4232,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        PostRegarding = 8002,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SdkMessageProcessingStepSecureConfiguration = 4616,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Owner = 7,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ArticleComment = 1082,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        EntitlementTemplate = 9702,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ReportVisibility = 9103,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ImportJob = 9107,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SiteMap = 4709,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        OwnerMapping = 4420,

        /// <summary>
        /// Every integer from 1 through 10 has a member: Account, Contact, Opportunity, Lead, Note,
        /// BusinessUnitMap, Owner, User, Team and BusinessUnit. After 10 the values jump to 14, so
        /// a range test such as value &lt;= 10 is not the same as a validity test for higher
        /// numbers.
        /// </summary>
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Lead = 4,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        FieldSharing = 44,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ImportSourceFile = 4412,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Process = 4703,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        PropertyOptionSetItem = 1049,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        RibbonContextGroup = 1115,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        MonthlyFiscalCalendar = 2003,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        MetadataDifference = 4231,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ProcessDependency = 4704,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        DataImport = 4410,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        FixedMonthlyFiscalCalendar = 2004,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        EmailHash = 4023,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SLAItem = 9751,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Subject = 129,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SharePointData = 9509,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ColumnMapping = 4417,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ExchangeSyncIdMapping = 4120,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ResourceExpansion = 4010,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Theme = 2015,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        OrganizationStatistic = 4708,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        EmailSearch = 4299,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        TransformationMapping = 4426,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SavedView = 4230,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        PriceList = 1022,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        RollupJob = 9511,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        UserChart = 1112,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Letter = 4207,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Announcement = 132,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Currency = 9105,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SdkMessage = 4606,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        StatusMap = 1075,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Calendar = 4003,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        UserApplicationMetadata = 7001,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SystemChart = 1111,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SdkMessageRequest = 4609,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        BusinessUnitMap = 6,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        OpportunityClose = 4208,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        DependencyFeature = 7108,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ServiceActivity = 4214,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        TimeZoneRule = 4811,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Auditing = 4567,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ProcessTrigger = 4712,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        DisplayString = 4102,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        UserDashboard = 1031,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ImageDescriptor = 1007,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        FilterTemplate = 30,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        PrivilegeObjectTypeCode = 31,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        RelationshipRoleMap = 4501,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        BulkDeleteFailure = 4425,

        /// <summary>
        /// SLA, SLAItem and SLAKPIInstance take the adjacent values 9750, 9751 and 9752, but the
        /// type has no grouping. A range comparison on these numbers is the only thing that would
        /// treat them as a block, and it would silently take in any member later given a number in
        /// that range.
        /// </summary>
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SLA = 9750,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        AnnualFiscalCalendar = 2000,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Contact = 2,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Campaign = 4400,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        BulkOperationLog = 4405,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ReportRelatedEntity = 9101,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Queue = 2020,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        RibbonTabToCommandMapping = 1113,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ApplicationFile = 4707,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ReplicationBacklog = 1140,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        QuarterlyFiscalCalendar = 2002,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SemiannualFiscalCalendar = 2001,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Discount = 1013,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        IndexedArticle = 126,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Contract = 1010,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        License = 2027,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        WebWizard = 4800,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        TraceAssociation = 8051,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        TeamSyncAttributeMappingProfiles = 1403,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        InternalAddress = 1003,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SocialProfile = 99,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Order = 1088,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        BulkDeleteOperation = 4424,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SdkMessageProcessingStep = 4608,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ISVConfig = 4705,

        /// <summary>
        /// This identifier has unusual casing and is used as it stands, like Clientupdate and
        /// Teamtemplate below. The serialized name matches it character for character, and
        /// Enum.Parse is case-sensitive unless ignoreCase is passed. A lookup built from a
        /// differently cased string therefore fails.
        /// </summary>
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Trackinginformationfordeletedentities = 35,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ProcessStage = 4724,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Commitment = 4215,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SubscriptionManuallyTrackedObject = 37,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        DiscountList = 1080,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SharePointSite = 9502,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ApplicationRibbons = 1120,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SdkMessageResponse = 4610,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        EntityMap = 4600,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Clientupdate = 36,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        TimeZoneDefinition = 4810,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ChannelPropertyGroup = 1234,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        QuoteClose = 4211,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        PhoneCall = 4210,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        InvoiceProduct = 1091,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        AuthorizationServer = 1094,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        RoleTemplate = 1037,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SalesProcessInstance = 32,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        DuplicateDetectionRule = 4414,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ProcessConfiguration = 9650,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ReportLink = 9104,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Dependency = 7105,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Privilege = 1023,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Post = 8000,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        QueueItem = 2029,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        EntitlementChannel = 9701,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SystemUserBusinessUnitEntityMap = 42,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Competitor = 123,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SocialActivity = 4216,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Teamtemplate = 92,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        UserEntityInstanceData = 2501,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SystemUserPrincipal = 14,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SLAKPIInstance = 9752,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Appointment = 4201,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        PluginAssembly = 4605,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        UserFiscalCalendar = 1086,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        MultiEntitySearch = 9910,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Note = 5,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ChannelProperty = 1236,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        PostRuleConfiguration = 10002,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ConnectionRole = 3231,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ContractTemplate = 2011,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        PluginTraceLog = 4619,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Mailbox = 9606,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        MarketingList = 4300,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        PropertyAssociation = 1235,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        PriceListItem = 1026,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SolutionComponent = 7103,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        RelationshipRole = 4500,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        PluginTypeStatistic = 4603,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        BusinessProcessFlowInstance = 4725,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        TimeZoneLocalizedName = 4812,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SyncAttributeMappingProfile = 1400,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        KnowledgeBaseRecord = 9930,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        QueueMemberCount = 2024,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        WizardPage = 4802,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ProductRelationship = 1028,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        TimeStampDateMapping = 9932,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        DocumentLocation = 9508,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        RibbonCommand = 1116,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        RollupField = 9604,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Subscription = 29,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        PluginType = 4602,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        LeadAddress = 1017,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        EmailTemplate = 2010,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Attachment = 1001,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        MarketingListMember = 4301,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Invoice = 1090,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        UnresolvedAddress = 2012,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ImportEntityMapping = 4428,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        MailboxAutoTrackingFolder = 9608,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ImportData = 4413,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ImportLog = 4423,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        InterProcessLock = 4011,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SalesLiterature = 1038,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        RollupProperties = 9510,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        UnitGroup = 1056,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ListValueMapping = 4418,

        /// <summary>
        /// Attachment (1001) and Attachment_2 (1002) are separate members with separate numbers.
        /// Because EnumMemberAttribute gives no Value, the serialized name is the identifier
        /// including the _2 suffix. Renaming either member stops earlier data from deserializing to
        /// it.
        /// </summary>
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Attachment_2 = 1002,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        EntitlementTemplateChannel = 9703,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Trace = 8050,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SyncAttributeMapping = 1401,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        DuplicateRuleCondition = 4416,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        CompetitorProduct = 1006,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Email = 4202,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        BusinessUnit = 10,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Product = 1024,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        LookupMapping = 4419,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SystemUserManagerMap = 51,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ChildIncidentCount = 113,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Quote = 1084,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        AttributeMap = 4601,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        DependencyNode = 7106,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SdkMessageProcessingStepImage = 4615,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SchedulingGroup = 4005,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        PropertyInstance = 1333,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        QuickCampaign = 4406,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Activity = 4200,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        PostRole = 8001,

        /// <summary>
        /// Account = 1 is the smallest value here, and no member is 0. So
        /// default(ImportMapTargetEntity), which is what an unassigned field or new array element
        /// holds, is an unnamed value. It prints as "0", and a data-contract serializer has no
        /// member name to write for it.
        /// </summary>
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Account = 1,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Team = 9,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        CampaignActivity = 4402,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SdkMessageFilter = 4607,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ReportRelatedCategory = 9102,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SocialInsightsConfiguration = 1300,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SystemForm = 1030,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SecurityRole = 1036,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        WallView = 10003,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        WorkflowWaitSubscription = 4702,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        CustomerRelationship = 4502,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        UserMapping = 2016,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SdkMessageRequestField = 4614,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SubscriptionClients = 1072,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        RecordCreationandUpdateRule = 9300,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        CampaignResponse = 4401,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Organization = 1019,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        PublisherAddress = 7102,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        UserSettings = 150,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ProcessLog = 4706,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Like = 8006,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ConnectionRoleObjectTypeCode = 3233,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Article = 127,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        RuleItem = 8199,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        FieldPermission = 1201,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        FieldSecurityProfile = 1200,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        StringMap = 1043,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        QuoteProduct = 1085,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Connection = 3234,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        OrderProduct = 1089,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        IntegrationStatus = 3000,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Publisher = 7101,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidDependency = 7107,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        TraceRegarding = 8052,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ProductAssociation = 1025,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        View = 1039,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        RecurrenceRule = 4250,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SdkMessageResponseField = 4611,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Unit = 1055,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        TeamProfiles = 1203,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ProcessSession = 4710,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Opportunity = 3,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        QueueItemCount = 2023,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Address = 1071,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        OpportunityRelationship = 4503,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Report = 9100,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        OpportunityProduct = 1083,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Resource = 4002,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ContractLine = 1011,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ResourceSpecification = 4006,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SystemApplicationMetadata = 7000,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SdkMessagePair = 4613,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        GoalMetric = 9603,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        HierarchyRule = 8840,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        MailboxStatistics = 9607,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        RoutingRuleSet = 8181,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Fax = 4204,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ServiceEndpoint = 4618,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Position = 50,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        DisplayStringMap = 4101,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ProfileAlbum = 10000,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SystemJob = 4700,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        FacilityEquipment = 4000,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Goal = 9600,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        CaseResolution = 4206,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        WebResource = 9333,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        WebWizardAccessPrivilege = 4803,

        /// <summary>
        /// Its casing differs from SharePointSite and SharePointData. Names are serialized and
        /// parsed exactly as declared, so a case-sensitive Enum.Parse of "SharePointDocument" finds
        /// no member, while "SharepointDocument" maps to 9507.
        /// </summary>
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SharepointDocument = 9507,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ActivityParty = 135,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        PrincipalSyncAttributeMap = 1404,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        PostConfiguration = 10001,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Property = 1048,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Case = 112,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        User = 8,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Service = 4001,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        EmailServerProfile = 9605,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        RollupQuery = 9602,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        OrganizationUI = 1021,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        OfficeDocument = 4490,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        OrderClose = 4209,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        PartnerApplication = 1095,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        RecurringAppointment = 4251,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        TransformationParameterMapping = 4427,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        DuplicateRecord = 4415,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Entitlement = 9700,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        DataMap = 4411,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ArticleTemplate = 1016,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SubscriptionSynchronizationInformation = 33,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Follow = 8003,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        CampaignItem = 4403,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        CampaignActivityItem = 4404,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        RibbonDifference = 1130,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Solution = 7100,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Comment = 8005,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        UserEntityUISettings = 2500,

        /// <summary>
        /// Filter, at 10004, is the largest value in this enum; the range runs from 1 to 10004 with
        /// large gaps. The underlying type is int, so every value fits with plenty of room, and
        /// casting back and forth with int loses nothing.
        /// </summary>
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Filter = 10004,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Task = 4212,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        RecordCreationandUpdateRuleItem = 9301,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SalesAttachment = 1070,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        RibbonRule = 1117,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        CalendarRule = 4004,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        MailMergeTemplate = 9106,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        CompetitorAddress = 1004,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ResourceGroup = 4007,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        HierarchySecurityConfiguration = 9919,

        /// <summary>
        /// The trailing comma after the last member is legal C#. Every member is numbered, so a new
        /// member must be given an unused number explicitly. If the number were left out, C# would
        /// assign the previous value plus one. A member placed after Territory (2013) would
        /// silently become 2014.
        /// </summary>
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Territory = 2013,
    }

    /// <summary>
    /// Create is 0, so a field of this type that was never assigned reads as Create and serializes
    /// as Create. A caller that needs to mean "no mode chosen" cannot express it with this type
    /// alone. A nullable ImportModeCode? keeps that case apart from Create.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CrmSvcUtil", "7.1.0000.1059")]
    public enum ImportModeCode
    {
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Create = 0,

        /// <summary>
        /// Update is 1 and is the only other member. (ImportModeCode)2 still compiles and yields an
        /// unnamed value. A data-contract serializer has no member name for that value, so it
        /// cannot be written as one of the two modes.
        /// </summary>
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Update = 1,
    }
}

namespace VALRITO.Libraries.Agents.DynamicsCRM.Microsoft.Crm.Sdk.Messages
{

    /// <summary>
    /// These types live in the Messages namespace. When DataContractAttribute gives no Namespace,
    /// the contract namespace is derived from the CLR namespace, so moving a type between
    /// namespaces changes the contract namespace. IncidentCaseTypeCode numbers its members 1 to 3
    /// and has no 0, so an unassigned value has no name.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CrmSvcUtil", "7.1.0000.1059")]
    public enum IncidentCaseTypeCode
    {
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Question = 1,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Problem = 2,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Request = 3,
    }

    /// <summary>
    /// The values run Gold 1, Silver 2, Bronze 3. A comparison such as level &lt;=
    /// IncidentContractServiceLevelCode.Silver selects Gold and Silver, and sorting by value puts
    /// Gold first. Code that compares these numerically depends on this exact numbering.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CrmSvcUtil", "7.1.0000.1059")]
    public enum IncidentContractServiceLevelCode
    {
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Gold = 1,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Silver = 2,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Bronze = 3,
    }

    /// <summary>
    /// The members are listed from 5 down to 1, but the numbers rise toward the satisfied end. So
    /// score &gt;= IncidentCustomerSatisfactionCode.Satisfied selects Satisfied and VerySatisfied.
    /// Enum.GetValues still returns them ascending, starting with VeryDissatisfied (1), whatever
    /// order the listing uses.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CrmSvcUtil", "7.1.0000.1059")]
    public enum IncidentCustomerSatisfactionCode
    {
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        VerySatisfied = 5,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Satisfied = 4,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Neutral = 3,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Dissatisfied = 2,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        VeryDissatisfied = 1,
    }

    /// <summary>
    /// It has the same four names and numbers as IncidentResolveBySLAStatus but is a separate type,
    /// so neither can be assigned to the other without a cast. For example,
    /// (IncidentResolveBySLAStatus)(int)IncidentFirstResponseSLAStatus.Succeeded gives Succeeded,
    /// because both declare it as 3.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CrmSvcUtil", "7.1.0000.1059")]
    public enum IncidentFirstResponseSLAStatus
    {
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        InProgress = 1,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        NearingNoncompliance = 2,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Succeeded = 3,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Noncompliant = 4,
    }

    /// <summary>
    /// The only member is DefaultValue = 1. Despite its name, it is not
    /// default(IncidentIncidentStageCode), which is 0 and has no name. A field that was never
    /// assigned holds 0, not DefaultValue, so code must set DefaultValue explicitly when it wants a
    /// named value.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CrmSvcUtil", "7.1.0000.1059")]
    public enum IncidentIncidentStageCode
    {
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        DefaultValue = 1,
    }

    /// <summary>
    /// High is 1 and Low is 3, so a smaller number means High. Sorting ascending by value puts High
    /// first. priority &lt; IncidentPriorityCode.Normal is true only for High, and priority &gt;
    /// Normal only for Low.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CrmSvcUtil", "7.1.0000.1059")]
    public enum IncidentPriorityCode
    {

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        High = 1,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Normal = 2,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Low = 3,
    }

    /// <summary>
    /// It matches IncidentFirstResponseSLAStatus by number only; nothing in the types links them.
    /// Changing or adding a value in one leaves the other as it is, and casts through int between
    /// them would then map to different or unnamed members.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CrmSvcUtil", "7.1.0000.1059")]
    public enum IncidentResolveBySLAStatus
    {
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        InProgress = 1,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        NearingNoncompliance = 2,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Succeeded = 3,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Noncompliant = 4,
    }

    /// <summary>
    /// It follows the same single DefaultValue = 1 pattern as IncidentIncidentStageCode,
    /// InvoicePriorityCode, InvoiceShipTo_FreightTermsCode and both LeadAddress1 enums. Each is a
    /// distinct type, so one type's DefaultValue cannot be assigned to another without a cast. In
    /// every one of them, the zero default has no name.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CrmSvcUtil", "7.1.0000.1059")]
    public enum IncidentSeverityCode
    {
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        DefaultValue = 1,
    }

    /// <summary>
    /// Active is 0, so a new or unassigned value reads as Active and serializes as Active. Code
    /// cannot tell "set to Active" apart from "never set" with this type alone.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CrmSvcUtil", "7.1.0000.1059")]
    public enum InvoiceDetailInvoiceStateCode
    {
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Active = 0,

        /// <summary>
        /// Closed_deprecated keeps its underscore and suffix in the serialized name, because
        /// EnumMemberAttribute gives no Value. Text parsed by name must match the identifier
        /// exactly, and the member stays at 1, so numbers 2 and 3 keep mapping to Paid and
        /// Canceled.
        /// </summary>
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Closed_deprecated = 1,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Paid = 2,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Canceled = 3,
    }

    /// <summary>
    /// This enum differs from InvoiceShipTo_FreightTermsCode even though both share the number 1.
    /// Here 1 is FOB, there 1 is DefaultValue. Casting FOB through int to the other type gives
    /// DefaultValue. NoCharge (2) has no counterpart there, so the cast produces an unnamed value.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CrmSvcUtil", "7.1.0000.1059")]
    public enum InvoiceDetailShipTo_FreightTermsCode
    {
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        FOB = 1,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        NoCharge = 2,
    }

    /// <summary>
    /// The leading underscore in _210Net30 is there because a C# identifier cannot begin with a
    /// digit. That underscore is part of the serialized name, so Enum.Parse and any name-based
    /// matching need the exact text "_210Net30".
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CrmSvcUtil", "7.1.0000.1059")]
    public enum InvoicePaymentTermsCode
    {
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Net30 = 1,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        _210Net30 = 2,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Net45 = 3,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Net60 = 4,
    }

    [global::System.Runtime.Serialization.DataContractAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CrmSvcUtil", "7.1.0000.1059")]
    public enum InvoicePriorityCode
    {
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        DefaultValue = 1,
    }

    [global::System.Runtime.Serialization.DataContractAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CrmSvcUtil", "7.1.0000.1059")]
    public enum InvoiceShipTo_FreightTermsCode
    {
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        DefaultValue = 1,
    }

    /// <summary>
    /// The seven members are numbered 1 through 7 with no gaps. For this enum, a check like value
    /// &gt;= 1 &amp;&amp; value &lt;= 7 agrees with Enum.IsDefined. Adding a member with a skipped
    /// number would make such a range check accept an unnamed value.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CrmSvcUtil", "7.1.0000.1059")]
    public enum InvoiceShippingMethodCode
    {
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Airborne = 1,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        DHL = 2,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        FedEx = 3,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        UPS = 4,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        PostalMail = 5,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        FullLoad = 6,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        WillCall = 7,
    }

    /// <summary>
    /// The data-contract name is the type name LeadAddress1_AddressTypeCode, underscore included,
    /// so renaming the type changes the contract name serialized data is matched against. Its only
    /// member is DefaultValue = 1, and the zero default has no name.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CrmSvcUtil", "7.1.0000.1059")]
    public enum LeadAddress1_AddressTypeCode
    {
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        DefaultValue = 1,
    }

    /// <summary>
    /// It has exactly the same single member and number as LeadAddress1_AddressTypeCode, but it is
    /// a separate type with its own contract name. A value of one cannot be assigned to the other
    /// without a cast through int.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CrmSvcUtil", "7.1.0000.1059")]
    public enum LeadAddress1_ShippingMethodCode
    {
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        DefaultValue = 1,
    }

}
