/*
 * Integer codes for the endpoint kind a LogEventDto carries in EndPointTypeId; values are set
 * explicitly and leave gaps, so a new member needs its own unused number.
 */
namespace Gallerel.Contracts.Logging
{
    /// <summary>
    /// The type of the end point.
    /// </summary>
    public enum LogEventEndPointTypeDto
    {
        /// <summary>
        /// Being 0, this is the value an EndPointTypeId left unset holds.
        /// </summary>
        Unknown = 0,
        BizTalkReceive = 1,
        BizTalkSend = 2,
        BizTalkDynamicSend = 3,
        BizTalkLogicalReceive = 4,
        BizTalkLogicalSend = 5,
        Log4Net = 9,
        MSMQ = 10,
        ActiveMQ = 11,
        RabbitMQ = 12,
        AMQP = 13,
        AnypointMQ = 14,
        AppFabric = 20,
        Mule = 25,
        CloudHub = 26,
        AppFabricAzure = 30,
        IBMMQ = 40,
        IBMIntegrationBus = 41,
        IBMDataQueue = 42,
        IBMAPIConnect = 43,
        IBMDataPowerGateway = 44,
        IBMEventStreams = 45,
        IBMWatsonIoTPlatform = 46,
        IBMCloudFunctions = 47,
        /// <summary>
        /// Shares 48 with IBMDB2 further down, so both names denote one value; Enum.ToString on 48
        /// may return either name, and parsing either text yields 48.
        /// </summary>
        IBMDb2 = 48,
        IBMSterling = 49,
        WCF = 50,
        File = 60,
        Dropbox = 61,
        Smtp = 65,
        MicrosoftAzureServiceBus = 70,
        MicrosoftAzureAPIManagement = 71,
        MicrosoftAzureAPIApps = 72,
        MicrosoftAzureLogicApps = 73,
        MicrosoftAzureLogAudits = 74,
        MicrosoftAzureFunctions = 75,
        FTP = 80,
        FTPS = 81,
        SFTP = 82,
        ConnectDirect = 83,
        HTTP = 85,
        HTTPS = 86,
        RestAPI = 87,
        WebAPI = 88,
        ODBC = 90,
        JDBC = 91,
        SQL = 92,
        Database = 93,
        SSIS = 94,
        AmazonDynamoDB = 95,
        AmazonS3 = 96,
        PostgreSQL = 97,
        MLLP = 130,
        ApacheKafka = 140,
        JMS = 200,
        MicrosoftAzureBlobStorage = 230,
        MicrosoftAzureFileSharesStorage = 231,
        MicrosoftAzureQueuesStorage = 232,
        MicrosoftAzureTablesStorage = 233,
        MicrosoftAzureEventGrid = 235,
        MicrosoftAzureEventHub = 236,
        MicrosoftAzureDatalake = 240,
        MicrosoftAzureDataFactory = 241,
        AmazonLambda = 250,
        AmazonKinesis = 251,
        MariaDB = 260,
        CosmosDB = 261,
        MySQL = 262,
        /// <summary>
        /// An alias of IBMDb2; the two names differ only in case, so a case-insensitive Enum.Parse
        /// of either matches a member worth 48.
        /// </summary>
        IBMDB2 = 48,
        ORACLEDB = 300
    }
}
