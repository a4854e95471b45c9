/*
 * Defines two enums for status objects: one gives each object class a fixed integer code, the
 * other gives an operational state of None, Up or Down. Every class member has its number written
 * out, so the number, not the member's place in the list, decides which member an integer converts
 * to. The codes rise through the list but skip many values. Some class members also carry a
 * System.ComponentModel Description attribute, whose text can be read through reflection as a
 * readable label that may differ from the member name. Neither enum holds logic; all meaning lies
 * in the name-number pairs and the labels.
 */
namespace Gallerel.MonitoringAgent.DataPower.Models.Data
{
    using System.ComponentModel;

    /// <summary>
    /// Because each number is explicit, inserting, removing or reordering members leaves the other
    /// codes as they are. Changing a number does change which member an existing integer converts
    /// to. Casting an integer that has no member, for example 11, still succeeds: Enum.IsDefined
    /// returns false for it and ToString() yields "11". The underlying type is int, and every value
    /// here lies between 0 and 850.
    /// </summary>
    public enum DpStatusObjectStatusClass
    {
        /// <summary>
        /// Zero makes ConfigBase the value of default(DpStatusObjectStatusClass), of any unassigned
        /// field of this type, and of a cast from 0.
        /// </summary>
        ConfigBase = 0,
        DNSNameService = 1,
        EthernetInterface = 2,
        CRLFetch = 3,
        /// <summary>
        /// The label is reachable only through reflection, for example
        /// typeof(DpStatusObjectStatusClass).GetField("HTTPService").GetCustomAttribute&lt;DescriptionAttribute&gt;().Description.
        /// For members without the attribute, GetCustomAttribute returns null, so code that reads
        /// labels has to handle members that have none.
        /// </summary>
        [Description("HTTP Service")]
        HTTPService = 4,
        Statistics = 5,
        TraceTarget = 6,
        NTPService = 7,
        Throttler = 8,
        StylePolicy = 9,
        HTTPUserAgent = 10,
        /// <summary>
        /// The numbering jumps from 10 to 12, so code 11 has no named member.
        /// </summary>
        TCPProxyService = 12,
        URLMap = 13,
        URLRefreshPolicy = 14,
        User = 15,
        NetworkSettings = 16,
        XMLManager = 17,
        MQQM = 18,
        XSLProxyService = 19,

        MQGW = 20,
        SSLProxyService = 21,
        [Description("Processing Rule")]
        StylePolicyRule = 22,
        /// <summary>
        /// The label and the member name differ here: ErrorReportSettings is labelled "Failure
        /// Notification", so looking up by label text will not find the member name.
        /// </summary>
        [Description("Failure Notification")]
        ErrorReportSettings = 23,
        /// <summary>
        /// Code 24 is skipped between IPInterface and the previous member.
        /// </summary>
        IPInterface = 25,
        [Description("Matching Rule")]
        Matching = 26,
        [Description("System Settings")]
        SystemSettings = 27,
        [Description("SNMP Settings")]
        SNMPSettings = 28,
        [Description("RADIUS Settings")]
        RADIUSSettings = 29,

        /// <summary>
        /// This label uses a lowercase second word ("User group"), unlike most others, so a
        /// case-sensitive comparison against label text must use it exactly as written.
        /// </summary>
        [Description("User group")]
        UserGroup = 30,
        ShellAlias = 31,
        [Description("XSL Coprocessor Service")]
        XSLCoprocService = 32,
        TelnetService = 33,
        CryptoSSKey = 34,
        MessageMonitor = 35,
        URLRewritePolicy = 36,
        [Description("SSL Proxy Profile")]
        SSLProxyProfile = 37,
        HTTPProxyService = 38,
        Service = 39,
        /// <summary>
        /// Code 40 has no member; the list goes from 39 to 41.
        /// </summary>
        CryptoFWCred = 41,
        XMLFirewallService = 42,
        [Description("Crypto Key")]
        CryptoKey = 43,
        [Description("Crypto Certificate")]
        CryptoCertificate = 44,
        [Description("Crypto Identification Credential")]
        CryptoIdentCred = 45,
        [Description("Crypto Validation Credential")]
        CryptoValCred = 46,
        [Description("Crypto Profile")]
        CryptoProfile = 47,
        [Description("Log Target")]
        LogTarget = 48,
        [Description("SSH Service")]
        SSHService = 49,
        [Description("Crypto")]
        Crypto = 50,
        /// <summary>
        /// The label "Web Management Service" shares no words with the member name WebGUI.
        /// </summary>
        [Description("Web Management Service")]
        WebGUI = 51,
        Eventlog = 52,
        [Description("Access Control")]
        AccessControl = 53,
        MessageFlowControl = 54,
        MQConfiguration = 55,
        DeviceSettings = 56,
        DeviceManagementService = 57,
        NetworkConfiguration = 58,
        /// <summary>
        /// LogLabel is shown as "Log Category", another case where the label and the name diverge.
        /// </summary>
        [Description("Log Category")]
        LogLabel = 59,
        MgmtInterface = 60,
        MessageMatching = 61,
        MessageType = 62,
        CountMonitor = 63,
        DurationMonitor = 64,
        FilterAction = 65,
        HTTPInputConversionMap = 66,
        [Description("Compile Options Policy")]
        CompileOptionsPolicy = 68,
        XPathRoutingMap = 69,
        SchemaExceptionMap = 70,
        /// <summary>
        /// Giving code 71 a named member means that an incoming 71 converts to Reserved71 rather
        /// than to a bare number.
        /// </summary>
        Reserved71 = 71,
        DocumentCryptoMap = 72,
        TAM = 73,
        Domain = 74,
        [Description("Time Settings")]
        TimeSettings = 75,
        DynamicXMLContentMap = 77,
        DynamicStylesheet = 78,
        DynamicSchema = 79,
        [Description("Access Control List")]
        AccessControlList = 80,
        ImportPackage = 81,
        MQhost = 82,
        MQproxy = 83,
        LoadBalancerGroup = 84,
        [Description("RBM Settings")]
        RBMSettings = 85,
        IncludeConfig = 86,
        [Description("Crypto Certificate Monitor")]
        CertMonitor = 87,
        [Description("Host Alias")]
        HostAlias = 88,
        /// <summary>
        /// The label "AAA policies" is plural and lowercase, while the member name is singular.
        /// </summary>
        [Description("AAA policies")]
        AAAPolicy = 91,
        [Description("Processing Action")]
        StylePolicyAction = 92,
        CryptoKerberosKDC = 93,
        WebServiceMonitor = 94,
        WSGateway = 95,
        StylePolicyRuleBase = 96,
        WSStylePolicyRule = 97,
        [Description("WS-Proxy Processing Policy")]
        WSStylePolicy = 98,
        [Description("Web Services Management Agent")]
        WebServicesAgent = 99,
        GatewayBase = 100,
        MultiProtocolGateway = 101,
        SourceProtocolHandler = 102,
        [Description("HTTP Handler")]
        HTTPSourceProtocolHandler = 103,
        HTTPSSourceProtocolHandler = 104,
        MQSourceProtocolHandler = 105,
        XTCProtocolHandler = 106,
        /// <summary>
        /// Codes 107 and 108 are skipped between XTCProtocolHandler and this member.
        /// </summary>
        CryptoKerberosKeytab = 109,
        StatelessTCPSourceProtocolHandler = 110,
        SLMCredClass = 111,
        SLMRsrcClass = 112,
        SLMSchedule = 113,
        [Description("SLM Action")]
        SLMAction = 114,
        SLMPolicy = 115,
        PeerGroup = 116,
        /// <summary>
        /// Reserved117 holds code 117 in the same way that Reserved71 holds 71.
        /// </summary>
        Reserved117 = 117,
        TFIMEndpoint = 118,
        [Description("XML File Capture")]
        Xmltrace = 120,
        [Description("NFS Client Settings")]
        NFSClientSettings = 121,
        WSEndpointRewritePolicy = 122,
        SQLDataSource = 124,
        [Description("NFS Static Mounts")]
        NFSStaticMount = 125,
        [Description("NFS Dynamic Mounts")]
        NFSDynamicMounts = 126,
        WebAppErrorHandlingPolicy = 127,
        SimpleCountMonitor = 128,
        NameValueProfile = 129,
        WebAppResponse = 130,
        WebAppRequest = 131,
        WebAppFW = 132,
        AppSecurityPolicy = 133,
        UDDIRegistry = 134,
        WebAppSessionPolicy = 135,
        JMSServer = 136,
        TibcoEMSServer = 137,
        TibcoEMSSourceProtocolHandler = 138,
        XACMLPDP = 139,
        JMSSourceProtocolHandler = 140,
        WebSphereJMSServer = 141,
        WebSphereJMSSourceProtocolHandler = 142,
        [Description("Processing Metadata")]
        ProcessingMetadata = 143,
        MTOMPolicy = 144,
        FTPServerSourceProtocolHandler = 145,
        FilePollerSourceProtocolHandler = 146,
        NFSFilePollerSourceProtocolHandler = 147,
        FTPFilePollerSourceProtocolHandler = 148,
        FTPQuoteCommands = 149,
        /// <summary>
        /// MQQMBase (150) is a separate code from MQQM (18); the two names do not share a value.
        /// </summary>
        MQQMBase = 150,
        MQQMGroup = 151,
        WSRRServer = 152,
        WSRRSubscription = 153,
        WebServiceSubscription = 154,
        UDDISubscription = 155,
        VLANInterface = 156,
        ConformancePolicy = 157,
        SOAPHeaderDisposition = 158,
        PolicyAttachments = 159,
        PolicyParameters = 160,
        IMSConnect = 161,
        IMSConnectSourceProtocolHandler = 162,
        LDAPSearchParameters = 163,
        ConfigDeploymentPolicy = 164,
        CompactFlash = 165,
        [Description("RAID Array")]
        RaidVolume = 166,
        IScsiInitiatorConfig = 167,
        LLMSourceProtocolHandler = 168,
        TRVSourceProtocolHandler = 169,
        IScsiHBAConfig = 170,
        IScsiTargetConfig = 171,
        IScsiVolumeConfig = 172,
        IScsiChapConfig = 173,
        ZosNSSClient = 174,
        SSHServerSourceProtocolHandler = 175,
        FTPDemonSourceProtocolHandler = 176,
        AS3SourceProtocolHandler = 177,
        AS2SourceProtocolHandler = 178,
        [Description("B2B XPath Routing Policy")]
        B2BXPathRoutingPolicy = 179,
        LLMInstance = 180,
        LLMMulticastReceive = 181,
        LLMMulticastTransmit = 182,
        LLMUnicast = 183,
        LLMMulticastTierGroup = 184,
        LLMRoute = 186,
        LLMPolicy = 187,
        FibreChannelHBA = 188,
        FibreChannelTarget = 189,
        FibreChannelVolume = 190,
        [Description("Web B2B Viewer Management Service")]
        WebB2BViewer = 192,
        [Description("B2B Persistence")]
        B2BPersistence = 193,
        [Description("B2B Partner Profile Group")]
        B2BProfileGroup = 194,
        [Description("B2B Gateway")]
        B2BGateway = 195,
        [Description("B2B Partner Profile")]
        B2BProfile = 196,
        WCCService = 197,
        FormsLoginPolicy = 198,
        TRVPolicy = 199,
        TRVRoute = 200,
        TRVTransport = 201,
        LLMPolicyBase = 202,
        LLMRouteBase = 203,
        POPPollerSourceProtocolHandlerBase = 204,
        AS1PollerSourceProtocolHandler = 205,
        POPPollerSourceProtocolHandler = 206,
        [Description("SMTP Server Connection")]
        SMTPServerConnection = 207,
        XM70Persistence = 208,
        WSRRSavedSearchSubscription = 209,
        EBMS2SourceProtocolHandler = 210,
        SAMLAttributes = 211,
        [Description("SSH Client Profile")]
        SSHClientProfile = 212,
        SFTPFilePollerSourceProtocolHandler = 213,
        ZHybridTargetControlService = 214,
        MultipathService = 215,
        ClusterService = 216,
        SecureCloudConnector = 217,
        IPMILanChannel = 218,
        IPMIUser = 219,
        [Description("B2B CPA Collaboration")]
        B2BCPACollaboration = 220,
        MQFTESourceProtocolHandler = 221,
        [Description("B2B CPA")]
        B2BCPA = 222,
        [Description("B2B CPA Sender Setting")]
        B2BCPASenderSetting = 223,
        [Description("B2B CPA Receiver Setting")]
        B2BCPAReceiverSetting = 224,
        OAuthSupportedClient = 225,
        OAuthSupportedClientGroup = 226,
        SSLSNIServerProfile = 227,
        /// <summary>
        /// The numbering jumps from 227 to 235, so codes 228 through 234 have no members.
        /// </summary>
        XC10Grid = 235,
        RuntimeSettings = 246,
        SQLRuntimeSettings = 247,
        WebApplicationGateway = 248,
        [Description("Interoperability Test Service")]
        InteropService = 249,
        ODRConnectorGroup = 250,
        [Description("On Demand Router")]
        ODR = 251,
        [Description("IBM License Metric Tool Agent")]
        ILMTAgent = 252,
        SSLClientProfile = 253,
        SSLServerProfile = 254,
        /// <summary>
        /// Code 255 is skipped between SSLServerProfile (254) and this member (256).
        /// </summary>
        SSLSNIMapping = 256,
        WebTokenService = 266,
        MessageContentFilters = 267,
        MCFBase = 268,
        MCFHttpHeader = 269,
        MCFXPath = 270,
        MCFHttpURL = 271,
        MCFHttpMethod = 272,
        IMSCalloutSourceProtocolHandler = 273,
        Pattern = 274,
        MCFCustomRule = 275,
        AS2ProxySourceProtocolHandler = 277,
        Luna = 278,
        LunaPartition = 279,
        /// <summary>
        /// After LunaPartition at 279, the next code is 300, so 280 through 299 are unnamed.
        /// </summary>
        WAXHNProxy = 300,
        HNApplication = 301,
        CloudGatewayService = 302,
        CloudConnectorService = 303,
        JSONSettings = 308,
        IPMulticast = 309,
        DeploymentPolicyParametersBinding = 310,
        LDAPConnectionPool = 311,
        MPGWErrorHandlingPolicy = 312,
        MPGWErrorAction = 313,
        Language = 314,
        [Description("Domain Availability")]
        DomainAvailability = 315,
        GeneratedPolicy = 316,
        PasswordMap = 320,
        AAAJWTValidator = 321,
        AAAJWTGenerator = 322,
        LinkAggregation = 333,
        CookieAttributePolicy = 334,
        ISAMReverseProxy = 335,
        ISAMReverseProxyJunction = 336,
        ISAMRuntime = 337,
        PasswordAlias = 338,
        [Description("Audit Log")]
        AuditLog = 340,
        JWERecipient = 345,
        JOSESignatureIdentifier = 346,
        JWSSignature = 347,
        JWEHeader = 348,
        JOSERecipientIdentifier = 349,
        SecureGatewayClient = 350,
        CacheGrid = 351,
        WXSGrid = 352,
        [Description("Domain Settings")]
        DomainSettings = 353,
        MQAUI = 354,
        [Description("GatewayScript Settings")]
        GWScriptSettings = 358,
        /// <summary>
        /// Codes jump from 358 to 400 here.
        /// </summary>
        [Description("REST Management Interface")]
        RestMgmtInterface = 400,
        [Description("Backup Mode")]
        SecureBackupMode = 402,
        [Description("API Connect Gateway Service")]
        APIConnectGatewayService = 403,
        [Description("Standalone Standby Control Interface")]
        StandaloneStandbyControlInterface = 450,
        [Description("Standalone Standby Control")]
        StandaloneStandbyControl = 451,
        Tenant = 452,
        SocialLoginPolicy = 455,
        EBMS3SourceProtocolHandler = 456,
        DFDLSettings = 460,
        ParseSettings = 461,
        [Description("Quota Enforcement Server")]
        QuotaEnforcementServer = 504,
        [Description("SSH Server Profile")]
        SSHServerProfile = 505,
        [Description("SSH Domain Client Profile")]
        SSHDomainClientProfile = 510,
        /// <summary>
        /// At 850, this is the largest value in the enum.
        /// </summary>
        ProductInsights = 850,
    }

    /// <summary>
    /// Only None has an explicit number. Up and Down take 1 and 2 from their positions, so
    /// inserting a member before Up or Down would renumber them. A field of this type that has not
    /// been set reads as None.
    /// </summary>
    public enum DpStatusObjectStatusOpState
    {
        None = 0,
        Up,
        Down
    }
}
