namespace Gallerel.MonitoringAgent.DynamicsCRM
{

    #region Enums


    /// <summary>
    /// 'DuplicateRuleBaseEntityTypeCode'.<br />
    /// 
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("CrmSvcUtil", "7.1.0000.1059")]
    public enum DuplicateRuleBaseEntityTypeCode
    {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Notification = 4110,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Site = 4009,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        BusinessDataLocalizedLabel = 4232,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PostRegarding = 8002,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdkMessageProcessingStepSecureConfiguration = 4616,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Owner = 7,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ArticleComment = 1082,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        EntitlementTemplate = 9702,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReportVisibility = 9103,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ImportJob = 9107,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SiteMap = 4709,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        OwnerMapping = 4420,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Lead = 4,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        FieldSharing = 44,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ImportSourceFile = 4412,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Process = 4703,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PropertyOptionSetItem = 1049,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RibbonContextGroup = 1115,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MonthlyFiscalCalendar = 2003,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MetadataDifference = 4231,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProcessDependency = 4704,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DataImport = 4410,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        FixedMonthlyFiscalCalendar = 2004,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        EmailHash = 4023,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SLAItem = 9751,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Subject = 129,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SharePointData = 9509,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ColumnMapping = 4417,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ExchangeSyncIdMapping = 4120,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ResourceExpansion = 4010,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Theme = 2015,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        OrganizationStatistic = 4708,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        EmailSearch = 4299,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        TransformationMapping = 4426,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SavedView = 4230,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PriceList = 1022,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RollupJob = 9511,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        UserChart = 1112,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Letter = 4207,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Announcement = 132,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Currency = 9105,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdkMessage = 4606,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        StatusMap = 1075,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Calendar = 4003,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        UserApplicationMetadata = 7001,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SystemChart = 1111,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdkMessageRequest = 4609,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        BusinessUnitMap = 6,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        OpportunityClose = 4208,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DependencyFeature = 7108,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ServiceActivity = 4214,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        TimeZoneRule = 4811,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Auditing = 4567,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProcessTrigger = 4712,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DisplayString = 4102,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        UserDashboard = 1031,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ImageDescriptor = 1007,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        FilterTemplate = 30,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PrivilegeObjectTypeCode = 31,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RelationshipRoleMap = 4501,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        BulkDeleteFailure = 4425,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SLA = 9750,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AnnualFiscalCalendar = 2000,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Contact = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Campaign = 4400,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        BulkOperationLog = 4405,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReportRelatedEntity = 9101,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Queue = 2020,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RibbonTabToCommandMapping = 1113,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ApplicationFile = 4707,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReplicationBacklog = 1140,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        QuarterlyFiscalCalendar = 2002,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SemiannualFiscalCalendar = 2001,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Discount = 1013,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        IndexedArticle = 126,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Contract = 1010,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        License = 2027,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        WebWizard = 4800,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        TraceAssociation = 8051,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        TeamSyncAttributeMappingProfiles = 1403,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        InternalAddress = 1003,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SocialProfile = 99,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Order = 1088,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        BulkDeleteOperation = 4424,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdkMessageProcessingStep = 4608,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ISVConfig = 4705,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Trackinginformationfordeletedentities = 35,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProcessStage = 4724,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Commitment = 4215,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SubscriptionManuallyTrackedObject = 37,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DiscountList = 1080,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SharePointSite = 9502,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ApplicationRibbons = 1120,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdkMessageResponse = 4610,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        EntityMap = 4600,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Clientupdate = 36,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        TimeZoneDefinition = 4810,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ChannelPropertyGroup = 1234,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        QuoteClose = 4211,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PhoneCall = 4210,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvoiceProduct = 1091,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AuthorizationServer = 1094,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RoleTemplate = 1037,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SalesProcessInstance = 32,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DuplicateDetectionRule = 4414,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProcessConfiguration = 9650,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReportLink = 9104,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Dependency = 7105,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Privilege = 1023,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Post = 8000,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        QueueItem = 2029,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        EntitlementChannel = 9701,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SystemUserBusinessUnitEntityMap = 42,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Competitor = 123,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SocialActivity = 4216,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Teamtemplate = 92,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        UserEntityInstanceData = 2501,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SystemUserPrincipal = 14,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SLAKPIInstance = 9752,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Appointment = 4201,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PluginAssembly = 4605,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        UserFiscalCalendar = 1086,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MultiEntitySearch = 9910,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Note = 5,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ChannelProperty = 1236,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PostRuleConfiguration = 10002,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ConnectionRole = 3231,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ContractTemplate = 2011,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PluginTraceLog = 4619,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Mailbox = 9606,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MarketingList = 4300,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PropertyAssociation = 1235,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PriceListItem = 1026,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SolutionComponent = 7103,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RelationshipRole = 4500,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PluginTypeStatistic = 4603,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        BusinessProcessFlowInstance = 4725,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        TimeZoneLocalizedName = 4812,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SyncAttributeMappingProfile = 1400,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        KnowledgeBaseRecord = 9930,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        QueueMemberCount = 2024,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        WizardPage = 4802,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProductRelationship = 1028,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        TimeStampDateMapping = 9932,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DocumentLocation = 9508,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RibbonCommand = 1116,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RollupField = 9604,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Subscription = 29,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PluginType = 4602,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        LeadAddress = 1017,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        EmailTemplate = 2010,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Attachment = 1001,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MarketingListMember = 4301,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Invoice = 1090,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnresolvedAddress = 2012,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ImportEntityMapping = 4428,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MailboxAutoTrackingFolder = 9608,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ImportData = 4413,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ImportLog = 4423,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        InterProcessLock = 4011,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SalesLiterature = 1038,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RollupProperties = 9510,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnitGroup = 1056,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ListValueMapping = 4418,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Attachment_2 = 1002,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        EntitlementTemplateChannel = 9703,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Trace = 8050,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SyncAttributeMapping = 1401,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DuplicateRuleCondition = 4416,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CompetitorProduct = 1006,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Email = 4202,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        BusinessUnit = 10,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Product = 1024,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        LookupMapping = 4419,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SystemUserManagerMap = 51,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ChildIncidentCount = 113,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Quote = 1084,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AttributeMap = 4601,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DependencyNode = 7106,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdkMessageProcessingStepImage = 4615,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SchedulingGroup = 4005,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PropertyInstance = 1333,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        QuickCampaign = 4406,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Activity = 4200,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PostRole = 8001,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Account = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Team = 9,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CampaignActivity = 4402,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdkMessageFilter = 4607,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReportRelatedCategory = 9102,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SocialInsightsConfiguration = 1300,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SystemForm = 1030,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SecurityRole = 1036,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        WallView = 10003,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        WorkflowWaitSubscription = 4702,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CustomerRelationship = 4502,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        UserMapping = 2016,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdkMessageRequestField = 4614,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SubscriptionClients = 1072,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RecordCreationandUpdateRule = 9300,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CampaignResponse = 4401,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Organization = 1019,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PublisherAddress = 7102,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        UserSettings = 150,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProcessLog = 4706,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Like = 8006,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ConnectionRoleObjectTypeCode = 3233,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Article = 127,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RuleItem = 8199,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        FieldPermission = 1201,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        FieldSecurityProfile = 1200,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        StringMap = 1043,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        QuoteProduct = 1085,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Connection = 3234,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        OrderProduct = 1089,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        IntegrationStatus = 3000,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Publisher = 7101,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidDependency = 7107,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        TraceRegarding = 8052,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProductAssociation = 1025,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        View = 1039,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RecurrenceRule = 4250,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdkMessageResponseField = 4611,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unit = 1055,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        TeamProfiles = 1203,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProcessSession = 4710,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Opportunity = 3,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        QueueItemCount = 2023,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Address = 1071,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        OpportunityRelationship = 4503,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Report = 9100,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        OpportunityProduct = 1083,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Resource = 4002,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ContractLine = 1011,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ResourceSpecification = 4006,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SystemApplicationMetadata = 7000,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdkMessagePair = 4613,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GoalMetric = 9603,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        HierarchyRule = 8840,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MailboxStatistics = 9607,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RoutingRuleSet = 8181,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Fax = 4204,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ServiceEndpoint = 4618,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Position = 50,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DisplayStringMap = 4101,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProfileAlbum = 10000,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SystemJob = 4700,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        FacilityEquipment = 4000,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Goal = 9600,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CaseResolution = 4206,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        WebResource = 9333,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        WebWizardAccessPrivilege = 4803,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SharepointDocument = 9507,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ActivityParty = 135,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PrincipalSyncAttributeMap = 1404,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PostConfiguration = 10001,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Property = 1048,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Case = 112,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        User = 8,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Service = 4001,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        EmailServerProfile = 9605,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RollupQuery = 9602,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        OrganizationUI = 1021,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        OfficeDocument = 4490,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        OrderClose = 4209,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PartnerApplication = 1095,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RecurringAppointment = 4251,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        TransformationParameterMapping = 4427,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DuplicateRecord = 4415,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Entitlement = 9700,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DataMap = 4411,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ArticleTemplate = 1016,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SubscriptionSynchronizationInformation = 33,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Follow = 8003,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CampaignItem = 4403,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CampaignActivityItem = 4404,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RibbonDifference = 1130,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Solution = 7100,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Comment = 8005,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        UserEntityUISettings = 2500,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Filter = 10004,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Task = 4212,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RecordCreationandUpdateRuleItem = 9301,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SalesAttachment = 1070,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RibbonRule = 1117,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CalendarRule = 4004,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MailMergeTemplate = 9106,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CompetitorAddress = 1004,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ResourceGroup = 4007,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        HierarchySecurityConfiguration = 9919,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Territory = 2013,
    }

    /// <summary>
    /// 'DuplicateRuleConditionOperatorCode'.<br />
    /// 
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("CrmSvcUtil", "7.1.0000.1059")]
    public enum DuplicateRuleConditionOperatorCode
    {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ExactMatch = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SameFirstCharacters = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SameLastCharacters = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SameDate = 3,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SameDateandTime = 4,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ExactMatch_PickListLabel = 5,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ExactMatch_PickListValue = 6,
    }

    #endregion
}
