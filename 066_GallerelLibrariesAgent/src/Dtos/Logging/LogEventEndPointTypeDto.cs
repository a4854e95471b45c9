namespace Gallerel.Libraries.Agent.Dtos.Logging;

using System;

/// <summary>
/// Type of endpoint
/// </summary>
public enum LogEventEndPointTypeDto
{
    /// <summary>
    /// Unknown type
    /// </summary>
    Unknown = 0,

    #region TheBiztalkFamily
    /// <summary>
    /// Receive Port
    /// </summary>
    BizTalkReceive = 1,

    /// <summary>
    /// Send Port
    /// </summary>
    BizTalkSend = 2,

    /// <summary>
    /// Dynamic Send Port
    /// </summary>
    BizTalkDynamicSend = 3,

    /// <summary>
    /// Logical Receive Port
    /// </summary>
    BizTalkLogicalReceive = 4,

    /// <summary>
    /// Logical Send Port
    /// </summary>
    BizTalkLogicalSend = 5,
    #endregion

    #region MessageQueing
    /// <summary>
    /// Log4NetEndPoint
    /// </summary>
    Log4Net = 9,

    /// <summary>
    /// MSMQ
    /// </summary>
    MSMQ = 10,

    /// <summary>
    /// ActiveMQ
    /// </summary>
    ActiveMQ = 11,

    /// <summary>
    /// RabbitMQ
    /// </summary>
    RabbitMQ = 12,

    /// <summary>
    /// AMQP
    /// </summary>
    AMQP = 13,

    /// <summary>
    /// AnypointMQ
    /// </summary>
    AnypointMQ = 14,


    #endregion

    #region ApplicationFabric
    /// <summary>
    /// Application Fabric
    /// </summary>
    AppFabric = 20,

    /// <summary>
    /// Mule
    /// </summary>
    Mule = 25,

    /// <summary>
    /// CloudHub
    /// </summary>
    CloudHub = 26,


    /// <summary>
    /// App Fabric
    /// </summary>
    AppFabricAzure = 30,
    #endregion

    #region IBM
    /// <summary>
    /// IBMMQ
    /// </summary>
    IBMMQ = 40,

    /// <summary>
    /// IBM Integration Bus
    /// </summary>
    IBMIntegrationBus = 41,

    /// <summary>
    /// IBM Data Queue
    /// </summary>
    IBMDataQueue = 42,

    /// <summary>
    /// IBM API Connect
    /// </summary>
    IBMAPIConnect = 43,

    /// <summary>
    /// IBM DataPower Gateway
    /// </summary>
    IBMDataPowerGateway = 44,

    /// <summary>
    /// IBM Event Streams
    /// </summary>
    IBMEventStreams = 45,

    /// <summary>
    /// IBM Watson IoT Platform
    /// </summary>
    IBMWatsonIoTPlatform = 46,

    /// <summary>
    /// IBM Cloud Functions
    /// </summary>
    IBMCloudFunctions = 47,

    /// <summary>
    /// IBM Db2
    /// </summary>
    IBMDb2 = 48,

    /// <summary>
    /// IBMDB2 is a second name for 48, the same value as IBMDb2. Casting or parsing either name
    /// gives the identical value, so code cannot tell which spelling was used.
    /// </summary>
    IBMDB2 = 48,

    /// <summary>
    /// IBM Sterling
    /// </summary>
    IBMSterling = 49,
    #endregion

    /// <summary>
    /// WCF
    /// </summary>
    WCF = 50,

    #region File and File like
    /// <summary>
    /// File
    /// </summary>
    File = 60,

    /// <summary>
    /// DropBox
    /// </summary>
    Dropbox = 61,
    #endregion

    #region Smtp Family
    /// <summary>
    /// Smtp
    /// </summary>
    Smtp = 65,
    #endregion

    #region MicrosoftAzure
    /// <summary>
    /// Azure ServiceBus
    /// </summary>
    MicrosoftAzureServiceBus = 70,

    /// <summary>
    /// Azure API Management
    /// </summary>
    MicrosoftAzureAPIManagement = 71,

    /// <summary>
    /// Azure API Apps
    /// </summary>
    MicrosoftAzureAPIApps = 72,

    /// <summary>
    /// Azure Logic Apps
    /// </summary>
    MicrosoftAzureLogicApps = 73,

    /// <summary>
    /// Azure Log Audits
    /// </summary>
    MicrosoftAzureLogAudits = 74,

    /// <summary>
    /// Azure Functions
    /// </summary>
    MicrosoftAzureFunctions = 75,


    #endregion

    #region File Transfer Protocol family

    /// <summary>
    /// FTP Family
    /// </summary>
    FTP = 80,

    /// <summary>
    /// FTPS over SSL Family
    /// </summary>
    FTPS = 81,

    /// <summary>
    /// SFTP Family
    /// </summary>
    SFTP = 82,

    /// <summary>
    /// Secure Transport CD Family
    /// </summary>
    ConnectDirect = 83,

    #endregion

    #region Web Service family
    /// <summary>
    /// HTTPEndpoint
    /// </summary>
    HTTP = 85,

    /// <summary>
    /// HTTPS endpoint
    /// </summary>
    HTTPS = 86,

    /// <summary>
    /// REST API endpoint
    /// </summary>
    RestAPI = 87,

    /// <summary>
    /// WebAPI endpoint
    /// </summary>
    WebAPI = 88,
    #endregion

    #region Database
    /// <summary>
    /// ODBC - Open Database Connectivity
    /// </summary>
    ODBC = 90,

    /// <summary>
    /// JDBC - Java Database Connectivity
    /// </summary>
    JDBC = 91,

    /// <summary>
    /// Microsoft SQL
    /// </summary>
    SQL = 92,

    /// <summary>
    /// Database
    /// </summary>
    Database = 93,

    /// <summary>
    /// Microsoft SQL SSIS Packages
    /// </summary>
    SSIS = 94,

    /// <summary>
    /// Amazon AWS DynamoDB
    /// </summary>
    AmazonDynamoDB = 95,

    /// <summary>
    /// Amazon AWS S3
    /// </summary>
    AmazonS3 = 96,

    /// <summary>
    /// PostgreSQL
    /// </summary>
    PostgreSQL = 97,


    #endregion

    #region Healthcare
    /// <summary>
    /// MLLP - HL7
    /// </summary>
    MLLP = 130,
    #endregion

    #region Streaming
    /// <summary>
    /// ApacheKafka
    /// </summary>
    ApacheKafka = 140,

    /// <summary>
    /// JMS - Java Message Service
    /// </summary>
    JMS = 200,

    #endregion

    #region Microsoft Azure Storage
    /// <summary>
    /// Azure Blob Storage
    /// </summary>
    MicrosoftAzureBlobStorage = 230,

    /// <summary>
    /// Azure File Shares Storage
    /// </summary>
    MicrosoftAzureFileSharesStorage = 231,

    /// <summary>
    /// Azure Queues Storage
    /// </summary>
    MicrosoftAzureQueuesStorage = 232,

    /// <summary>
    /// Azure Tables Storage
    /// </summary>
    MicrosoftAzureTablesStorage = 233,

    /// <summary>
    /// Azure EventGrid
    /// </summary>
    MicrosoftAzureEventGrid = 235,

    /// <summary>
    /// Azure EventHub
    /// </summary>
    MicrosoftAzureEventHub = 236,

    /// <summary>
    /// Azure Data Lake
    /// </summary>
    MicrosoftAzureDatalake = 240, // Public preview

    /// <summary>
    /// Azure Data Factory
    /// </summary>
    MicrosoftAzureDataFactory = 241, // Public preview

    #endregion

    #region Amazon AWS Specific
    /// <summary>
    /// AWS Lambda
    /// </summary>
    AmazonLambda = 250,

    /// <summary>
    /// Amazon Kinesis
    /// </summary>
    AmazonKinesis = 251,
    #endregion

    #region Higher Volume Databases
    /// <summary>
    /// MariaDB
    /// </summary>
    MariaDB = 260,

    /// <summary>
    /// CosmosDB
    /// </summary>
    CosmosDB = 261,

    /// <summary>
    /// MySQL
    /// </summary>
    MySQL = 262,
    #endregion

    #region Oracle
    /// <summary>
    /// Oracle Database
    /// </summary>
    ORACLEDB = 300,
    #endregion
}
